namespace CYVEFEN.SimAntics.NetPlay.Model
{
    /// <summary>
    /// Something said on the lot, raised on every VM (VM.OnChatEvent) when the chat command runs: who said it (the
    /// avatar's persist id), the text, and the lot's channel it was said in (0 the lot's own chat).
    /// </summary>
    public class VMChatEvent
    {
        public VMChatEventType Type;
        public uint SenderUID;
        public string Text = "";
        public byte ChannelID;

        public VMChatEvent(VMChatEventType type, uint sender, string text, byte channel)
        {
            Type = type;
            SenderUID = sender;
            Text = text ?? "";
            ChannelID = channel;
        }
    }
}
