using System;
using System.IO;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// A binary diff of one chunk's payload. Patches are applied in order; each Offset is a position in the source data,
    /// so offsets never go back (a replace is an INSERT at k, then a REMOVE at k).
    /// </summary>
    public class PIFFEntry
    {
        public uint NewDataSize;

        public PIFFPatch[] Patches;

        /// <summary>
        /// The patched copy of src. Throws when an offset or removed range lies outside src or behind an earlier change,
        /// on an unknown mode, and when the result is not NewDataSize bytes long.
        /// </summary>
        public byte[] Apply(byte[] src)
        {
            using (var result = new MemoryStream())
            {
                int s = 0;
                foreach (var p in Patches)
                {
                    if (p.Offset < s || p.Offset > src.Length) { throw new InvalidDataException("Patch offset " + p.Offset + " out of range."); }
                    result.Write(src, s, (int)p.Offset - s);
                    s = (int)p.Offset;
                    switch (p.Mode)
                    {
                        case PIFFPatchMode.INSERT:
                            result.Write(p.Data, 0, p.Data.Length);
                            break;
                        case PIFFPatchMode.REMOVE:
                            if (p.Size > src.Length - s) { throw new InvalidDataException("Patch removes past the end of the data."); }
                            s += (int)p.Size;
                            break;
                        default:
                            throw new InvalidDataException("Unknown patch mode " + p.Mode + ".");
                    }
                }
                result.Write(src, s, src.Length - s);
                if (result.Length != NewDataSize) { throw new InvalidDataException("Patched size " + result.Length + " is not " + NewDataSize + "."); }
                return result.ToArray();
            }
        }
    }
}
