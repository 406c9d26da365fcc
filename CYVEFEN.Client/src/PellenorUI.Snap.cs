using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// A game element's authored look, taken before the layout first changes it, so Restore can put it back.
        /// </summary>
        public class Snap
        {
            public Vector2 Pos;
            public float ScaleX, ScaleY;
            public bool IsLabel;
            public Vector2 Size;
            public TextStyle Style;
            public TextAlignment Align;
            public float ButtonWidth;
        }
    }
}
