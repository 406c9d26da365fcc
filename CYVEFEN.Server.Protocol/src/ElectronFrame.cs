using System;
using System.IO;
using Mina.Core.Buffer;

namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// An Electron packet in its wire form: its type (two bytes, high byte first), then the payload that the packet's
    /// own Serialize writes. Read makes a packet of the type it finds and lets its Deserialize read the payload.
    /// </summary>
    public static class ElectronFrame
    {
        public static byte[] Write(AbstractElectronPacket packet)
        {
            // IoBuffer does not grow: a packet that overflows is written again into one twice the size.
            for (int size = 1024; ; size *= 2)
            {
                var buffer = IoBuffer.Allocate(size);
                try
                {
                    var type = (ushort)packet.GetPacketType();
                    buffer.Put((byte)(type >> 8));
                    buffer.Put((byte)type);
                    packet.Serialize(buffer, null);
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                buffer.Flip();
                var bytes = new byte[buffer.Remaining];
                buffer.Get(bytes, 0, bytes.Length);
                return bytes;
            }
        }

        public static AbstractElectronPacket Read(byte[] frame)
        {
            var buffer = IoBuffer.Allocate(frame.Length);
            buffer.Put(frame);
            buffer.Flip();
            var type = (ElectronPacketType)((buffer.Get() << 8) | buffer.Get());
            var packet = Create(type);
            packet.Deserialize(buffer, null);
            return packet;
        }

        /// <summary>An empty packet of this type, to be read.</summary>
        private static AbstractElectronPacket Create(ElectronPacketType type)
        {
            switch (type)
            {
                case ElectronPacketType.InventoryRequest:
                    return new InventoryRequest();
                case ElectronPacketType.InventoryResponse:
                    return new InventoryResponse();
                case ElectronPacketType.InstantMessage:
                    return new InstantMessage();
                case ElectronPacketType.MailRequest:
                    return new MailRequest();
                default:
                    throw new InvalidDataException("Unknown packet type " + (ushort)type);
            }
        }
    }
}
