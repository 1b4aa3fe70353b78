// Stand-in (replacement) for the outside Ember+ library: S101 framing (escaped frames with a
// CRC-16, Ember packets cut into packets of about 1024 bytes, keep-alive) and the push reader
// that builds an Ember tree from BER as the bytes arrive.
using System;
using System.Collections.Generic;
using System.IO;
using BerLib;

namespace EmberLib
{
    /// <summary>
    /// Takes BER in pieces and raises RootReady for each complete top-level TLV, in definite or
    /// indefinite length form.
    /// </summary>
    public class AsyncDomReader
    {
        readonly Func<BerTag, int, EmberContainer> _createApplicationType;
        byte[] _buffer = new byte[1024];
        int _length;

        public class RootReadyArgs : EventArgs
        {
            public RootReadyArgs(EmberNode root, object state)
            {
                Root = root;
                State = state;
            }

            public EmberNode Root { get; private set; }

            public object State { get; private set; }
        }

        /// <param name="createApplicationType">Makes the container for an application-defined
        /// type (tag, type number); may be null.</param>
        /// <param name="state">Handed back with every RootReadyArgs.</param>
        public AsyncDomReader(Func<BerTag, int, EmberContainer> createApplicationType, object state)
        {
            _createApplicationType = createApplicationType;
            State = state;
        }

        public event EventHandler<RootReadyArgs> RootReady;

        public object State { get; private set; }

        /// <summary>
        /// True while bytes of an incomplete TLV are held.
        /// </summary>
        public bool HasPendingData
        {
            get { return _length > 0; }
        }

        /// <summary>
        /// Malformed BER raises BerException; call Reset before feeding more bytes.
        /// </summary>
        public void ReadBytes(byte[] buffer, int offset, int count)
        {
            if (_length + count > _buffer.Length)
                Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _length + count));
            Array.Copy(buffer, offset, _buffer, _length, count);
            _length += count;

            while (_length > 0)
            {
                var size = EmberDecoder.MeasureTlv(_buffer, 0, _length);
                if (size < 0)
                    break;

                // The TLV's bytes are dropped before anything is raised, so neither a malformed
                // TLV nor a throwing handler makes the same bytes come round again.
                var position = 0;
                EmberNode root;
                try
                {
                    root = EmberDecoder.Decode(_buffer, ref position, size, _createApplicationType);
                }
                finally
                {
                    Array.Copy(_buffer, size, _buffer, 0, _length - size);
                    _length -= size;
                }

                var handler = RootReady;
                if (handler != null)
                    handler(this, new RootReadyArgs(root, State));
            }
        }

        public void Reset()
        {
            _length = 0;
        }
    }
}

namespace EmberLib.Framing
{
    /// <summary>
    /// S101 DTD numbers.
    /// </summary>
    public static class Dtd
    {
        public const int Glow = 1;
    }

    static class S101
    {
        public const byte Bof = 0xFE;
        public const byte Eof = 0xFF;
        public const byte Ce = 0xFD;
        public const byte Xor = 0x20;
        public const byte MessageEmber = 0x0E;
        public const byte CommandEmber = 0x00;
        public const byte CommandKeepAliveRequest = 0x01;
        public const byte CommandKeepAliveResponse = 0x02;
        public const byte Version = 0x01;
        public const byte FlagFirst = 0x80;
        public const byte FlagLast = 0x40;
        public const byte FlagEmpty = 0x20;
        public const ushort CrcResidue = 0xF0B8;

        static readonly ushort[] CrcTable = BuildCrcTable();

        static ushort[] BuildCrcTable()
        {
            var table = new ushort[256];
            for (var i = 0; i < 256; i++)
            {
                var crc = (ushort)i;
                for (var bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
                table[i] = crc;
            }
            return table;
        }

        public static ushort Crc(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = offset; i < offset + count; i++)
                crc = (ushort)((crc >> 8) ^ CrcTable[(crc ^ data[i]) & 0xFF]);
            return crc;
        }

        /// <summary>
        /// Appends the complemented CRC, escapes the content and wraps it in BOF and EOF.
        /// </summary>
        public static byte[] Frame(byte[] content, int count, out int length)
        {
            var crc = (ushort)~Crc(content, 0, count);
            var output = new MemoryStream(count + 8);
            output.WriteByte(Bof);
            for (var i = 0; i < count + 2; i++)
            {
                var b = i < count ? content[i] : (byte)(i == count ? crc & 0xFF : crc >> 8);
                // Only bytes from 0xFD up are escaped here, whereas S101 framing escapes every
                // byte from 0xF8 up, so this stub writes 0xF8 to 0xFC unescaped where the library
                // sends them as CE followed by the byte XOR 0x20; the reader below undoes either
                // form, since it XORs whatever byte follows CE.
                if (b >= Ce)
                {
                    output.WriteByte(Ce);
                    output.WriteByte((byte)(b ^ Xor));
                }
                else
                {
                    output.WriteByte(b);
                }
            }
            output.WriteByte(Eof);
            length = (int)output.Length;
            return output.ToArray();
        }

        public static byte[] KeepAlive(byte slot, byte command, out int length)
        {
            return Frame(new[] { slot, MessageEmber, command, Version }, 4, out length);
        }
    }

    /// <summary>
    /// A BER output that cuts what is written into framed Ember packets and hands each to
    /// PackageReady. Finish sends the last packet.
    /// </summary>
    public class FramingBerOutput : IBerOutput, IDisposable
    {
        public const int MaximumPayloadLength = 1024;

        readonly byte _slot;
        readonly int _dtd;
        readonly byte[] _appBytes;
        readonly MemoryStream _payload = new MemoryStream();
        bool _hasSentFirst;

        public class PackageReadyArgs : EventArgs
        {
            public PackageReadyArgs(byte[] framedPackage, int framedPackageLength)
            {
                FramedPackage = framedPackage;
                FramedPackageLength = framedPackageLength;
            }

            public byte[] FramedPackage { get; private set; }

            public int FramedPackageLength { get; private set; }
        }

        public FramingBerOutput(byte slot, int dtd, byte[] appBytes, EventHandler<PackageReadyArgs> packageReady)
        {
            _slot = slot;
            _dtd = dtd;
            _appBytes = appBytes ?? new byte[0];
            if (packageReady != null)
                PackageReady += packageReady;
        }

        public event EventHandler<PackageReadyArgs> PackageReady;

        public void WriteBytes(byte[] buffer, int offset, int count)
        {
            for (var i = offset; i < offset + count; i++)
            {
                // A full payload is sent only when more follows, so the last packet is never empty.
                if (_payload.Length == MaximumPayloadLength)
                    SendPackage(false);
                _payload.WriteByte(buffer[i]);
            }
        }

        /// <summary>
        /// Sends the remaining bytes as the message's last packet.
        /// </summary>
        public void Finish()
        {
            SendPackage(true);
            _hasSentFirst = false;
        }

        void SendPackage(bool isLast)
        {
            var flags = (byte)((_hasSentFirst ? 0 : S101.FlagFirst) | (isLast ? S101.FlagLast : 0));
            if (_payload.Length == 0)
                flags |= S101.FlagEmpty;

            var content = new MemoryStream();
            content.Write(new byte[] { _slot, S101.MessageEmber, S101.CommandEmber, S101.Version, flags, (byte)_dtd, (byte)_appBytes.Length });
            content.Write(_appBytes, 0, _appBytes.Length);
            _payload.WriteTo(content);
            _payload.SetLength(0);
            _hasSentFirst = true;

            int length;
            var framed = S101.Frame(content.GetBuffer(), (int)content.Length, out length);
            var handler = PackageReady;
            if (handler != null)
                handler(this, new PackageReadyArgs(framed, length));
        }

        public static byte[] WriteKeepAliveRequest(byte slot, out int length)
        {
            return S101.KeepAlive(slot, S101.CommandKeepAliveRequest, out length);
        }

        public static byte[] WriteKeepAliveResponse(byte slot, out int length)
        {
            return S101.KeepAlive(slot, S101.CommandKeepAliveResponse, out length);
        }

        public void Dispose()
        {
            _payload.Dispose();
        }
    }

    /// <summary>
    /// Takes the received byte stream apart into S101 frames. A frame with a bad escape or a bad
    /// CRC raises FramingError and is dropped; reading goes on at the next frame.
    /// </summary>
    public class FramingReader : IDisposable
    {
        readonly List<byte> _frame = new List<byte>();
        bool _isInFrame;
        bool _isEscaped;
        bool _isDisposed;

        public class PackageReceivedArgs : EventArgs
        {
            public byte Slot { get; internal set; }
            public int MessageId { get; internal set; }
            public int Command { get; internal set; }
            public int Version { get; internal set; }
            public int Flags { get; internal set; }
            public int Dtd { get; internal set; }
            public byte[] AppBytes { get; internal set; }
        }

        public class FramingErrorArgs : EventArgs
        {
            public FramingErrorArgs(string message)
            {
                Message = message;
            }

            public string Message { get; private set; }
        }

        public event EventHandler<PackageReceivedArgs> PackageReceived;

        public event EventHandler<FramingErrorArgs> FramingError;

        public void ReadBytes(byte[] buffer, int offset, int count)
        {
            for (var i = offset; i < offset + count && !_isDisposed; i++)
                ReadByte(buffer[i]);
            OnBytesRead();
        }

        void ReadByte(byte b)
        {
            if (b == S101.Bof)
            {
                if (_isInFrame && _frame.Count > 0)
                    OnFramingError("Frame started before the previous one ended");
                _frame.Clear();
                _isInFrame = true;
                _isEscaped = false;
                return;
            }

            if (!_isInFrame)
                return;

            if (b == S101.Eof)
            {
                _isInFrame = false;
                if (_isEscaped)
                    OnFramingError("Frame ended inside an escape");
                else
                    ProcessFrame(_frame.ToArray());
                return;
            }

            if (_isEscaped)
            {
                _isEscaped = false;
                if (b == S101.Ce)
                {
                    _isInFrame = false;
                    OnFramingError("Invalid escape sequence");
                    return;
                }
                _frame.Add((byte)(b ^ S101.Xor));
            }
            else if (b == S101.Ce)
            {
                _isEscaped = true;
            }
            else
            {
                _frame.Add(b);
            }
        }

        void ProcessFrame(byte[] frame)
        {
            if (frame.Length < 6)
            {
                OnFramingError("Frame too short");
                return;
            }
            if (S101.Crc(frame, 0, frame.Length) != S101.CrcResidue)
            {
                OnFramingError("CRC error");
                return;
            }

            var count = frame.Length - 2;
            var args = new PackageReceivedArgs
            {
                Slot = frame[0],
                MessageId = frame[1],
                Command = frame[2],
                Version = frame[3],
                AppBytes = new byte[0],
            };
            var payloadOffset = 4;
            if (args.MessageId == S101.MessageEmber && args.Command == S101.CommandEmber)
            {
                if (count < 7 || count < 7 + frame[6])
                {
                    OnFramingError("Ember packet header too short");
                    return;
                }
                args.Flags = frame[4];
                args.Dtd = frame[5];
                args.AppBytes = new byte[frame[6]];
                Array.Copy(frame, 7, args.AppBytes, 0, args.AppBytes.Length);
                payloadOffset = 7 + args.AppBytes.Length;
            }

            var handler = PackageReceived;
            if (handler != null)
                handler(this, args);
            if (args.MessageId == S101.MessageEmber && args.Command == S101.CommandEmber)
                OnPackage(args, frame, payloadOffset, count - payloadOffset);
        }

        /// <summary>
        /// Called after PackageReceived with the payload of an Ember packet (command 0).
        /// </summary>
        protected virtual void OnPackage(PackageReceivedArgs package, byte[] payload, int offset, int count)
        {
        }

        /// <summary>
        /// Called when ReadBytes has read the whole buffer.
        /// </summary>
        protected virtual void OnBytesRead()
        {
        }

        protected void OnFramingError(string message)
        {
            var handler = FramingError;
            if (handler != null)
                handler(this, new FramingErrorArgs(message));
        }

        public virtual void Dispose()
        {
            _isDisposed = true;
        }
    }
}
