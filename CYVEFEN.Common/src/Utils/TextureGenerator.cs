using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Common.Utils
{
    /// <summary>
    /// Small textures made in code, one per device, kept for the device's life.
    /// </summary>
    public static class TextureGenerator
    {
        private static Dictionary<GraphicsDevice, Texture2D> PxWhite = new Dictionary<GraphicsDevice, Texture2D>();

        /// <summary>One white pixel: tinted and scaled, a filled rectangle of any colour.</summary>
        public static Texture2D GetPxWhite(GraphicsDevice gd)
        {
            Texture2D tex;
            lock (PxWhite)
            {
                if (!PxWhite.TryGetValue(gd, out tex) || tex.IsDisposed)
                {
                    tex = new Texture2D(gd, 1, 1);
                    tex.SetData(new[] { Color.White });
                    PxWhite[gd] = tex;
                }
            }
            return tex;
        }
    }
}
