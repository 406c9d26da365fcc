namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>What a PIFFPatch does at its offset.</summary>
    public enum PIFFPatchMode : byte
    {
        /// <summary>Skips Size bytes of the source.</summary>
        REMOVE = 0,
        /// <summary>Writes Data (Size bytes).</summary>
        INSERT = 1
    }
}
