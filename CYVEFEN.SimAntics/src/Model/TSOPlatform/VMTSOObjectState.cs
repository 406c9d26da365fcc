namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// Who owns an object and how far it has been upgraded.
    /// </summary>
    public class VMTSOObjectState : VMPlatformState
    {
        public uint OwnerID;
        public byte UpgradeLevel;
    }
}
