using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels.LotControls;
using CYVEFEN.LotView;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class UILotControl : UIContainer
    {
        public VMEntity ActiveEntity;
        public VM vm;
        public World World;
        public UIObjectHolder ObjectHolder;
        public UICustomLotControl CustomControl;
        public PellenorEyedropper PellenorPick { get; set; }
        public int WallsMode;
        public Point GetScaledPoint(Point p) { return p; }
    }
}
