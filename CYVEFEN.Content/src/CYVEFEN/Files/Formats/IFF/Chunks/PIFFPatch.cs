namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>One change of a PIFFEntry.</summary>
    public class PIFFPatch
    {
        /// <summary>Position in the source data (not in the output).</summary>
        public uint Offset;

        public uint Size;

        public PIFFPatchMode Mode;

        /// <summary>The bytes an INSERT writes.</summary>
        public byte[] Data;
    }
}
