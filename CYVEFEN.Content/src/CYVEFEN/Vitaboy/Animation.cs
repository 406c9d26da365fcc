namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// An avatar animation: its name (which is its identity) and its length in frames.
    /// </summary>
    public class Animation
    {
        public string Name;
        public int NumFrames;
    }
}
