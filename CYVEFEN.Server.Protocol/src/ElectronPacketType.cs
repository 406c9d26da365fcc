namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// Identifies an Electron packet on the wire.
    /// </summary>
    public enum ElectronPacketType : ushort
    {
        InventoryRequest,
        InventoryResponse,
        InstantMessage,
        MailRequest
    }
}
