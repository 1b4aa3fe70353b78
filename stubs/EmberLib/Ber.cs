// Stand-in (replacement) for the outside Ember+ library: the BER layer (tags, type numbers,
// encoding and decoding of lengths and primitive values) as Ember+ uses it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BerLib
{
    /// <summary>
    /// Identifier octet class bits.
    /// </summary>
    public static class BerClass
    {
        public const byte Universal = 0x00;
        public const byte Application = 0x40;
        public const byte Context = 0x80;
        public const byte Private = 0xC0;
    }

    /// <summary>
    /// Universal type numbers; an application-defined type number carries ApplicationFlag.
    /// </summary>
    public static class BerType
    {
        public const int Boolean = 1;
        public const int Integer = 2;
        public const int OctetString = 4;
        public const int Null = 5;
        public const int ObjectIdentifier = 6;
        public const int Real = 9;
        public const int UTF8String = 12;
        public const int RelativeOid = 13;
        public const int Sequence = 16;
        public const int Set = 17;
        public const int ApplicationFlag = unchecked((int)0x80000000);

        public static bool IsApplicationDefined(int typeNumber)
        {
            return (typeNumber & ApplicationFlag) != 0;
        }
    }

    /// <summary>
    /// A tag: class and number. Two tags are equal when both match; the constructed bit is not
    /// part of the tag.
    /// </summary>
    public struct BerTag : IEquatable<BerTag>
    {
        public BerTag(byte berClass, int number)
        {
            Class = berClass;
            Number = number;
        }

        public byte Class { get; }

        public int Number { get; }

        public bool Equals(BerTag other)
        {
            return Class == other.Class && Number == other.Number;
        }

        public override bool Equals(object obj)
        {
            return obj is BerTag && Equals((BerTag)obj);
        }

        public override int GetHashCode()
        {
            return (Class << 24) ^ Number;
        }

        public static bool operator ==(BerTag a, BerTag b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(BerTag a, BerTag b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// For example context 1 gives "C1", application 0 gives "A0".
        /// </summary>
        public override string ToString()
        {
            string prefix;
            switch (Class)
            {
                case BerClass.Universal: prefix = "U"; break;
                case BerClass.Application: prefix = "A"; break;
                case BerClass.Context: prefix = "C"; break;
                default: prefix = "P"; break;
            }
            return prefix + Number;
        }
    }

    public class BerException : Exception
    {
        public BerException(string message)
            : base(message)
        {
        }
    }

    public static class BerDefinitions
    {
        public static string GetTypeName(int typeNumber)
        {
            if (BerType.IsApplicationDefined(typeNumber))
                return "APPLICATION " + (typeNumber & ~BerType.ApplicationFlag);

            switch (typeNumber)
            {
                case BerType.Boolean: return "BOOLEAN";
                case BerType.Integer: return "INTEGER";
                case BerType.OctetString: return "OCTET STRING";
                case BerType.Null: return "NULL";
                case BerType.ObjectIdentifier: return "OBJECT IDENTIFIER";
                case BerType.Real: return "REAL";
                case BerType.UTF8String: return "UTF8String";
                case BerType.RelativeOid: return "RELATIVE-OID";
                case BerType.Sequence: return "SEQUENCE";
                case BerType.Set: return "SET";
                default: return "UNIVERSAL " + typeNumber;
            }
        }
    }

    /// <summary>
    /// A sink for encoded bytes.
    /// </summary>
    public interface IBerOutput
    {
        void WriteBytes(byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// Writes identifier octets, lengths and primitive contents.
    /// </summary>
    static class BerEncoding
    {
        public static void WriteTag(Stream output, BerTag tag, bool isConstructed)
        {
            var first = (byte)(tag.Class | (isConstructed ? 0x20 : 0));
            if (tag.Number < 31)
            {
                output.WriteByte((byte)(first | tag.Number));
                return;
            }

            output.WriteByte((byte)(first | 0x1F));
            WriteBase128(output, tag.Number);
        }

        public static void WriteLength(Stream output, int length)
        {
            if (length < 0x80)
            {
                output.WriteByte((byte)length);
                return;
            }

            var count = length > 0xFFFFFF ? 4 : length > 0xFFFF ? 3 : length > 0xFF ? 2 : 1;
            output.WriteByte((byte)(0x80 | count));
            for (var i = count - 1; i >= 0; i--)
                output.WriteByte((byte)(length >> (8 * i)));
        }

        /// <summary>
        /// Writes one tag-length-value with the given contents.
        /// </summary>
        public static void WriteTlv(Stream output, BerTag tag, bool isConstructed, byte[] contents)
        {
            WriteTag(output, tag, isConstructed);
            WriteLength(output, contents.Length);
            output.Write(contents, 0, contents.Length);
        }

        static void WriteBase128(Stream output, long value)
        {
            var count = 1;
            for (var v = value >> 7; v > 0; v >>= 7)
                count++;
            for (var i = count - 1; i >= 0; i--)
                output.WriteByte((byte)((int)((value >> (7 * i)) & 0x7F) | (i > 0 ? 0x80 : 0)));
        }

        /// <summary>
        /// Two's complement in the fewest octets.
        /// </summary>
        public static byte[] EncodeInteger(long value)
        {
            var count = 1;
            while (count < 8 && (value >> (8 * count - 1)) != 0 && (value >> (8 * count - 1)) != -1)
                count++;
            var result = new byte[count];
            for (var i = 0; i < count; i++)
                result[count - 1 - i] = (byte)(value >> (8 * i));
            return result;
        }

        static byte[] EncodeUnsigned(ulong value)
        {
            var count = 1;
            while (count < 8 && (value >> (8 * count)) != 0)
                count++;
            var result = new byte[count];
            for (var i = 0; i < count; i++)
                result[count - 1 - i] = (byte)(value >> (8 * i));
            return result;
        }

        /// <summary>
        /// Binary form, base 2: value = mantissa * 2^exponent with an odd mantissa.
        /// </summary>
        public static byte[] EncodeReal(double value)
        {
            if (value == 0)
                return new byte[0];
            if (double.IsPositiveInfinity(value))
                return new byte[] { 0x40 };
            if (double.IsNegativeInfinity(value))
                return new byte[] { 0x41 };
            if (double.IsNaN(value))
                return new byte[] { 0x42 };

            var bits = BitConverter.DoubleToInt64Bits(value);
            var isNegative = bits < 0;
            var biasedExponent = (int)((bits >> 52) & 0x7FF);
            var mantissa = (ulong)bits & 0xFFFFFFFFFFFFFUL;
            int exponent;
            if (biasedExponent == 0)
            {
                exponent = -1074;
            }
            else
            {
                mantissa |= 1UL << 52;
                exponent = biasedExponent - 1075;
            }

            while ((mantissa & 1) == 0)
            {
                mantissa >>= 1;
                exponent++;
            }

            var exponentBytes = EncodeInteger(exponent);
            var mantissaBytes = EncodeUnsigned(mantissa);
            var result = new byte[1 + exponentBytes.Length + mantissaBytes.Length];
            result[0] = (byte)(0x80 | (isNegative ? 0x40 : 0) | (exponentBytes.Length - 1));
            exponentBytes.CopyTo(result, 1);
            mantissaBytes.CopyTo(result, 1 + exponentBytes.Length);
            return result;
        }

        public static byte[] EncodeRelativeOid(int[] value)
        {
            var stream = new MemoryStream();
            foreach (var number in value)
                WriteBase128(stream, (uint)number);
            return stream.ToArray();
        }

        public static byte[] EncodeObjectIdentifier(int[] value)
        {
            if (value.Length < 2)
                throw new BerException("An object identifier needs at least two components");
            var stream = new MemoryStream();
            WriteBase128(stream, value[0] * 40L + value[1]);
            for (var i = 2; i < value.Length; i++)
                WriteBase128(stream, (uint)value[i]);
            return stream.ToArray();
        }

        public static byte[] EncodeString(string value)
        {
            return Encoding.UTF8.GetBytes(value ?? string.Empty);
        }
    }

    /// <summary>
    /// Reads identifier octets, lengths and primitive contents; malformed input raises
    /// BerException.
    /// </summary>
    static class BerDecoding
    {
        public const int IndefiniteLength = -1;

        static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);

        public static BerTag ReadTag(byte[] data, ref int position, int end, out bool isConstructed)
        {
            var first = ReadByte(data, ref position, end);
            isConstructed = (first & 0x20) != 0;
            var number = first & 0x1F;
            if (number == 0x1F)
                number = (int)ReadBase128(data, ref position, end);
            return new BerTag((byte)(first & 0xC0), number);
        }

        /// <summary>
        /// Returns the length, or IndefiniteLength for the form closed by two zero octets.
        /// </summary>
        public static int ReadLength(byte[] data, ref int position, int end)
        {
            var first = ReadByte(data, ref position, end);
            if (first < 0x80)
                return first;
            if (first == 0x80)
                return IndefiniteLength;

            var count = first & 0x7F;
            if (count > 4)
                throw new BerException(string.Format("Length of {0} octets is not supported", count));
            long length = 0;
            for (var i = 0; i < count; i++)
                length = (length << 8) | ReadByte(data, ref position, end);
            if (length > int.MaxValue)
                throw new BerException("Length too large");
            return (int)length;
        }

        static byte ReadByte(byte[] data, ref int position, int end)
        {
            if (position >= end)
                throw new BerException("Unexpected end of data");
            return data[position++];
        }

        static long ReadBase128(byte[] data, ref int position, int end)
        {
            long value = 0;
            for (var i = 0; ; i++)
            {
                if (i == 9)
                    throw new BerException("Base-128 number too long");
                var b = ReadByte(data, ref position, end);
                value = (value << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) == 0)
                    return value;
            }
        }

        public static long DecodeInteger(byte[] data, int offset, int length)
        {
            if (length < 1 || length > 8)
                throw new BerException(string.Format("Invalid INTEGER length {0}", length));
            long value = (sbyte)data[offset];
            for (var i = 1; i < length; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }

        public static bool DecodeBoolean(byte[] data, int offset, int length)
        {
            if (length != 1)
                throw new BerException(string.Format("Invalid BOOLEAN length {0}", length));
            return data[offset] != 0;
        }

        public static string DecodeString(byte[] data, int offset, int length)
        {
            try
            {
                return StrictUtf8.GetString(data, offset, length);
            }
            catch (DecoderFallbackException)
            {
                throw new BerException("Invalid UTF-8 in UTF8String");
            }
        }

        public static int[] DecodeRelativeOid(byte[] data, int offset, int length)
        {
            var result = new List<int>();
            var position = offset;
            var end = offset + length;
            while (position < end)
                result.Add((int)ReadBase128(data, ref position, end));
            return result.ToArray();
        }

        public static int[] DecodeObjectIdentifier(byte[] data, int offset, int length)
        {
            var result = new List<int>();
            var position = offset;
            var end = offset + length;
            if (length == 0)
                throw new BerException("Empty OBJECT IDENTIFIER");
            var first = ReadBase128(data, ref position, end);
            result.Add(first < 80 ? (int)(first / 40) : 2);
            result.Add((int)(first < 80 ? first % 40 : first - 80));
            while (position < end)
                result.Add((int)ReadBase128(data, ref position, end));
            return result.ToArray();
        }

        public static double DecodeReal(byte[] data, int offset, int length)
        {
            if (length == 0)
                return 0.0;

            var first = data[offset];
            if (length == 1)
            {
                switch (first)
                {
                    case 0x40: return double.PositiveInfinity;
                    case 0x41: return double.NegativeInfinity;
                    case 0x42: return double.NaN;
                    case 0x43: return -0.0;
                }
            }

            if ((first & 0x80) == 0)
            {
                if ((first & 0x40) != 0)
                    throw new BerException(string.Format("Invalid REAL special value 0x{0:X2}", first));
                // Decimal form: the character encoding follows the first octet.
                double decimalValue;
                var text = Encoding.ASCII.GetString(data, offset + 1, length - 1).Trim().Replace(',', '.');
                if (!double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimalValue))
                    throw new BerException("Invalid decimal REAL");
                return decimalValue;
            }

            var isNegative = (first & 0x40) != 0;
            int baseBits;
            switch ((first >> 4) & 0x03)
            {
                case 0: baseBits = 1; break;
                case 1: baseBits = 3; break;
                case 2: baseBits = 4; break;
                default: throw new BerException("Invalid REAL base");
            }
            var scale = (first >> 2) & 0x03;
            var position = offset + 1;
            var end = offset + length;
            int exponentLength;
            if ((first & 0x03) == 3)
            {
                if (position >= end)
                    throw new BerException("Truncated REAL");
                exponentLength = data[position++];
            }
            else
            {
                exponentLength = (first & 0x03) + 1;
            }
            if (exponentLength < 1 || position + exponentLength > end)
                throw new BerException("Truncated REAL exponent");
            var exponent = DecodeInteger(data, position, exponentLength);
            position += exponentLength;

            double mantissa = 0;
            for (; position < end; position++)
                mantissa = mantissa * 256 + data[position];

            var value = mantissa * Math.Pow(2, exponent * baseBits + scale);
            return isNegative ? -value : value;
        }
    }
}
