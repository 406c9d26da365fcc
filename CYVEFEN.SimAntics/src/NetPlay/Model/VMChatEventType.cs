namespace CYVEFEN.SimAntics.NetPlay.Model
{
    /// <summary>
    /// What a chat event on the lot is: a line a sim said.
    /// </summary>
    public enum VMChatEventType
    {
        Message
    }
}
