/*
 * Run-time options built only from command-line arguments, with all three flags defaulting to
 * true.
 */
using System.Collections.Generic;
using System.Linq;

namespace EmberPlusView
{
	internal class VolatileSettings
	{
		private VolatileSettings()
		{
			IsConsoleLogEnabled = true;
			IsXmlConsoleOutputEnabled = true;
			IsGlowXmlOutputEnabled = true;
		}

		public bool IsConsoleLogEnabled { get; set; }
		public bool IsXmlConsoleOutputEnabled { get; set; }
		public bool IsGlowXmlOutputEnabled { get; set; }

		public static VolatileSettings FromCommandLine(IEnumerable<string> args)
		{
			var settings = new VolatileSettings();

			// Only arguments starting with - or / count. Those characters are trimmed from both
			// ends and the rest is lowercased, so /NoConsole and --noconsole both become
			// noconsole. Unknown options are ignored.
			var options = from arg in args where arg.StartsWith("-") || arg.StartsWith("/") select arg.Trim('/', '-').ToLower();
			foreach (var option in options)
			{
				switch (option)
				{
					case "noconsole":
						settings.IsConsoleLogEnabled = false;
						break;
				}
			}

			return settings;
		}
	}
}
