// Stands in for the lot renderer's object sprite drawer (DGRPRenderer), a host that is not rebuilt here: its switches
// are plain fields that a real renderer would read.
namespace CYVEFEN.LotView.Utils
{
    public class DGRPRenderer
    {
        /// <summary>Planter box thickness in tiles ("plant.thick").</summary>
        public static float PellenorCropThick = 0.33f;
        public static float PellenorSpriteBias, PellenorPierPull = 10f, PellenorPierCutKeep = 3f, PellenorPierLandBand = 0.75f, PellenorPierCutBand = 0.55f;
        public static bool PellenorSunWindows, PellenorPierCutZ = true;
        /// <summary>Bumped when a depth setting of the sprites changes.</summary>
        public static int PellenorSpriteBiasVersion;
    }
}
