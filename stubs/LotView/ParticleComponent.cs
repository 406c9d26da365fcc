// Stands in for the lot renderer's weather particles (ParticleComponent), a host that is not rebuilt here: its switches
// are plain fields that a real renderer would read.
namespace CYVEFEN.LotView.Components
{
    public class ParticleComponent
    {
        public static float PellenorCount = 3f, PellenorRainLength = 2f, PellenorRainWidth = 1.5f, PellenorRainSub = 0.4f;
    }
}
