namespace EmberPlusView.Model
{
	/// <summary>
	/// A target or source of a matrix. Index is its place in the matrix view, Number its number at
	/// the provider; ConnectedSources (targets only) holds source numbers.
	/// </summary>
	internal class Signal
	{
		public Signal(int number, int index)
		{
			Number = number;
			Index = index;
			ConnectedSources = new int[0];
		}

		public int Number { get; private set; }

		public int Index { get; set; }

		/// <summary>
		/// Null until a label parameter for this signal has arrived.
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// False for a signal the provider has not declared, such as the target of a connection
		/// that no targets list has named yet.
		/// </summary>
		public bool IsPresent { get; set; }

		public int[] ConnectedSources { get; set; }
	}
}
