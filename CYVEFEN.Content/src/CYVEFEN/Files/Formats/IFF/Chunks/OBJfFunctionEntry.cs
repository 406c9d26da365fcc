namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// One entry point of an object: the routine that tests it and the routine that runs it (0: none).
    /// </summary>
    public struct OBJfFunctionEntry
    {
        public ushort ConditionFunction;
        public ushort ActionFunction;
    }
}
