using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Screens
{
    /// <summary>
    /// The screen shown between two other screens. This program opens straight on the lot and never shows it; the layout tells the screens apart by type.
    /// </summary>
    public class TransitionScreen : UIScreen
    {
    }
}
