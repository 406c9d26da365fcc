namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class UIDPIScaleDialog
    {
        public static void PellenorAutoTick() { }
    }
}
