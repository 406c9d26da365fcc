using System.Collections.Generic;
using CYVEFEN.Content;
using CYVEFEN.LotView;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls.Catalog
{
    // SKELETON
    public class UICatalog
    {
        public static List<UICatalogElement>[] Catalog = new List<UICatalogElement>[30];
        public static Texture2D PellenorRender(GameObject obj, World world) { return null; }
    }
}
