using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The live mode panel above the bottom bar (layout section livepanel1024): the place of the object windows.
    /// PellenorEodTop is the screen y of an open object window's top edge, stamped with PellenorEodTopTick
    /// (Environment.TickCount), which the trade panel keeps above.
    /// </summary>
    public class UILiveMode : UIContainer
    {
        public static float PellenorEodTop;
        public static int PellenorEodTopTick;

        public UILiveMode()
        {
            PellenorUI.RegisterAs(this, "livepanel1024");
        }
    }
}
