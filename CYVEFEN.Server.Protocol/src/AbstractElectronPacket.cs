using CYVEFEN.Common.Serialization;
using Mina.Core.Buffer;

namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// Base of every Electron packet: its type code and the reading and writing of its payload.
    /// </summary>
    public abstract class AbstractElectronPacket
    {
        public abstract ElectronPacketType GetPacketType();

        public abstract void Deserialize(IoBuffer input, ISerializationContext context);

        public abstract void Serialize(IoBuffer output, ISerializationContext context);
    }
}
