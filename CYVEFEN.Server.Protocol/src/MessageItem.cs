namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// A letter: who sent it to whom, its subject and body, and its kind (Type, Subtype).
    /// </summary>
    public class MessageItem
    {
        public string Subject;
        public string Body;
        public string SenderName;
        public int Type;
        public int Subtype;
        public uint SenderID;
        public uint TargetID;
    }
}
