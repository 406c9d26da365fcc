using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class UILiveMode : UIContainer
    {
        public static float PellenorEodTop;
        public static int PellenorEodTopTick;
    }
}
