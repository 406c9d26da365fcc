using System.IO;

namespace CYVEFEN.SimAntics.NetPlay.Model
{
    /// <summary>
    /// A command on the wire: its type from the table, who sent it, whether the server already
    /// verified it (forwarded) and for whom alone it is (0 = everyone), then the body.
    /// </summary>
    public class VMNetCommand
    {
        public VMCommandType Type;
        public uint ActorUID;
        public bool Forwarded;
        public uint To;
        public VMNetCommandBodyAbstract Command;

        public VMNetCommand()
        {
        }

        public VMNetCommand(VMNetCommandBodyAbstract cmd)
        {
            Command = cmd;
            Type = VMCommandTypes.TypeOf(cmd);
        }

        public void SerializeInto(BinaryWriter writer)
        {
            writer.Write((byte)Type);
            writer.Write(ActorUID);
            writer.Write(Forwarded);
            writer.Write(To);
            Command.SerializeInto(writer);
        }

        public void Deserialize(BinaryReader reader)
        {
            Type = (VMCommandType)reader.ReadByte();
            ActorUID = reader.ReadUInt32();
            Forwarded = reader.ReadBoolean();
            To = reader.ReadUInt32();
            Command = VMCommandTypes.Create(Type);
            Command.Deserialize(reader);
        }
    }
}
