using CYVEFEN.Content.Interfaces;

namespace CYVEFEN.Client.UI.Controls.Catalog
{
    /// <summary>
    /// One tile of the buy or build catalogue: an object to buy (Item), or a tool (Special) that Item names and prices.
    /// </summary>
    public class UICatalogElement
    {
        public ObjectCatalogItem Item;
        public UISpecialCatalogElement Special;
    }
}
