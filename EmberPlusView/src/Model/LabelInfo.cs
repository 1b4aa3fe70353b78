namespace EmberPlusView.Model
{
	/// <summary>
	/// One set of signal labels a matrix offers: the targets' label parameters live under
	/// BasePath.1, the sources' under BasePath.2.
	/// </summary>
	internal class LabelInfo
	{
		public LabelInfo(int[] basePath, string description)
		{
			BasePath = basePath;
			Description = description;
		}

		public int[] BasePath { get; private set; }

		public string Description { get; private set; }

		/// <summary>
		/// The text of the label set's menu item.
		/// </summary>
		public override string ToString()
		{
			return Description;
		}
	}
}
