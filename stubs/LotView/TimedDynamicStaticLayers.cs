// Stands in for the lot renderer's static/dynamic object layers (TimedDynamicStaticLayers), a host that is not rebuilt
// here: its switches are plain fields that a real renderer would read.
namespace CYVEFEN.LotView.Model
{
    public class TimedDynamicStaticLayers
    {
        public static bool PellenorHold, PellenorAll;
    }
}
