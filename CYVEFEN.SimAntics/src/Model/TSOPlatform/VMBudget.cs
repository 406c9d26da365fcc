namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// An avatar's money as the lot last heard it from the global link.
    /// </summary>
    public class VMBudget
    {
        public uint Value;
    }
}
