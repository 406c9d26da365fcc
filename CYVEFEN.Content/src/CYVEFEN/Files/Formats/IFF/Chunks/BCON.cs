using System.IO;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// A table of tuning constants (BCON) that object code reads by index. Payload (little-endian): uint16 count,
    /// then count int16 values.
    /// </summary>
    public class BCON : IffChunk
    {
        public short[] Constants = new short[0];

        public override void Read(IffFile iff, Stream stream)
        {
            using (var io = new BinaryReader(stream))
            {
                var constants = new short[io.ReadUInt16()];
                for (int i = 0; i < constants.Length; i++) constants[i] = io.ReadInt16();
                Constants = constants;
            }
        }
    }
}
