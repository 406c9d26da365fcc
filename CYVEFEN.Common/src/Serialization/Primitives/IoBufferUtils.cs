using System;
using System.IO;
using System.Text;
using Mina.Core.Buffer;

namespace CYVEFEN.Common.Serialization.Primitives
{
    /// <summary>
    /// Reads and writes the packet field types on an IoBuffer. Strings are UTF-8. A Pascal string
    /// has a one-byte length; a Pascal VLC string has a length of 7 bits a byte, low bits first,
    /// with the high bit set on every byte but the last.
    /// </summary>
    public static class IoBufferUtils
    {
        /// <summary>An enum as wide as its underlying type: one byte or four.</summary>
        public static T GetEnum<T>(IoBuffer buffer) where T : struct, System.Enum
        {
            if (Size<T>() == 1) { return (T)System.Enum.ToObject(typeof(T), buffer.Get()); }
            return (T)System.Enum.ToObject(typeof(T), buffer.GetInt32());
        }

        public static void PutEnum<T>(IoBuffer buffer, T value) where T : struct, System.Enum
        {
            var number = Convert.ToInt64(value);
            if (Size<T>() == 1) { buffer.Put((byte)number); }
            else { buffer.PutInt32((int)number); }
        }

        private static int Size<T>()
        {
            switch (Type.GetTypeCode(System.Enum.GetUnderlyingType(typeof(T))))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                    return 1;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    return 4;
                default:
                    throw new NotSupportedException("Enum width of " + typeof(T).Name);
            }
        }

        /// <summary>Same byte order as IoBuffer.GetInt32, which some packets use beside it.</summary>
        public static uint GetUInt32(IoBuffer buffer)
        {
            return (uint)buffer.GetInt32();
        }

        public static void PutUInt32(IoBuffer buffer, uint value)
        {
            buffer.PutInt32((int)value);
        }

        public static string GetPascalString(IoBuffer buffer)
        {
            return GetUtf8(buffer, buffer.Get());
        }

        public static void PutPascalString(IoBuffer buffer, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length > byte.MaxValue) { throw new ArgumentException("Pascal string longer than 255 bytes"); }
            buffer.Put((byte)bytes.Length);
            buffer.Put(bytes);
        }

        public static string GetPascalVLCString(IoBuffer buffer)
        {
            long length = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (shift > 28) { throw new InvalidDataException("String length too long"); }
                var b = buffer.Get();
                length |= (long)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) { break; }
            }
            if (length > buffer.Remaining) { throw new InvalidDataException("String length beyond the packet: " + length); }
            return GetUtf8(buffer, (int)length);
        }

        public static void PutPascalVLCString(IoBuffer buffer, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            var length = (uint)bytes.Length;
            while (length >= 0x80)
            {
                buffer.Put((byte)(length | 0x80));
                length >>= 7;
            }
            buffer.Put((byte)length);
            buffer.Put(bytes);
        }

        private static string GetUtf8(IoBuffer buffer, int length)
        {
            var bytes = new byte[length];
            buffer.Get(bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
