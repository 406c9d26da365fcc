using System.IO;
using System.Text;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// The semi-global file an object file uses (GLOB): its name without extension. Payload: the name as a BinaryWriter
    /// string (varint UTF-8 length, then the bytes).
    /// </summary>
    public class GLOB : IffChunk
    {
        public string Name;

        public override void Read(IffFile iff, Stream stream)
        {
            using (var io = new BinaryReader(stream, Encoding.UTF8))
            {
                Name = io.ReadString();
            }
        }
    }
}
