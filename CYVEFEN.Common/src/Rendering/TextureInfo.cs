using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Common.Rendering
{
    /// <summary>
    /// Kept in a texture's Tag: the size of the image it holds, and the part of the texture that
    /// image fills.
    /// </summary>
    public class TextureInfo
    {
        public Point Size;
        public Vector2 UVScale;

        public TextureInfo(Texture2D tex, int width, int height)
        {
            Size = new Point(width, height);
            UVScale = new Vector2((float)width / tex.Width, (float)height / tex.Height);
        }
    }
}
