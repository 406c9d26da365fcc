using System.IO;

namespace CYVEFEN.Files.Formats.IFF
{
    /// <summary>
    /// One chunk of an IffFile. A chunk read from a file keeps its payload in ChunkData until it is first asked for; then
    /// the file parses it with Read, keeps the payload in OriginalData and clears ChunkData.
    /// </summary>
    public abstract class IffChunk
    {
        /// <summary>Four-character type code, e.g. "STR#".</summary>
        public string ChunkType;

        public ushort ChunkID;

        /// <summary>The ID the chunk had when it was read or made.</summary>
        public ushort OriginalID;

        public ushort ChunkFlags;

        public string ChunkLabel;

        /// <summary>Payload not yet parsed; null once the chunk is processed.</summary>
        public byte[] ChunkData;

        /// <summary>Payload as it was loaded, kept once the chunk is processed.</summary>
        public byte[] OriginalData;

        public bool ChunkProcessed;

        /// <summary>True for a chunk that a patch added to the file.</summary>
        public bool AddedByPatch;

        /// <summary>Parses the payload (the chunk's data, without its header).</summary>
        public abstract void Read(IffFile iff, Stream stream);

        /// <summary>Writes the payload (without the chunk header); false when this chunk type can't be written.</summary>
        public virtual bool Write(IffFile iff, Stream stream)
        {
            return false;
        }
    }
}
