/*
 * Writes the given persist id onto every object in the multitile group of the object with that id,
 * so that all parts of a multi-tile object carry the same value. Verify refuses every copy, so a
 * player can never get it accepted.
 */
using System.IO;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// Gives an object the persist id the city assigned it. Sent by the server only.
    /// </summary>
    public class VMNetUpdatePersistStateCmd : VMNetCommandBodyAbstract
    {
        public short ObjectID;
        public uint PersistID;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            // An id that no longer resolves returns false and changes nothing.
            if (obj == null) return false;
            foreach (var o in obj.MultitileGroup.Objects) o.PersistID = PersistID;
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            return false;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectID);
            writer.Write(PersistID);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectID = reader.ReadInt16();
            PersistID = reader.ReadUInt32();
        }
    }
}
