namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// What a mail request asks of the city. One byte on the wire.
    /// </summary>
    public enum MailRequestType : byte
    {
        Send = 0x00
    }
}
