using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Screens
{
    /// <summary>
    /// The loading screen shown while a lot loads. This program opens straight on the lot and never shows it; the layout tells the screens apart by type.
    /// </summary>
    public class LoadingScreen : UIScreen
    {
    }
}
