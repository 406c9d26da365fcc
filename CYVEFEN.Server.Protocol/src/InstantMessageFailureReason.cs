namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// Why an instant message was not delivered. One byte on the wire.
    /// </summary>
    public enum InstantMessageFailureReason : byte
    {
        RECIEVERNOTFOUND = 0x00,
        IGNORED = 0x01,
        IGNORINGOTHER = 0x02,
        FILTERED = 0x03
    }
}
