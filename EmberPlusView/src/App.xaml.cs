/*
 * Starts and stops the WPF application. Startup loads settings and applies command-line options;
 * when console logging is on, it opens a console whose keys a background task polls to toggle the
 * XML output settings. Exit stops that task before releasing the console, then saves settings.
 * Unhandled exceptions are written to a log file on the desktop, and Launch hooks assembly
 * resolution before calling Main so dependencies can be loaded from manifest resources.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using renriTra.Interop;

namespace EmberPlusView
{
	public partial class App : Application
	{
		private bool _isRunning = true;
		private Task _consoleReader;

		protected override void OnStartup(StartupEventArgs e)
		{
			AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;

			base.OnStartup(e);

			Settings.Load();
			// Command-line options are read after the stored settings, so the console check below
			// sees them.
			Settings.ReadCommandLine(e.Args);

			if (Settings.Volatile.IsConsoleLogEnabled)
			{
				PInvoke.AllocConsole();

				_consoleReader = new Task(() =>
				{
					while (_isRunning)
					{
						if (Console.KeyAvailable)
						{
							var key = Console.ReadKey(false);
							HandleConsoleInput(key.KeyChar);
						}

						// Polling KeyAvailable rather than blocking in ReadKey lets the loop see
						// _isRunning go false within about 30 ms.
						Thread.Sleep(30);
					}
				}, TaskCreationOptions.LongRunning);
				_consoleReader.Start();
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			if (Settings.Volatile.IsConsoleLogEnabled)
			{
				if (_consoleReader != null)
				{
					_isRunning = false;
					// Waits at most one second so a stuck reader cannot stall exit.
					_consoleReader.Wait(1000);
				}

				PInvoke.FreeConsole();
			}

			Settings.Save();

			base.OnExit(e);
		}

		private void HandleConsoleInput(char ch)
		{
			var settings = Settings.Volatile;

			switch (ch)
			{
				case 'x':
					settings.IsXmlConsoleOutputEnabled = !settings.IsXmlConsoleOutputEnabled;
					Console.WriteLine(">> XML output {0}", settings.IsXmlConsoleOutputEnabled ? "enabled" : "disabled");
					break;
				case 'g':
					settings.IsGlowXmlOutputEnabled = !settings.IsGlowXmlOutputEnabled;
					Console.WriteLine(">> XML glow {0}", settings.IsGlowXmlOutputEnabled ? "enabled" : "disabled");
					break;
			}
		}

		private void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				var dateTime = DateTime.Now;
				var assemblyName = GetType().Assembly.GetName();

				var contents = string.Format("Product: {0} v{1}\r\nDate: {2}\r\nException:\r\n{3}",
				                             assemblyName.Name, assemblyName.Version, dateTime.ToString("yyyy-MM-dd HH:mm:ss"),
				                             e.ExceptionObject);

				var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
				// The name has minute resolution, so two crashes in one minute share a file and
				// the later write replaces the earlier.
				var fileName = string.Format("{0}\\{1}.{2}.log", desktopPath, "EmberPlusView crashed",
				                             dateTime.ToString("yyyy-MM-dd HH-mm"));

				File.WriteAllText(fileName, contents);
			}
			catch
			{
			}
		}

		#region Embedded dependency handling

		[DebuggerHidden]
		[DebuggerNonUserCode]
		private static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs e)
		{
			var assemblyName = new AssemblyName(e.Name);
			var assemblyResourceName = @"@<embedded_libs>." + assemblyName.Name + ".dll";

			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyResourceName))
			{
				if (stream != null)
				{
					var data = new byte[stream.Length];
					stream.Read(data, 0, data.Length);
					stream.Close();

					return Assembly.Load(data);
				}

				// Null lets the runtime go on to its normal load failure.
				return null;
			}
		}

		[DebuggerHidden]
		[DebuggerNonUserCode]
		[STAThread]
		public static int Launch(string[] args)
		{
			AppDomain.CurrentDomain.AssemblyResolve += AppDomain_AssemblyResolve;

			Main();

			return 0;
		}

		#endregion
	}
}
