namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// An avatar's rights on this lot and its money.
    /// </summary>
    public class VMTSOAvatarState : VMPlatformState
    {
        public VMTSOAvatarPermissions Permissions;
    }
}
