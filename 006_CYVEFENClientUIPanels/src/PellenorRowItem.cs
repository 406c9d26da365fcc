using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class PellenorRowItem
    {
        public uint Id;
        public string Name;
        public string Sub;
        public Texture2D Pic;
        public List<Tuple<UIElement, int, int>> Extras = new List<Tuple<UIElement, int, int>>();
    }
}
