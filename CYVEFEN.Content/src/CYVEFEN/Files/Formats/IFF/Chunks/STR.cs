using System.IO;
using System.Text;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// A list of strings (STR#). Payload: uint16 count (little-endian), then per string its UTF-8 byte length as a
    /// varint (7-bit groups, least significant first, a set high bit means another byte follows) and the UTF-8 bytes.
    /// This is the string form of .NET's BinaryReader/BinaryWriter.
    /// </summary>
    public class STR : IffChunk
    {
        private string[] Strings = new string[0];

        public int Length
        {
            get { return Strings.Length; }
        }

        /// <summary>The string at index, or null when there is none.</summary>
        public string GetString(int index)
        {
            if (index < 0 || index >= Strings.Length) { return null; }
            return Strings[index];
        }

        public override void Read(IffFile iff, Stream stream)
        {
            using (var io = new BinaryReader(stream, Encoding.UTF8, true))
            {
                var strings = new string[io.ReadUInt16()];
                for (int i = 0; i < strings.Length; i++)
                {
                    strings[i] = io.ReadString();
                }
                Strings = strings;
            }
        }

        public override bool Write(IffFile iff, Stream stream)
        {
            using (var io = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                io.Write((ushort)Strings.Length);
                foreach (var str in Strings)
                {
                    io.Write(str ?? "");
                }
            }
            return true;
        }
    }
}
