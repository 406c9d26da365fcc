using CYVEFEN.Common.Rendering.Framework.Model;

namespace CYVEFEN.Client.UI.Panels.LotControls
{
    /// <summary>
    /// A tool in the cursor's hand on the lot (a build tool): the lot control hands it the mouse and each update until
    /// it is released.
    /// </summary>
    public interface UICustomLotControl
    {
        void MouseDown(UpdateState state);
        void MouseUp(UpdateState state);
        void Update(UpdateState state, bool scrolled);
        void Release();
    }
}
