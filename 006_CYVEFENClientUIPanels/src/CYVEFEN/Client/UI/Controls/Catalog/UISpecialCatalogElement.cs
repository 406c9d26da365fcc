using System;
using System.Collections.Generic;

namespace CYVEFEN.Client.UI.Controls.Catalog
{
    // SKELETON
    public class UISpecialCatalogElement
    {
        public Type Control;
        public List<int> Parameters = new List<int>();
        public uint ResID;
    }
}
