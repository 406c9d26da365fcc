using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// An object window ("EOD"): the panel an object opens in live mode, in its area above the bottom bar. Its parts
    /// are placed from the area's top left; the live panel draws the box around it. It closes through its controller.
    /// </summary>
    public class UIEOD : UIContainer
    {
        public UIEODController EODController { get; private set; }

        public UIEOD(UIEODController controller)
        {
            EODController = controller;
        }

        /// <summary>The close button of the window's box: closes the window.</summary>
        public virtual void OnClose()
        {
            EODController.CloseEOD();
        }
    }
}
