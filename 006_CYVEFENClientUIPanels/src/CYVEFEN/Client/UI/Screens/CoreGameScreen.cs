using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Screens
{
    /// <summary>
    /// The in-lot screen.
    /// </summary>
    public class CoreGameScreen : UIScreen
    {
    }
}
