/*
 * Holds an inventory request made of a request kind and a slot number, and reads and writes both
 * to an IoBuffer in the same order: the kind first, then the slot as an unsigned 32-bit value. The
 * action-request members return the kind as an untyped value and always report that no validation
 * is needed.
 */
using System;
using CYVEFEN.Server.Protocol.Electron.Model;
using Mina.Core.Buffer;
using CYVEFEN.Common.Serialization;
using CYVEFEN.Common.Serialization.Primitives;

namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    public class InventoryRequest : AbstractElectronPacket, IActionRequest
    {
        public InventoryRequestType Type;
        /// <summary>
        /// The slot is written and read for every request kind, including GET_ITEMS, so the two
        /// sides always exchange it.
        /// </summary>
        public uint Slot;

        /// <summary>
        /// Action Request members
        /// </summary>
        public object OType { get
        {
            return Type;
        } }

        public bool NeedsValidation
        {
            get { return false; }
        }
        /// <summary>
        ///   End Action Request members
        /// </summary>

        public override void Deserialize(IoBuffer input, ISerializationContext context)
        {
            // Must read in the same order that Serialize writes.
            this.Type = IoBufferUtils.GetEnum<InventoryRequestType>(input);
            this.Slot = IoBufferUtils.GetUInt32(input);
        }

        public override ElectronPacketType GetPacketType()
        {
            return ElectronPacketType.InventoryRequest;
        }

        public override void Serialize(IoBuffer output, ISerializationContext context)
        {
            IoBufferUtils.PutEnum(output, Type);
            IoBufferUtils.PutUInt32(output, Slot);
        }
    }
}
