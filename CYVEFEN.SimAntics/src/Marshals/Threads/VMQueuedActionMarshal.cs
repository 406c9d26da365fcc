/*
 * Writes a queued action's callee, interaction number, priority and UID to a binary stream and
 * reads them back. Deserialize must read in exactly the order and widths SerializeInto writes.
 */
using System.IO;

namespace CYVEFEN.SimAntics.Marshals.Threads
{
    /// <summary>
    /// A queued action saved: its callee, interaction, priority and id.
    /// </summary>
    public class VMQueuedActionMarshal
    {
        public short Callee;
        public int InteractionNumber;
        public short Priority;
        public ushort UID;

        /// <summary>
        /// Always ten bytes: 2 + 4 + 2 + 2.
        /// </summary>
        public void SerializeInto(BinaryWriter writer)
        {
            writer.Write(Callee);
            writer.Write(InteractionNumber);
            writer.Write(Priority);
            writer.Write(UID);
        }

        public void Deserialize(BinaryReader reader)
        {
            Callee = reader.ReadInt16();
            InteractionNumber = reader.ReadInt32();
            Priority = reader.ReadInt16();
            UID = reader.ReadUInt16();
        }
    }
}
