using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// A picture (BMP_), such as an object's catalogue thumbnail. Payload: an image file (BMP or PNG), decoded when first
    /// drawn.
    /// </summary>
    public class BMP : IffChunk
    {
        public byte[] Data;
        private Texture2D Texture;

        public override void Read(IffFile iff, Stream stream)
        {
            using (var io = new MemoryStream())
            {
                stream.CopyTo(io);
                Data = io.ToArray();
            }
        }

        public Texture2D GetTexture(GraphicsDevice gd)
        {
            if (Texture == null && Data != null && Data.Length > 0)
            {
                using (var io = new MemoryStream(Data)) Texture = Texture2D.FromStream(gd, io);
            }
            return Texture;
        }
    }
}
