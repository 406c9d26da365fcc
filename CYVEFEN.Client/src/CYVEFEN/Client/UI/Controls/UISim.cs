using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A sim's picture in a panel. No panel of this program shows one; the layout gives one the room it may draw in.
    /// </summary>
    public class UISim : UIElement
    {
        /// <summary>The room the sim is clipped to, in the element's own units (x, y, width, height); zero for none.</summary>
        public Vector4 PellenorRoom { get; set; }
    }
}
