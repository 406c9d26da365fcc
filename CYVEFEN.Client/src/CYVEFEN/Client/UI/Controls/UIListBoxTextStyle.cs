using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// The text styles of a list box's rows: plain, selected, under the mouse and disabled. A style left null falls
    /// back to the plain one, and that to the list box's FontStyle.
    /// </summary>
    public class UIListBoxTextStyle
    {
        public TextStyle Normal;
        public TextStyle Selected;
        public TextStyle Highlighted;
        public TextStyle Disabled;
    }
}
