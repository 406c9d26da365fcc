using System.IO;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A line a player says on the lot, in one of its channels (0 the lot's own chat). Every VM raises it as a chat
    /// event from the avatar that said it.
    /// </summary>
    public class VMNetChatCmd : VMNetCommandBodyAbstract
    {
        public string Message = "";
        public byte ChannelID;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            if (caller == null) return false;
            vm.SignalChatEvent(new VMChatEvent(VMChatEventType.Message, caller.PersistID, Message, ChannelID));
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            // Only an avatar on the lot speaks, and only in a channel the lot has.
            if (caller == null) return false;
            return ChannelID == 0 || vm.TSOState.ChatChannels.Exists(x => x.ID == ChannelID);
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Message ?? "");
            writer.Write(ChannelID);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Message = reader.ReadString();
            ChannelID = reader.ReadByte();
        }
    }
}
