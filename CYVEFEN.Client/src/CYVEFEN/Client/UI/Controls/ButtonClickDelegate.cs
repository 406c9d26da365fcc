using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A button was clicked; the argument is the button.
    /// </summary>
    public delegate void ButtonClickDelegate(UIElement button);
}
