// Stand-in (replacement) for the outside Ember+ library: Glow over S101, the output that frames
// an encoded Glow tree and the reader that joins packets and decodes them into Glow types.
using System;
using EmberLib.Framing;

namespace EmberLib.Glow.Framing
{
    /// <summary>
    /// Frames Glow packets: DTD Glow with the DTD version as app bytes (minor, then major).
    /// </summary>
    public class GlowOutput : FramingBerOutput
    {
        public const byte DtdVersionMajor = 2;
        public const byte DtdVersionMinor = 31;

        public GlowOutput(byte slot, EventHandler<PackageReadyArgs> packageReady)
            : base(slot, Dtd.Glow, new[] { DtdVersionMinor, DtdVersionMajor }, packageReady)
        {
        }
    }

    /// <summary>
    /// Joins the payloads of a message's packets and raises the root-ready callback with each
    /// decoded Glow root. Packets out of order raise Error; malformed BER throws BerException
    /// from ReadBytes once the whole buffer is read (BaseReader.Reset then starts afresh).
    /// </summary>
    public class GlowReader : FramingReader
    {
        public const int ErrorPacketWithoutFirst = 1;
        public const int ErrorMessageIncomplete = 2;
        public const int ErrorUnexpectedDtd = 3;

        bool _isInMessage;
        BerLib.BerException _error;

        public class ErrorArgs : EventArgs
        {
            public ErrorArgs(int errorCode, string message)
            {
                ErrorCode = errorCode;
                Message = message;
            }

            public int ErrorCode { get; private set; }

            public string Message { get; private set; }
        }

        /// <param name="rootReady">Called with each decoded root.</param>
        /// <param name="state">Handed back in RootReadyArgs.State.</param>
        public GlowReader(EventHandler<AsyncDomReader.RootReadyArgs> rootReady, object state)
        {
            BaseReader = new AsyncDomReader(GlowTypes.Create, state);
            if (rootReady != null)
                BaseReader.RootReady += (sender, e) => rootReady(this, e);
        }

        public AsyncDomReader BaseReader { get; private set; }

        public event EventHandler<ErrorArgs> Error;

        protected override void OnPackage(PackageReceivedArgs package, byte[] payload, int offset, int count)
        {
            if (package.Dtd != Dtd.Glow)
            {
                OnError(ErrorUnexpectedDtd, string.Format("Packet with DTD {0} ignored", package.Dtd));
                return;
            }

            var isFirst = (package.Flags & 0x80) != 0;
            var isLast = (package.Flags & 0x40) != 0;
            if (isFirst)
            {
                if (_isInMessage)
                    OnError(ErrorMessageIncomplete, "A message started before the previous one was complete");
                BaseReader.Reset();
            }
            else if (!_isInMessage)
            {
                // An empty packet (flags 0x20) outside a message carries nothing to join.
                if (package.Flags != 0x20)
                    OnError(ErrorPacketWithoutFirst, "Packet without a first packet ignored");
                return;
            }

            _isInMessage = !isLast;
            try
            {
                if ((package.Flags & 0x20) == 0)
                    BaseReader.ReadBytes(payload, offset, count);
            }
            catch (BerLib.BerException ex)
            {
                // The rest of a broken message is skipped up to the next first packet; the frames
                // after it in the buffer are still read.
                _isInMessage = false;
                BaseReader.Reset();
                _error = _error ?? ex;
                return;
            }

            if (isLast && BaseReader.HasPendingData)
            {
                BaseReader.Reset();
                OnError(ErrorMessageIncomplete, "Message ended inside a BER value");
            }
        }

        /// <summary>
        /// Throws the first BerException met in the buffer. A message begun after it is dropped,
        /// as the caller's BaseReader.Reset would leave it broken.
        /// </summary>
        protected override void OnBytesRead()
        {
            var error = _error;
            _error = null;
            if (error != null)
            {
                _isInMessage = false;
                BaseReader.Reset();
                throw error;
            }
        }

        void OnError(int errorCode, string message)
        {
            var handler = Error;
            if (handler != null)
                handler(this, new ErrorArgs(errorCode, message));
        }
    }
}
