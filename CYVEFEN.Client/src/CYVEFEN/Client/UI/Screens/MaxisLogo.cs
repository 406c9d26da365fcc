using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Screens
{
    /// <summary>
    /// The studio's logo screen shown at start. This program opens straight on the lot and never shows it; the layout tells the screens apart by type.
    /// </summary>
    public class MaxisLogo : UIScreen
    {
    }
}
