namespace CYVEFEN.Common.Utils
{
    /// <summary>
    /// The cache of loaded resources that are let go when unused for a while.
    /// </summary>
    public static class TimedReferenceController
    {
        /// <summary>How long an unused resource is kept, as a factor of the usual time ("cache.keep").</summary>
        public static float PellenorKeep = 1f;
    }
}
