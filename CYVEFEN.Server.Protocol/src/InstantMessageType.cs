namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// An instant message, the note that one could not be delivered, or the receiver's note that one arrived. One
    /// byte on the wire.
    /// </summary>
    public enum InstantMessageType : byte
    {
        MESSAGE = 0x00,
        FAILED = 0x01,
        RECIEVED = 0x02
    }
}
