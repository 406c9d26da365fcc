using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    // SKELETON
    public class UISim : UIElement
    {
        public Vector4 PellenorRoom { get; set; }
    }
}
