/*
 * Lists the saved endpoint entries, connects each one through a Port wrapped in a GlowEndPoint,
 * and shows the endpoints' element trees, details and notifications. An endpoint is made once per
 * settings entry, on its first connect, and is then kept in both _endPoints and
 * _endPointsBySettings until the entry is removed. Tree and button handlers send commands through
 * the endpoint of the element they act on. A keep-alive timer and the Settings_PropertyChanged
 * handler both walk _endPoints on the dispatcher thread. Closing saves the window layout to
 * Settings.Instance, then stops the timer and closes every endpoint.
 */
namespace EmberPlusView
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	using System.Xml;
	using EmberLib.Glow;
	using EmberLib.Glow.PowerPack.Xml;
	using EmberPlusView.Dialogs;
	using EmberPlusView.Model;
	using EmberPlusView.Remote;
	using Microsoft.Win32;

	public partial class MainWindow : Window
	{
		/// <summary>
		/// A connected or idle port with no traffic for this long gets a keep-alive request and
		/// goes idle; the timer checks at the same period.
		/// </summary>
		private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(5);

		/// <summary>
		/// The tree's items: only endpoints that have been connected at least once, added and
		/// removed together with their entry in _endPointsBySettings.
		/// </summary>
		private readonly ObservableCollection<GlowEndPoint> _endPoints = new ObservableCollection<GlowEndPoint>();
		/// <summary>
		/// Keyed by the settings entry object, so an entry's second connect finds and reuses its
		/// endpoint.
		/// </summary>
		private readonly Dictionary<EndPointSettings, GlowEndPoint> _endPointsBySettings = new Dictionary<EndPointSettings, GlowEndPoint>();
		/// <summary>
		/// Only changed on the dispatcher thread, including for messages raised on socket threads.
		/// </summary>
		private readonly ObservableCollection<UserNotification> _notifications = new ObservableCollection<UserNotification>();
		private readonly DispatcherTimer _keepAliveTimer;


		public MainWindow()
		{
			InitializeComponent();

			var settings = Settings.Instance;
			DataContext = settings;

			Left = settings.MainWindowLeft;
			Top = settings.MainWindowTop;
			Width = settings.MainWindowWidth;
			Height = settings.MainWindowHeight;
			// The saved state is stored as an int and cast back, and it is never saved as
			// Minimized.
			WindowState = (WindowState) settings.MainWindowState;

			var columnWidths = settings.MainWindowColumnWidths;
			treeColumn.Width = columnWidths.Item1;
			detailsColumn.Width = columnWidths.Item2;
			var rowHeights = settings.MainWindowRowHeights;
			mainRow.Height = rowHeights.Item1;
			notificationsRow.Height = rowHeights.Item2;

			endPointsListBox.ItemsSource = settings.EndPoints;
			treeView.ItemsSource = _endPoints;
			notificationsListView.ItemsSource = _notifications;

			// Created on this window's Dispatcher, so ticks run on the UI thread like every other
			// access to _endPoints.
			_keepAliveTimer = new DispatcherTimer(KeepAliveInterval, DispatcherPriority.Normal, keepAliveTimer_Tick, Dispatcher);
			_keepAliveTimer.IsEnabled = settings.IsKeepAliveEnabled;
			// Removed again in mainWindow_Closed, or the long-lived settings object would keep
			// calling into a closed window.
			settings.PropertyChanged += Settings_PropertyChanged;
		}


		/// <summary>
		/// Null when nothing is selected or the selection is not an EndPointSettings.
		/// </summary>
		private EndPointSettings SelectedEndPointSettings
		{
			get { return endPointsListBox.SelectedItem as EndPointSettings; }
		}


		private void addButton_Click(object sender, RoutedEventArgs e)
		{
			int port;
			var hostName = hostNameTextBox.Text.Trim();
			// An empty host name or a port that is not an integer adds nothing; the range is not
			// checked, so "99999" is accepted.
			if (hostName.Length > 0 && Int32.TryParse(portTextBox.Text, out port))
			{
				var endPointSettings = new EndPointSettings { HostName = hostName, Port = port };
				Settings.Instance.EndPoints.Add(endPointSettings);
				// Refresh makes the list box re-read the entries before the new one is selected.
				endPointsListBox.Items.Refresh();
				endPointsListBox.SelectedItem = endPointSettings;
			}
		}


		private void removeButton_Click(object sender, RoutedEventArgs e)
		{
			var endPointSettings = SelectedEndPointSettings;
			if (endPointSettings != null)
			{
				GlowEndPoint endPoint;
				// An entry that was never connected has no endpoint, so only its settings are
				// removed.
				if (_endPointsBySettings.TryGetValue(endPointSettings, out endPoint))
				{
					endPoint.Close();
					_endPoints.Remove(endPoint);
					_endPointsBySettings.Remove(endPointSettings);
				}

				Settings.Instance.EndPoints.Remove(endPointSettings);
				endPointsListBox.Items.Refresh();
			}
		}


		/// <summary>
		/// The first connect of an entry makes its port and endpoint; later ones reconnect the
		/// same endpoint, whose tree is kept unless the option clears it on disconnect.
		/// </summary>
		private void connectButton_Click(object sender, RoutedEventArgs e)
		{
			var endPointSettings = SelectedEndPointSettings;
			if (endPointSettings != null)
			{
				GlowEndPoint endPoint;
				if (!_endPointsBySettings.TryGetValue(endPointSettings, out endPoint))
				{
					// A null log is passed unless console logging is switched on for this run.
					var log = Settings.Volatile.IsConsoleLogEnabled ? Console.Out : null;
					var port = new Port(endPointSettings.HostName, endPointSettings.Port, log);
					// The handler is attached once per port, because a port is made only on an
					// entry's first connect.
					port.Notification += Port_Notification;

					endPoint = new GlowEndPoint(port, Dispatcher);
					_endPointsBySettings.Add(endPointSettings, endPoint);
					_endPoints.Add(endPoint);
				}

				// Qualified mode is copied at each connect; later changes reach the endpoint
				// through Settings_PropertyChanged.
				endPoint.IsQualifiedModeEnabled = Settings.Instance.IsQualifiedModeEnabled;
				endPoint.Connect();
			}
		}


		private void disconnectButton_Click(object sender, RoutedEventArgs e)
		{
			var endPointSettings = SelectedEndPointSettings;
			GlowEndPoint endPoint;
			// Disconnecting keeps the endpoint in the tree and the map, so the next connect reuses
			// it.
			if (endPointSettings != null && _endPointsBySettings.TryGetValue(endPointSettings, out endPoint))
			{
				endPoint.Close();
			}
		}


		/// <summary>
		/// Raised on the port's socket threads, so the notification is added on the dispatcher.
		/// </summary>
		private void Port_Notification(object sender, Port.NotificationArgs e)
		{
			// BeginInvoke queues the work and returns at once, so the socket thread never waits
			// for the UI.
			Dispatcher.BeginInvoke(new Action(() => _notifications.Add(new UserNotification(e.Message, e.Kind))));
		}


		/// <summary>
		/// Every expand asks again, so an expanded element shows the provider's current children.
		/// </summary>
		private void treeView_Expanded(object sender, RoutedEventArgs e)
		{
			var item = e.OriginalSource as TreeViewItem;
			// Expanded bubbles up from nested items, and OriginalSource is the item actually
			// expanded, not the tree view.
			var element = item != null ? item.DataContext as Element : null;
			if (element != null && element.HasChildren)
			{
				element.EndPoint.IssueCommand(element, GlowCommandType.GetDirectory);
			}
		}


		/// <summary>
		/// The text is parsed for the parameter's type in the user's culture; text that does not
		/// parse sends nothing.
		/// </summary>
		private void setValueButton_Click(object sender, RoutedEventArgs e)
		{
			// The button sits in a parameter's template, so its DataContext is that parameter.
			var parameter = ((FrameworkElement) sender).DataContext as Parameter;
			if (parameter != null)
			{
				var valueDialog = new ValueDialog
				{
					Owner = this,
					Title = parameter.Identifier,
					ValueText = parameter.Value != null ? parameter.Value.ToString() : String.Empty,
				};

				if (valueDialog.ShowDialog() == true)
				{
					GlowValue value;
					// A parameter with no type yet is parsed with the default of its type value.
					if (GlowValue.TryParse(valueDialog.ValueText, parameter.Type.GetValueOrDefault(), CultureInfo.CurrentCulture, out value))
					{
						parameter.EndPoint.SetValue(parameter, value);
					}
				}
			}
		}


		private void subscribeCheckBox_Click(object sender, RoutedEventArgs e)
		{
			var parameter = ((FrameworkElement) sender).DataContext as Parameter;
			if (parameter != null)
			{
				// The new state comes from the model, not the check box, and is stored without
				// waiting for the provider's answer.
				var isSubscribed = !parameter.IsSubscribed;
				parameter.EndPoint.IssueCommand(parameter, isSubscribed ? GlowCommandType.Subscribe : GlowCommandType.Unsubscribe);
				parameter.IsSubscribed = isSubscribed;
			}
		}


		private void invokeButton_Click(object sender, RoutedEventArgs e)
		{
			var function = ((FrameworkElement) sender).DataContext as Function;
			if (function != null)
			{
				// A function with no known arguments gets an empty list, so the dialog asks for
				// nothing.
				var arguments = function.HasArguments ? function.Arguments : Enumerable.Empty<TupleItemDescription>();
				var invokeDialog = new InvokeDialog(arguments) { Owner = this };

				if (invokeDialog.ShowDialog() == true)
				{
					function.EndPoint.IssueInvoke(function, invokeDialog.GetArgumentValues());
				}
			}
		}


		/// <summary>
		/// Writes the selected element and everything below it; a selected endpoint writes its
		/// whole tree.
		/// </summary>
		private void exportMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var element = treeView.SelectedItem as Element;
			// A selection that is neither an element nor an endpoint leaves element null and
			// exports nothing.
			var endPoint = treeView.SelectedItem as GlowEndPoint;
			if (endPoint != null)
			{
				element = endPoint.Root;
			}

			if (element != null)
			{
				// The root has no identifier, so exporting a selected endpoint suggests the file
				// name "Glow".
				var dialog = new SaveFileDialog
				{
					Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*",
					DefaultExt = ".xml",
					FileName = element.Identifier ?? "Glow",
				};

				if (dialog.ShowDialog(this) == true)
				{
					// The Glow tree is built only after the user has chosen a file.
					var glow = element.BuildGlowTree();
					var settings = new XmlWriterSettings { Indent = true, IndentChars = "  " };
					// Disposing the writer flushes and closes the file, even when the export
					// throws.
					using (var writer = XmlWriter.Create(dialog.FileName, settings))
					{
						GlowXmlExport.Export(glow, writer);
					}
				}
			}
		}


		private void exitMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}


		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var settings = Settings.Instance;
			switch (e.PropertyName)
			{
				case "IsKeepAliveEnabled":
					_keepAliveTimer.IsEnabled = settings.IsKeepAliveEnabled;
					if (!settings.IsKeepAliveEnabled)
					{
						foreach (var endPoint in _endPoints)
						{
							// No tick will run while keep-alive is off, so ports are taken out of
							// the idle state here.
							endPoint.Port.LeaveIdleState();
						}
					}
					break;
				case "IsQualifiedModeEnabled":
					// Reaches every endpoint in the tree, including disconnected ones, so a
					// reconnect keeps the new mode.
					foreach (var endPoint in _endPoints)
					{
						endPoint.IsQualifiedModeEnabled = settings.IsQualifiedModeEnabled;
					}
					break;
			}
		}


		/// <summary>
		/// A silent port goes idle and gets a request; the port itself returns to Connected on the
		/// next package it receives, and switching keep-alive off brings idle ports back.
		/// </summary>
		private void keepAliveTimer_Tick(object sender, EventArgs e)
		{
			foreach (var endPoint in _endPoints)
			{
				var port = endPoint.Port;
				// Closed, connecting, probing and error ports are skipped.
				if (port.State == PortState.Connected || port.State == PortState.Idle)
				{
					// For example, TickCount 12000 and last traffic at 6500 give 5500 ms, at least
					// 5000, so a request is sent; an idle port that stays silent gets one on every
					// tick.
					var silence = Environment.TickCount - port.LastTrafficTicks;
					if (silence >= KeepAliveInterval.TotalMilliseconds)
					{
						// Idle comes first, so an answer that arrives at once brings the port back.
						port.EnterIdleState();
						port.WriteKeepAliveRequest();
					}
				}
			}
		}


		private void mainWindow_Closing(object sender, CancelEventArgs e)
		{
			var settings = Settings.Instance;
			// RestoreBounds holds the normal-state bounds even when the window is maximized, so
			// the saved size is the one to restore.
			var bounds = RestoreBounds;
			settings.MainWindowLeft = bounds.Left;
			settings.MainWindowTop = bounds.Top;
			settings.MainWindowWidth = bounds.Width;
			settings.MainWindowHeight = bounds.Height;
			// A minimized window is saved as Normal, so the next start does not open minimized.
			settings.MainWindowState = (int) (WindowState == WindowState.Minimized ? WindowState.Normal : WindowState);
			settings.MainWindowColumnWidths = Tuple.Create(treeColumn.Width, detailsColumn.Width);
			settings.MainWindowRowHeights = Tuple.Create(mainRow.Height, notificationsRow.Height);
		}


		private void mainWindow_Closed(object sender, EventArgs e)
		{
			// Stopped first so that no further tick touches ports that are being closed.
			_keepAliveTimer.Stop();
			Settings.Instance.PropertyChanged -= Settings_PropertyChanged;

			// Every endpoint in the tree is closed, connected or not.
			foreach (var endPoint in _endPoints)
			{
				endPoint.Close();
			}
		}
	}
}
