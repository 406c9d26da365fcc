/*
 * Writes an entity's object ID, persistent ID, tile position and level to a binary stream and
 * reads them back in the same field order and widths.
 */
using System.IO;

namespace CYVEFEN.SimAntics.Marshals
{
    /// <summary>
    /// An entity's saved identity and place, written and read in one order.
    /// </summary>
    public class VMEntityMarshal
    {
        public short ObjectID;
        public uint PersistID;
        public short X, Y;
        public sbyte Level;

        /// <summary>
        /// Eleven bytes per entity: 2 + 4 + 2 + 2 + 1, with Level as a signed byte.
        /// </summary>
        public void SerializeInto(BinaryWriter writer)
        {
            writer.Write(ObjectID);
            writer.Write(PersistID);
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Level);
        }

        public void Deserialize(BinaryReader reader)
        {
            ObjectID = reader.ReadInt16();
            PersistID = reader.ReadUInt32();
            X = reader.ReadInt16();
            Y = reader.ReadInt16();
            Level = reader.ReadSByte();
        }
    }
}
