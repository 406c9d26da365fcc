using System;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A paged view of a collection. For now only the look the layout engine hands it: the page dots' colours (other
    /// pages, this page).
    /// </summary>
    public class UICollectionViewer
    {
        public static Func<Color[]> PellenorPageColours;
    }
}
