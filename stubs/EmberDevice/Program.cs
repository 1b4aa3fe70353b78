// Stand-in for an Ember+ device (provider), so that the viewer has a peer to talk to: listens on
// 127.0.0.1 at the port given on the command line (default 9000; 0 picks a free one), takes
// several clients, keeps its tree in memory and answers over S101-framed Glow. It prints
// "listening on 127.0.0.1:PORT" once ready and exits when its stdin closes or it is killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BerLib;
using EmberLib.Framing;
using EmberLib.Glow;
using EmberLib.Glow.Framing;

namespace EmberDevice
{
    static class Program
    {
        const int StreamIntervalMilliseconds = 250;

        static int Main(string[] args)
        {
            int port = 9000;
            if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 0 || port > 65535))
            {
                Console.Error.WriteLine("usage: EmberDevice [port]");
                return 2;
            }

            var device = new Device();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();

            new Thread(() => Accept(listener, device)) { IsBackground = true }.Start();
            using (new Timer(_ => device.SendStreams(), null, StreamIntervalMilliseconds, StreamIntervalMilliseconds))
            {
                while (Console.In.ReadLine() != null)
                {
                }
            }

            listener.Stop();
            return 0;
        }

        static void Accept(TcpListener listener, Device device)
        {
            try
            {
                while (true)
                {
                    var client = new Client(listener.AcceptTcpClient(), device);
                    new Thread(client.Run) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>
    /// One connected consumer: reads its frames, answers keep-alive requests and hands Glow
    /// roots to the device.
    /// </summary>
    class Client
    {
        readonly TcpClient _tcp;
        readonly NetworkStream _stream;
        readonly Device _device;
        readonly object _sendSync = new object();

        public Client(TcpClient tcp, Device device)
        {
            _tcp = tcp;
            _stream = tcp.GetStream();
            _device = device;
            Subscriptions = new HashSet<DeviceElement>();
        }

        /// <summary>
        /// The stream parameters this client subscribed to; guarded by the device.
        /// </summary>
        public HashSet<DeviceElement> Subscriptions { get; private set; }

        public void Run()
        {
            var endPoint = _tcp.Client.RemoteEndPoint;
            Console.Error.WriteLine("client {0} connected", endPoint);
            _device.AddClient(this);

            var reader = new GlowReader((sender, e) => _device.Handle(this, e.Root), null);
            reader.PackageReceived += (sender, e) =>
            {
                if (e.MessageId == 0x0E && e.Command == 1)
                {
                    int length;
                    var bytes = FramingBerOutput.WriteKeepAliveResponse(e.Slot, out length);
                    Write(bytes, length);
                }
            };
            reader.FramingError += (sender, e) => Console.Error.WriteLine("framing error: {0}", e.Message);
            reader.Error += (sender, e) => Console.Error.WriteLine("glow error: {0}", e.Message);

            var buffer = new byte[16384];
            try
            {
                int count;
                while ((count = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    try
                    {
                        reader.ReadBytes(buffer, 0, count);
                    }
                    catch (BerException ex)
                    {
                        Console.Error.WriteLine("invalid BER: {0}", ex.Message);
                        reader.BaseReader.Reset();
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                _device.RemoveClient(this);
                _tcp.Close();
                Console.Error.WriteLine("client {0} disconnected", endPoint);
            }
        }

        public void Send(GlowContainer root)
        {
            lock (_sendSync)
            {
                using (var output = new GlowOutput(0, (sender, e) => Write(e.FramedPackage, e.FramedPackageLength)))
                {
                    root.Encode(output);
                    output.Finish();
                }
            }
        }

        void Write(byte[] bytes, int length)
        {
            lock (_sendSync)
            {
                try
                {
                    _stream.Write(bytes, 0, length);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
