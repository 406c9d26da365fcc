// Stands in for the lot renderer's wall drawer (WallComponentRC), a host that is not rebuilt here: its switches are
// plain fields that a real renderer would read.
namespace CYVEFEN.LotView.RC
{
    public class WallComponentRC
    {
        public static float PellenorMaskCut = 0.5f, PellenorWindowLower;
        public static bool PellenorExact = true, PellenorDumpMasks, PellenorGroupFit, PellenorWindowShapes, PellenorWindowBothFaces;
    }
}
