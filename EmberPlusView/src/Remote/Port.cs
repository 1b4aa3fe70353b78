/*
 * Keeps one TCP connection to an Ember+ provider and turns its byte stream into Glow trees and
 * user notifications. Connect drops any previous client and starts an asynchronous connect. On
 * success, ConnectCallback creates a GlowReader and starts a read loop in which ReceiveCallback
 * feeds each chunk to that reader and then issues the next read. The reader calls back into the
 * package, root and error handlers, which update State and LastTrafficTicks, answer keep-alive
 * requests and raise EmberRootReady or Notification. Writes frame a container through GlowOutput
 * and send it on the current socket, and access to _tcp and _glowReader goes under _sync.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using EmberLib.Glow.Framing;
using System.IO;
using BerLib;
using EmberLib.Glow;
using renriTra.Advanced;
using renriTra.Advanced.Validation;
using EmberLib.Framing;
using EmberLib.Glow.PowerPack.Xml;
using EmberPlusView.Model;
using EmberLib.Xml;
using System.Xml;

namespace EmberPlusView.Remote
{
    /// <summary>
    /// Each property setter raises PropertyChanged only when the new value differs from the stored
    /// one.
    /// </summary>
    [Aop.NotifyPropertyChanged]
    class Port : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Guards _tcp and _glowReader, which connect and receive callbacks on other threads read
        /// while Connect or Close may be replacing them.
        /// </summary>
        readonly object _sync = new object();
        /// <summary>
        /// One receive buffer reused by every BeginRead; within a read loop, the next read is
        /// issued only after the current chunk has been passed to the reader.
        /// </summary>
        byte[] _buffer = new byte[16384];
        TcpClient _tcp;
        GlowReader _glowReader;
        /// <summary>
        /// Numbers received chunks for trace output only; it is incremented outside the lock.
        /// </summary>
        int _rxCount;
        /// <summary>
        /// Last code reported by GlowReader_Error, with -1 meaning none yet. Neither Close nor
        /// Connect resets it.
        /// </summary>
        int _lastGlowFramingError = -1;

        /// <summary>
        /// The port starts Closed and opens nothing until Connect; remoteSlotId goes into every
        /// framed package and keep-alive request this port writes.
        /// </summary>
        public Port(string hostName, int tcpPort, TextWriter log, byte remoteSlotId = 0)
        {
            HostName = hostName;
            TcpPort = tcpPort;
            RemoteSlotId = remoteSlotId;
            Log = log;
            State = PortState.Closed;
        }

        public string HostName { get { return _HostName; } private set { if (!Equals(_HostName, value)) { _HostName = value; OnPropertyChanged("HostName"); } } }
        string _HostName;

        public int TcpPort { get { return _TcpPort; } private set { if (_TcpPort != value) { _TcpPort = value; OnPropertyChanged("TcpPort"); } } }
        int _TcpPort;

        public byte RemoteSlotId { get { return _RemoteSlotId; } private set { if (_RemoteSlotId != value) { _RemoteSlotId = value; OnPropertyChanged("RemoteSlotId"); } } }
        byte _RemoteSlotId;

        public PortState State { get { return _State; } private set { if (!Equals(_State, value)) { _State = value; OnPropertyChanged("State"); } } }
        PortState _State;

        public TextWriter Log { get { return _Log; } private set { if (!Equals(_Log, value)) { _Log = value; OnPropertyChanged("Log"); } } }
        TextWriter _Log;

        /// <summary>
        /// Environment.TickCount milliseconds at the last handled framed package; it is set only in
        /// GlowReader_PackageReceived, and TickCount wraps around.
        /// </summary>
        public int LastTrafficTicks { get { return _LastTrafficTicks; } private set { if (_LastTrafficTicks != value) { _LastTrafficTicks = value; OnPropertyChanged("LastTrafficTicks"); } } }
        int _LastTrafficTicks;

        [IsDependentOn("TcpPort"), IsDependentOn("HostName")] public string EndPointName { get { return string.Format("{0}:{1}", HostName, TcpPort); } }

        public class EmberRootReadyArgs : EventArgs
        {
            public GlowContainer Root { get; private set; }

            public EmberRootReadyArgs(GlowContainer root)
            {
                Root = root;
            }
        }

        public class NotificationArgs : EventArgs
        {
            public string Message { get; private set; }
            public UserNotificationKind Kind { get; private set; }

            public NotificationArgs(string message, UserNotificationKind kind)
            {
                Message = message;
                Kind = kind;
            }
        }

        public event EventHandler<EmberRootReadyArgs> EmberRootReady;

        protected virtual void OnEmberRootReady(EmberRootReadyArgs oArgs)
        {
            if (EmberRootReady != null)
                EmberRootReady(this, oArgs);
        }

        public event EventHandler<NotificationArgs> Notification;

        protected virtual void OnNotification(NotificationArgs e)
        {
            if (Notification != null)
                Notification(this, e);
        }

        /// <summary>
        /// Close runs first, so the old client and reader are released before the new client
        /// exists. The client is passed as AsyncState so that ConnectCallback can tell whether it
        /// is still the current one.
        /// </summary>
        public void Connect()
        {
            Close();

            lock (_sync)
            {
                State = PortState.Connecting;
                _tcp = new TcpClient();
                _tcp.BeginConnect(HostName, TcpPort, ConnectCallback, _tcp);
            }
        }

        /// <summary>
        /// If no client is connected, the container is dropped without error. Holding _sync while
        /// encoding keeps this container's packages together on the socket relative to other writes
        /// and keep-alive responses of this port.
        /// </summary>
        public void Write(GlowContainer root)
        {
            // A null root throws from the validation chain before the lock is taken.
            Validate.Begin().IsNotNull(root, ()=>root).End();
            lock (_sync)
            {
                var tcp = _tcp;
                if (tcp != null && tcp.Connected)
                {
                    // Called for each framed package the output produces. A send failure turns
                    // into State Error, or Closed if the client was disposed in the meantime.
                    EventHandler<FramingBerOutput.PackageReadyArgs> output = (_, e) =>
                    {
                        try
                        {
                            tcp.Client.Send(e.FramedPackage, e.FramedPackageLength, SocketFlags.None);
                        }
                        catch (SocketException)
                        {
                            State = PortState.Error;
                        }
                        catch (IOException)
                        {
                            State = PortState.Error;
                        }
                        catch (ObjectDisposedException)
                        {
                            State = PortState.Closed;
                        }
                    };

                    using (var bo = CreateFramingOutput(output))
                    {
                        root.Encode(bo);
                        // Finish runs before disposal so the last package still reaches the
                        // handler and the socket.
                        bo.Finish();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the request straight to the network stream. Unlike Write, a failing write is not
        /// caught here and propagates to the caller.
        /// </summary>
        public void WriteKeepAliveRequest()
        {
            lock (_sync)
            {
                var tcp = _tcp;
                if (tcp != null && tcp.Connected)
                {
                    int length;
                    var bytes = FramingBerOutput.WriteKeepAliveRequest(RemoteSlotId, out length);
                    tcp.GetStream().Write(bytes, 0, length);
                }
            }
        }

        /// <summary>
        /// Can be called when already closed: null fields are skipped and State is set to Closed
        /// again. Errors from TcpClient.Close are swallowed so the fields are still cleared.
        /// Pending callbacks of the old client then fail or find _tcp changed.
        /// </summary>
        public void Close()
        {
            lock (_sync)
            {
                if (_glowReader != null)
                    _glowReader.Dispose();

                if (_tcp != null)
                {
                    try
                    {
                        _tcp.Close();
                    }
                    catch
                    {
                    }
                }

                _glowReader = null;
                _tcp = null;
                State = PortState.Closed;
            }
        }

        /// <summary>
        /// Not locked and not checked, so any state, including Closed, becomes Idle.
        /// </summary>
        public void EnterIdleState()
        {
            State = PortState.Idle;
        }

        /// <summary>
        /// Returns to Connected only from Idle, so a port that failed or closed while idle keeps
        /// that state.
        /// </summary>
        public void LeaveIdleState()
        {
            if (State == PortState.Idle)
                State = PortState.Connected;
        }

        internal void RaiseNotification(string message, UserNotificationKind kind)
        {
            OnNotification(new NotificationArgs(message, kind));
        }

        /// <summary>
        /// Writes only when a log writer was given, and reads Log once so the null check and the
        /// write use the same value.
        /// </summary>
        void Trace(string format, params object[] args)
        {
            var wr = Log;
            if (wr != null)
                wr.WriteLine(format, args);
        }

        /// <summary>
        /// On success the state becomes ProtocolProbing, not Connected; Connected is set only when
        /// a handled package arrives in GlowReader_PackageReceived. The reader is created before
        /// the first read so ReceiveCallback finds it. EndConnect throws if the connection failed
        /// or the client was closed meanwhile.
        /// </summary>
        void ConnectCallback(IAsyncResult result)
        {
            var tcp = (TcpClient)result.AsyncState;
            try
            {
                tcp.EndConnect(result);

                lock (_sync)
                {
                    State = PortState.ProtocolProbing;
                    _glowReader = new GlowReader(GlowReader_RootReady, null);
                    _glowReader.Error += GlowReader_Error;
                    _glowReader.PackageReceived += GlowReader_PackageReceived;
                    _glowReader.FramingError += GlowReader_FramingError;
                }

                var ns = tcp.GetStream();
                // The loop carries the NetworkStream as AsyncState, so later reads use this stream
                // and not whatever _tcp holds then.
                ns.BeginRead(_buffer, 0, _buffer.Length, ReceiveCallback, ns);
            }
            catch
            {
                // A client that a later Connect or Close has already dropped leaves the state to
                // them.
                lock (_sync)
                    if (tcp == _tcp)
                        State = PortState.Error;
            }
        }

        FramingBerOutput CreateFramingOutput(EventHandler<FramingBerOutput.PackageReadyArgs> handler)
        {
            return new GlowOutput(RemoteSlotId, handler);
        }

        /// <summary>
        /// A read of zero bytes means the peer closed the connection, and the loop ends with State
        /// Error. Socket and I/O failures also end the loop with Error, while a stream disposed by
        /// Close ends it with Closed.
        /// </summary>
        void ReceiveCallback(IAsyncResult result)
        {
            try
            {
                var s = (Stream)result.AsyncState;
                var length = s.EndRead(result);
                if (length > 0)
                {
                    _rxCount++;
                    Trace("{2}: Received {0} bytes from {1}", length, EndPointName, _rxCount);

                    GlowReader reader;
                    // The reader is taken under the lock but used outside it.
                    lock (_sync)
                        reader = _glowReader;

                    if (reader != null)
                    {
                        try
                        {
                            reader.ReadBytes(_buffer, 0, length);
                        }
                        catch (BerException ex)
                        {
                            var err = string.Format("Invalid BER data received: {0}", ex.Message);
                            OnNotification(new NotificationArgs(err, UserNotificationKind.Error));

                            // The decoder is reset so parsing starts over with the next bytes, and
                            // the read loop continues below.
                            reader.BaseReader.Reset();
                        }
                    }

                    s.BeginRead(_buffer, 0, _buffer.Length, ReceiveCallback, s);
                }
                else
                {
                    lock (_sync)
                        State = PortState.Error;
                }
            }
            catch (SocketException)
            {
                lock (_sync)
                    State = PortState.Error;
            }
            catch (IOException)
            {
                lock (_sync)
                    State = PortState.Error;
            }
            catch (ObjectDisposedException)
            {
                lock (_sync)
                    State = PortState.Closed;
            }
        }

        /// <summary>
        /// Only message id 14 is handled. For it, command 1 is answered with a keep-alive response,
        /// command 2 is traced, command 0 is checked for the Glow DTD, and any other command warns.
        /// Every handled package, whatever its command, counts as traffic and sets Connected, which
        /// is how ProtocolProbing ends.
        /// </summary>
        void GlowReader_PackageReceived(object sender, FramingReader.PackageReceivedArgs e)
        {
            if (e.MessageId == 14)
            {
                lock (_sync)
                {
                    // A package that was still being parsed when Close ran finds no client: it is
                    // not answered and leaves the port Closed.
                    if (_tcp == null)
                        return;

                    var cmd = e.Command;
                    switch (cmd)
                    {
                        case 1:
                            {
                                int length;
                                var bytes = FramingBerOutput.WriteKeepAliveResponse(RemoteSlotId, out length);
                                Trace("Received Keep-Alive Request from {0}", EndPointName);
                                // Written while _sync is held, so it cannot interleave with
                                // packages sent by Write.
                                _tcp.GetStream().Write(bytes, 0, length);
                            }
                            break;

                        case 2:
                            Trace("Received Keep-Alive Response from {0}", EndPointName);
                            break;

                        case 0:
                            var dtd = e.Dtd;
                            if (dtd != Dtd.Glow)
                                OnNotification(new NotificationArgs(string.Format("Unexpected schema: dtd={0}", e.Dtd), UserNotificationKind.Warning));
                            break;

                        default:
                            OnNotification(new NotificationArgs(string.Format("Unexpected framing command: command={0}", e.Command), UserNotificationKind.Warning));
                            break;
                    }

                    LastTrafficTicks = Environment.TickCount;
                    State = PortState.Connected;
                }
            }
            else
            {
                OnNotification(new NotificationArgs(string.Format("Unexpected message: msg={0}", e.MessageId), UserNotificationKind.Warning));
            }
        }

        /// <summary>
        /// When XML console output is on, the tree is dumped to Log as Glow XML or generic Ember
        /// XML, and conversion errors go to the log instead of propagating. A GlowContainer root is
        /// always passed on, with a warning first if it is not one of the three expected types. A
        /// non-Glow root only raises an error.
        /// </summary>
        void GlowReader_RootReady(object sender, EmberLib.AsyncDomReader.RootReadyArgs e)
        {
            var root = e.Root as GlowContainer;

            if (Settings.Volatile.IsXmlConsoleOutputEnabled)
            {
                var wr = Log;
                if (wr != null)
                {
                    // CloseOutput false keeps Log open when the XmlWriter is disposed.
                    var settings = new XmlWriterSettings
                        { Indent = true, IndentChars = "  ", CloseOutput = false, OmitXmlDeclaration = true };
                    using (var w = XmlWriter.Create(wr, settings))
                    {
                        try
                        {
                            if (Settings.Volatile.IsGlowXmlOutputEnabled)
                            {
                                GlowXmlExport.Export(root, w);
                            }
                            else
                            {
                                XmlExport.Export(e.Root, w);
                            }
                        }
                        catch (Exception ex)
                        {
                            wr.WriteLine("Error converting to XML: {0}", ex.Message);
                        }
                    }
                    // The exported tree ends its line, so the next trace line starts on its own.
                    wr.WriteLine();
                }
            }

            if (root != null)
            {
                if (!(root is GlowRootElementCollection) &&
                    !(root is GlowStreamCollection) &&
                    !(root is GlowInvocationResult))
                {
                    OnNotification(new NotificationArgs(string.Format("Glow Root is of unexpected type: {0} ({1})", e.Root, e.Root.GetType()), UserNotificationKind.Warning));
                }
                OnEmberRootReady(new EmberRootReadyArgs(root));
            }
            else
            {
                OnNotification(new NotificationArgs(string.Format("Unexpected Ember Root: {0} ({1})", e.Root, e.Root.GetType()), UserNotificationKind.Error));
            }
        }

        /// <summary>
        /// Only the immediately preceding code is remembered, so codes 5, 5, 7, 5 give three
        /// notifications.
        /// </summary>
        void GlowReader_Error(object sender, GlowReader.ErrorArgs e)
        {
            if (_lastGlowFramingError != e.ErrorCode)
            {
                OnNotification(new NotificationArgs(string.Format("Glow Error: {0}", e.Message), UserNotificationKind.Error));
                _lastGlowFramingError = e.ErrorCode;
            }
        }

        /// <summary>
        /// Every framing error is reported; unlike Glow errors, these are not deduplicated.
        /// </summary>
        void GlowReader_FramingError(object sender, FramingReader.FramingErrorArgs e)
        {
            OnNotification(new NotificationArgs(string.Format("Framing Error: {0}", e.Message), UserNotificationKind.Error));
        }

        /// <summary>
        /// Reachable only through IDisposable. It clears Notification subscribers but leaves
        /// EmberRootReady as it is.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
            Notification = null;
        }
    }
}
