using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class UIQueryPanel : UIContainer
    {
        public int Mode;
    }
}
