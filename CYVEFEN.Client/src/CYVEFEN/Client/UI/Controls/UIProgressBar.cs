using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A progress bar. For now only the look the layout engine hands it: a pill texture for a size, and the colours
    /// (track, fill, text).
    /// </summary>
    public class UIProgressBar
    {
        public static Func<int, int, Texture2D> PellenorPill;
        public static Func<Color[]> PellenorColours;
    }
}
