using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls.Catalog
{
    // SKELETON
    public class UICatalogItem
    {
        public static Texture2D PellenorCutOut(Texture2D tex) { return tex; }
    }
}
