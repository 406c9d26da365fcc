using CYVEFEN.Common.Rendering.Framework.Model;

namespace CYVEFEN.Client.UI.Panels.LotControls
{
    // SKELETON
    public class UIFloorPainter : UICustomLotControl
    {
        public void MouseDown(UpdateState state) { }
        public void MouseUp(UpdateState state) { }
        public void Update(UpdateState state, bool scrolled) { }
        public void Release() { }
    }
}
