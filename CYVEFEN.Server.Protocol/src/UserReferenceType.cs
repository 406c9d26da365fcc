namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// What the sender of an instant message is. One byte on the wire.
    /// </summary>
    public enum UserReferenceType : byte
    {
        AVATAR = 0x00
    }
}
