using CYVEFEN.Content.Interfaces;

namespace CYVEFEN.Client.UI.Controls.Catalog
{
    // SKELETON
    public class UICatalogElement
    {
        public ObjectCatalogItem Item;
        public UISpecialCatalogElement Special;
    }
}
