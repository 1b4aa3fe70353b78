namespace EmberPlusView.Model
{
	/// <summary>
	/// Describes one argument or result of a function: its name and its parameter type.
	/// </summary>
	internal class TupleItemDescription
	{
		/// <summary>
		/// Indexed by the parameter type number (null 0 to octets 7).
		/// </summary>
		static readonly string[] TypeNames = { "null", "integer", "real", "string", "boolean", "trigger", "enum", "octets" };

		public TupleItemDescription(string name, int type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; private set; }

		public int Type { get; private set; }

		/// <summary>
		/// An unknown type number is shown as the number itself.
		/// </summary>
		public string TypeName
		{
			get { return Type >= 0 && Type < TypeNames.Length ? TypeNames[Type] : Type.ToString(); }
		}
	}
}
