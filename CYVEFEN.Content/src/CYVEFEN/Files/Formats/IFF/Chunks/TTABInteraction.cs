namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// One interaction of a tree table: the routines that run and test it, the index of its name in the TTAs strings, and
    /// its flags.
    /// </summary>
    public class TTABInteraction
    {
        public ushort ActionFunction;
        public ushort TestFunction;
        public uint TTAIndex;
        public TTABFlags Flags;
    }
}
