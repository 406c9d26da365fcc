using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// One tile of a UIGridViewer: what it stands for (Data), and what it shows: its picture, else a colour swatch with
    /// its IconText, and its Text under that (a count, when above 1, in a corner).
    /// </summary>
    public class UIGridViewerItem
    {
        public object Data;
        public Texture2D Thumb;
        public string Text = "";
        public Color? Swatch;
        public string IconText;
        public uint Count;
        public bool Disabled;
    }
}
