namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public static class PellenorFrameRate
    {
        public static void Apply() { }
    }
}
