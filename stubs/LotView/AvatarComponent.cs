// Stands in for the lot renderer's sim drawer (AvatarComponent), a host that is not rebuilt here: its switches are
// plain fields that a real renderer would read.
namespace CYVEFEN.LotView.Components
{
    public class AvatarComponent
    {
        /// <summary>The step up onto a pier, and how it ramps, leads and faces.</summary>
        public static float PellenorPierStep = 0.085f, PellenorPierStepRamp = 0.15f, PellenorPierStepLead = 0.3f, PellenorPierStepFace = 0.15f;
    }
}
