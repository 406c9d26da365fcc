/*
 * Moves an avatar's persistent ID and three short arrays of rule state (boost, tired, profession)
 * between the avatar and a byte stream. Save collects the arrays from the Pellenor rule classes,
 * and SerializeInto writes them. Deserialize reads them back, and Load writes them onto an avatar.
 * The block order and the 16-bit length prefixes are shared by both stream methods.
 */
using System.IO;
using CYVEFEN.SimAntics.Engine;

namespace CYVEFEN.SimAntics.Marshals
{
    /// <summary>
    /// The rules' state of an avatar as saved when it leaves a lot and given back when it is
    /// loaded again: its boosts (infinite ones saved as timers), payout tallies and professions.
    /// </summary>
    public class VMAvatarMarshal
    {
        public uint PersistID;
        public short[] Boost = new short[0];
        public short[] Tired = new short[0];
        public short[] Profession = new short[0];

        public static VMAvatarMarshal Save(VM vm, VMAvatar a)
        {
            return new VMAvatarMarshal
            {
                PersistID = a.PersistID,
                Boost = PellenorBoost.ForSave(vm, PellenorBoost.Read(a)),
                Tired = PellenorTired.Read(a),
                Profession = PellenorProfession.Read(a)
            };
        }

        public void Load(VMAvatar a)
        {
            a.PersistID = PersistID;
            PellenorBoost.Write(a, Boost);
            PellenorTired.Write(a, Tired);
            PellenorProfession.Write(a, Profession);
        }

        public void SerializeInto(BinaryWriter writer)
        {
            writer.Write(PersistID);
            // Each block is a 16-bit count followed by its shorts; for example, a Boost of 3
            // values takes 2 + 6 bytes. Boost, Tired, Profession is the order ReadBlock calls
            // follow.
            foreach (var block in new[] { Boost, Tired, Profession })
            {
                writer.Write((short)block.Length);
                foreach (var v in block) writer.Write(v);
            }
        }

        public void Deserialize(BinaryReader reader)
        {
            PersistID = reader.ReadUInt32();
            Boost = ReadBlock(reader);
            Tired = ReadBlock(reader);
            Profession = ReadBlock(reader);
        }

        private static short[] ReadBlock(BinaryReader reader)
        {
            // The count read first sizes the array, then that many shorts follow.
            var block = new short[reader.ReadInt16()];
            for (int i = 0; i < block.Length; i++) block[i] = reader.ReadInt16();
            return block;
        }
    }
}
