/*
 * Tests Port against two peers. One is a device process, EmberDevice.dll, that DeviceFixture
 * starts once for the test class and kills at the end. The other is a raw TcpListener that writes
 * hand-made bytes. Each test creates its port through CreatePort, which records every State change
 * in _states and every Notification in _notifications and writes the trace to _log. Tests wait on
 * these with timeouts: polling through WaitUntil, or TryTake on the blocking collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using EmberLib.Framing;
using EmberLib.Glow;
using EmberLib.Glow.Framing;
using EmberPlusView.Model;
using EmberPlusView.Remote;
using Xunit;

namespace EmberPlusView.Tests
{
	/// <summary>
	/// Runs the device stand-in (built beside the tests) on a loopback port it picks itself, and
	/// kills it when the tests are done.
	/// </summary>
	public sealed class DeviceFixture : IDisposable
	{
		/// <summary>
		/// Runs EmberDevice.dll, found in the test output folder, under the dotnet host.
		/// </summary>
		readonly Process _process;

		public DeviceFixture()
		{
			var info = new ProcessStartInfo("dotnet")
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "EmberDevice.dll"));
			info.ArgumentList.Add("0");
			_process = Process.Start(info);
			// Standard error is redirected, so it is read and discarded to keep the child from
			// stalling on a full pipe.
			_process.ErrorDataReceived += (sender, e) => { };
			_process.BeginErrorReadLine();

			// "listening on 127.0.0.1:PORT"
			var line = _process.StandardOutput.ReadLine();
			// ReadLine gives null if the process ends before writing its first line. Dispose is
			// called here because a constructor that throws leaves no fixture for xUnit to
			// dispose.
			if (line == null || !line.StartsWith("listening"))
			{
				Dispose();
				throw new InvalidOperationException("The device stand-in did not start: " + line);
			}
			TcpPort = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
		}

		public int TcpPort { get; private set; }

		public void Dispose()
		{
			// The process is killed only if it is still running, and the fixture waits for it to
			// exit before releasing it.
			if (!_process.HasExited)
			{
				_process.Kill();
				_process.WaitForExit();
			}
			_process.Dispose();
		}
	}

	public class PortTests : IClassFixture<DeviceFixture>
	{
		readonly DeviceFixture _device;
		/// <summary>
		/// State changes may arrive from the port's own thread, so both writes and reads of this
		/// list take a lock on it.
		/// </summary>
		readonly List<PortState> _states = new List<PortState>();
		readonly BlockingCollection<Port.NotificationArgs> _notifications = new BlockingCollection<Port.NotificationArgs>();
		/// <summary>
		/// CreatePort hands the port a synchronized wrapper around this writer, because the trace
		/// may be written from several threads.
		/// </summary>
		readonly StringWriter _log = new StringWriter();

		public PortTests(DeviceFixture device)
		{
			_device = device;
			// The port reads the console switches when a root arrives.
			Settings.ReadCommandLine(new string[0]);
		}

		Port CreatePort(int tcpPort)
		{
			var port = new Port("127.0.0.1", tcpPort, TextWriter.Synchronized(_log));
			port.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "State")
					lock (_states)
						_states.Add(port.State);
			};
			port.Notification += (sender, e) => _notifications.Add(e);
			return port;
		}

		/// <summary>
		/// Polls every 10 ms for up to 5 s, then asserts once more, so a condition that never holds
		/// fails the test.
		/// </summary>
		static void WaitUntil(Func<bool> condition)
		{
			var stopwatch = Stopwatch.StartNew();
			while (!condition() && stopwatch.ElapsedMilliseconds < 5000)
				Thread.Sleep(10);
			Assert.True(condition());
		}

		/// <summary>
		/// The OS picks a free port, and the listener is stopped right away, so normally nobody
		/// listens on it.
		/// </summary>
		static int FreeTcpPort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return tcpPort;
		}

		[Fact]
		public void ConnectProbesUntilTheFirstPackageAndGetDirectoryBringsTheRoot()
		{
			var roots = new BlockingCollection<GlowContainer>();
			using (var port = CreatePort(_device.TcpPort))
			{
				port.EmberRootReady += (sender, e) => roots.Add(e.Root);
				port.Connect();
				// Connect returns at once; the port enters ProtocolProbing after the TCP
				// connection is made, and it becomes Connected with the first package received.
				WaitUntil(() => port.State == PortState.ProtocolProbing);

				var request = GlowRootElementCollection.CreateRoot();
				request.Insert(new GlowCommand(GlowCommandType.GetDirectory));
				port.Write(request);

				GlowContainer root;
				Assert.True(roots.TryTake(out root, 5000));
				var element = Assert.Single(((GlowRootElementCollection)root).Elements);
				Assert.Equal("device", ((GlowNode)element).Identifier);
				// The trace shows the received tree as XML, on lines of its own.
				Assert.Contains("</Root>" + Environment.NewLine, _log.ToString());
				lock (_states)
					Assert.Equal(new[] { PortState.Connecting, PortState.ProtocolProbing, PortState.Connected }, _states);
			}
		}

		[Fact]
		public void KeepAliveRequestIsAnsweredByTheDevice()
		{
			using (var port = CreatePort(_device.TcpPort))
			{
				port.Connect();
				WaitUntil(() => port.State == PortState.ProtocolProbing);

				// The keep-alive response from the device counts as the first package, so the
				// state becomes Connected.
				port.WriteKeepAliveRequest();

				WaitUntil(() => port.State == PortState.Connected);
				Assert.Contains("Received Keep-Alive Response", _log.ToString());
			}
		}

		/// <summary>
		/// The peer is a plain socket: it sends a frame with a broken CRC, then a well-framed
		/// packet that is not BER, then a keep-alive request that the port must still answer.
		/// </summary>
		[Fact]
		public void BadBytesRaiseErrorsAndReadingGoesOn()
		{
			// Port 0 lets the OS choose; the port connects to whatever was chosen.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				using (var port = CreatePort(((IPEndPoint)listener.LocalEndpoint).Port))
				{
					port.Connect();
					// AcceptTcpClient blocks until the port's connection arrives.
					using (var peer = listener.AcceptTcpClient())
					{
						var stream = peer.GetStream();
						int length;

						var broken = FramingBerOutput.WriteKeepAliveRequest(0, out length).Take(length).ToArray();
						// Flips one bit in the second-to-last byte of an otherwise valid frame.
						broken[length - 2] ^= 0x01;
						stream.Write(broken, 0, length);
						Port.NotificationArgs notification;
						Assert.True(_notifications.TryTake(out notification, 5000));
						Assert.Equal(UserNotificationKind.Error, notification.Kind);
						Assert.StartsWith("Framing Error", notification.Message);

						using (var output = new GlowOutput(0, (sender, e) => stream.Write(e.FramedPackage, 0, e.FramedPackageLength)))
						{
							// These bytes are framed correctly by GlowOutput, and the test expects
							// the port to reject their content.
							output.WriteBytes(new byte[] { 0x60, 0x85, 1, 2, 3, 4, 5 }, 0, 7);
							output.Finish();
						}
						Assert.True(_notifications.TryTake(out notification, 5000));
						Assert.Equal(UserNotificationKind.Error, notification.Kind);
						Assert.StartsWith("Invalid BER data received", notification.Message);

						var request = FramingBerOutput.WriteKeepAliveRequest(0, out length);
						stream.Write(request, 0, length);
						var expected = FramingBerOutput.WriteKeepAliveResponse(0, out length).Take(length).ToArray();
						var answer = new byte[length];
						stream.ReadTimeout = 5000;
						// Read may return fewer bytes than asked, so it loops until the whole
						// answer is in; ReadTimeout makes a silent port fail the test instead of
						// hanging it.
						for (var count = 0; count < length; )
							count += stream.Read(answer, count, length - count);
						Assert.Equal(expected, answer);
						// Neither error dropped the connection, and the answered request leaves
						// the port Connected.
						Assert.Equal(PortState.Connected, port.State);
					}
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void CloseLeavesThePortClosed()
		{
			using (var port = CreatePort(_device.TcpPort))
			{
				port.Connect();
				WaitUntil(() => port.State == PortState.ProtocolProbing);

				port.Close();

				// The pause gives the receive loop time to report anything; Close must not raise a
				// notification.
				Thread.Sleep(200);
				Assert.Equal(PortState.Closed, port.State);
				Assert.Empty(_notifications);

				// A keep-alive request that the receive loop was still parsing when Close ran.
				var request = new FramingReader.PackageReceivedArgs();
				// The request is filled by reflection and handed straight to the port's private
				// handler, the way the receive loop would call it, with a null sender.
				typeof(FramingReader.PackageReceivedArgs).GetProperty("MessageId").SetValue(request, 14);
				typeof(FramingReader.PackageReceivedArgs).GetProperty("Command").SetValue(request, 1);
				typeof(Port).GetMethod("GlowReader_PackageReceived", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(port, new object[] { null, request });
				Assert.Equal(PortState.Closed, port.State);
			}
		}

		[Fact]
		public void ConnectingToAPortNobodyListensOnEndsInError()
		{
			using (var port = CreatePort(FreeTcpPort()))
			{
				port.Connect();

				// With nothing listening, the connection attempt fails and the port ends in Error.
				WaitUntil(() => port.State == PortState.Error);
			}
		}
	}
}
