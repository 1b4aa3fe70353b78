using System;

namespace EmberPlusView
{
	/// <summary>
	/// The process entry (the project's StartupObject): App.Launch hooks the embedded-library
	/// resolver before the application's generated Main runs.
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			return App.Launch(args);
		}
	}
}
