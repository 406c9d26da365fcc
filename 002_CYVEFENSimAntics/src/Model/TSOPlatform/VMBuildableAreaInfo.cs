namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// The buildable sizes of a lot by its size class, in tiles.
    /// </summary>
    public class VMBuildableAreaInfo
    {
        public static readonly int[] BuildableSizes = { 16, 24, 32, 40, 48, 56, 64 };
    }
}
