using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// One frame of a sprite: its decoded pixels, row by row, and the texture made from them.
    /// </summary>
    public class SPRFrame
    {
        public int Width;
        public int Height;
        public Color[] Pixels;
        /// <summary>The frame's alpha, one byte a pixel, once the wall-hole code has read it.</summary>
        public byte[] PellenorAlpha;

        private Texture2D Texture;

        public SPRFrame(Color[] pixels, int width, int height)
        {
            Pixels = pixels;
            Width = width;
            Height = height;
        }

        /// <summary>The frame as a Color texture, made on first use and kept.</summary>
        public Texture2D GetTexture(GraphicsDevice gd)
        {
            if (Texture == null || Texture.IsDisposed)
            {
                Texture = new Texture2D(gd, Width, Height, false, SurfaceFormat.Color);
                Texture.SetData(Pixels);
            }
            return Texture;
        }
    }
}
