using System;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// The catalogue's grid of tiles. For now only the look the layout engine hands it: a tile's button texture for a
    /// tile size (null: the plain look), the picture cut out of its background, and the most a picture may be
    /// enlarged to fit its tile.
    /// </summary>
    public class UIGridViewer
    {
        public static Func<int, int, Texture2D> PellenorThumbButton;
        public static Func<Texture2D, Texture2D> PellenorThumbPicture;
        public static Func<float> PellenorFitMax;
    }
}
