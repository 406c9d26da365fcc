// Stands in for the lot renderer's 2D camera controller (CameraController2D), a host that is not rebuilt here: its
// switches are plain fields that a real renderer would read.
namespace CYVEFEN.LotView.Utils.Camera
{
    public class CameraController2D
    {
        /// <summary>Pixels of mouse drag for one turn of the view ("rot.px"), and whether the drag turns the other way.</summary>
        public static float PellenorDragRotatePx = 80f;
        public static bool PellenorDragInvert;
    }
}
