using System;
using System.Collections.Generic;

namespace CYVEFEN.Client.UI.Controls.Catalog
{
    /// <summary>
    /// A catalogue tile that is a tool rather than an object: choosing it makes a Control (a UICustomLotControl, made
    /// with the VM, the world, the lot control and Parameters); ResID names what it lays. The roof tiles have no Control:
    /// Parameters[0] is the roof style they set.
    /// </summary>
    public class UISpecialCatalogElement
    {
        public Type Control;
        public List<int> Parameters = new List<int>();
        public uint ResID;
    }
}
