namespace EmberPlusView.Model
{
	/// <summary>
	/// The top of an endpoint's element tree. It has no parent, number or identifier; the
	/// provider's root elements are its children.
	/// </summary>
	[Aop.NotifyPropertyChanged]
	internal class RootElement : Element
	{
		public RootElement(GlowEndPoint endPoint)
			: base(endPoint, null)
		{
		}

		public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
		{
			return visitor.Visit(this, state);
		}
	}
}
