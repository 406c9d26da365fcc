using Microsoft.Xna.Framework;

namespace CYVEFEN.Common.Rendering.Framework.Model
{
    /// <summary>
    /// How the tooltip is shown: whether, how opaque, where (screen pixels, usually the mouse) and its text colour.
    /// UpdateDead is set at the start of each update; whoever shows a tooltip clears it, and a tooltip nobody
    /// cleared it for is taken down at the end of the update.
    /// </summary>
    public class TooltipProperties
    {
        public bool Show;
        public float Opacity;
        public Vector2 Position;
        public bool UpdateDead;
        public Color Color = Color.Black;
    }
}
