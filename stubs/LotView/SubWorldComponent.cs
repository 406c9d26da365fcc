// Stands in for the lot renderer's neighbouring-lot view (SubWorldComponent), a host that is not rebuilt here: its
// switches are plain fields that a real renderer would read.
namespace CYVEFEN.LotView.Components
{
    public class SubWorldComponent
    {
        public static int PellenorSubFrames = 2, PellenorSubGap = 4, PellenorSubDiff = 4;
        public static float PellenorSubEvery = 0.75f;
    }
}
