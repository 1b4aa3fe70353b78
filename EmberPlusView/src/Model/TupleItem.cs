using EmberLib.Glow;

namespace EmberPlusView.Model
{
	/// <summary>
	/// One argument or result value of an invocation, paired with its description.
	/// </summary>
	internal class TupleItem
	{
		public TupleItem(TupleItemDescription description, GlowValue value)
		{
			Description = description;
			Value = value;
		}

		public TupleItemDescription Description { get; private set; }

		public GlowValue Value { get; private set; }
	}
}
