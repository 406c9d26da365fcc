using CYVEFEN.Common.Rendering.Framework.Model;

namespace CYVEFEN.Client.UI.Panels.LotControls
{
    // SKELETON
    public interface UICustomLotControl
    {
        void MouseDown(UpdateState state);
        void MouseUp(UpdateState state);
        void Update(UpdateState state, bool scrolled);
        void Release();
    }
}
