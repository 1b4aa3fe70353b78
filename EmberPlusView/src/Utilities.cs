/*
 * Writes a message to the console only while console logging is enabled.
 */
using System;

namespace EmberPlusView
{
	internal static class Utilities
	{
		public static void LogToConsole(string message)
		{
			if (Settings.Volatile.IsConsoleLogEnabled)
			{
				Console.WriteLine(message);
			}
		}
	}
}
