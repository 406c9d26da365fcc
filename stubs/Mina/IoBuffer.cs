// Stands in for IoBuffer of the Mina network library (Mina.Core.Buffer), which no package registry
// serves. A fixed-size heap buffer with a position and a limit: write, Flip, then read. 32-bit
// integers are big-endian. Only the members the packets and IoBufferUtils use.
using System;
using System.IO;

namespace Mina.Core.Buffer
{
    public class IoBuffer
    {
        private byte[] Data;

        private int Position;

        private int Limit;

        private IoBuffer(int capacity)
        {
            Data = new byte[capacity];
            Limit = capacity;
        }

        public static IoBuffer Allocate(int capacity)
        {
            return new IoBuffer(capacity);
        }

        /// <summary>Bytes left between the position and the limit.</summary>
        public int Remaining
        {
            get { return Limit - Position; }
        }

        /// <summary>Ends writing: what was written becomes readable from the start.</summary>
        public IoBuffer Flip()
        {
            Limit = Position;
            Position = 0;
            return this;
        }

        public byte Get()
        {
            if (Remaining < 1) { throw new EndOfStreamException("IoBuffer underflow"); }
            return Data[Position++];
        }

        public IoBuffer Get(byte[] dst, int offset, int length)
        {
            if (length > Remaining) { throw new EndOfStreamException("IoBuffer underflow"); }
            Array.Copy(Data, Position, dst, offset, length);
            Position += length;
            return this;
        }

        public IoBuffer Put(byte value)
        {
            if (Remaining < 1) { throw new InvalidOperationException("IoBuffer overflow"); }
            Data[Position++] = value;
            return this;
        }

        public IoBuffer Put(byte[] src)
        {
            if (src.Length > Remaining) { throw new InvalidOperationException("IoBuffer overflow"); }
            Array.Copy(src, 0, Data, Position, src.Length);
            Position += src.Length;
            return this;
        }

        public int GetInt32()
        {
            var b = new byte[4];
            Get(b, 0, 4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        public IoBuffer PutInt32(int value)
        {
            return Put(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }
}
