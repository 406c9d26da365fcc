using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// One row of a PellenorRows list: the id handed to its click, the name and optional second line, a picture (or
    /// none), and extra elements laid out at the row's right end with their width and height.
    /// </summary>
    public class PellenorRowItem
    {
        public uint Id;
        public string Name;
        public string Sub;
        public Texture2D Pic;
        public List<Tuple<UIElement, int, int>> Extras = new List<Tuple<UIElement, int, int>>();
    }
}
