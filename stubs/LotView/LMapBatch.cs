// Stands in for the lot renderer's light map batch (LMapBatch), a host that is not rebuilt here: its switches are plain
// fields that a real renderer would read, and its instance fields are what a real one would fill as it draws the
// light and sun maps (nothing fills them here).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.LotView.LMap
{
    public class LMapBatch
    {
        /// <summary>The daylight tint colours ("tint.colors"; null = none) and how strongly they tint.</summary>
        public static Color[] PellenorPalette;
        public static float PellenorPaletteStrength = 0.6f;

        public static float PellenorSimShadowBias = -0.0002f;
        public static bool PellenorGlowSimShadow = true;
        public static float PellenorSpillStrength = 1f, PellenorSpillReach = 1f, PellenorSpillAmbient = 0.5f, PellenorSpillEven = 1f,
            PellenorSpillMax = 0.8f, PellenorSpillMin = 0.04f, PellenorSpillDay = 0.75f;
        public static bool PellenorSunMapOn = true;
        public static float PellenorSunShare = 0.75f, PellenorSkyMin = 0f, PellenorProRes = 1.5f;
        public static float PellenorSunFadeStart = 2f, PellenorSunFadeEnd = 6f;
        public static Vector4 PellenorProSoft = new Vector4(0.6f, 0.04f, 8f, 0f);
        public static float PellenorThingH = 1f;
        public static int PellenorProMode, PellenorProDumpWant;
        public static Vector4 PellenorWallLight;
        public static float PellenorWallLean, PellenorSunDebug;
        public static bool PellenorProLive = true, PellenorSunFlat = true, PellenorSunPasses = true, PellenorSunSnap;
        public static bool PellenorSunReal;
        public static float PellenorSunStrength = 1f;
        public static float PellenorThingUp = 0.02f;
        /// <summary>Sun gaps of floors, things and walls, and the face sign.</summary>
        public static Vector4 PellenorSunOpt = new Vector4(0.01f, 0.01f, 0.065f, 1f);
        public static float PellenorCeilMode = 1f, PellenorCeilAllow = 0.03f;
        public static bool PellenorCoverPre = true;
        public static float PellenorCoverSoft = 0.3f, PellenorWallFree = 0.12f;
        /// <summary>Light debug mode, and a count bumped when it or the pier shadow settings change.</summary>
        public static int PellenorDbg, PellenorDbgVersion;
        public static int PellenorPierShadow = 1;
        public static float PellenorPierDeckH = 0.3f, PellenorPierPad = 0.26f;
        /// <summary>What the pier shadow pass last did, for the sun sweep's notes.</summary>
        public static string PellenorPierDiag = "";

        /// <summary>How many times the sun map was drawn.</summary>
        public int PellenorSunMapCount;
        public RenderTarget2D PellenorSunMapTarg;
        public RenderTarget2D LightMap;
        public Vector2 PellenorSunDirNow, PellenorSunVec;
        public float PellenorSunFalloff, PellenorSunShadowMul;
        public Vector4 PellenorSunCol, PellenorSunOptNow;
        public bool PellenorRealActive;

        /// <summary>Sets the daylight tint colours (null = none) and their strength.</summary>
        public static void PellenorSetPalette(Color[] palette, float strength)
        {
            PellenorPalette = palette;
            PellenorPaletteStrength = strength;
        }
    }
}
