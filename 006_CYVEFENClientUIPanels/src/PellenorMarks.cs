namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public static class PellenorMarks
    {
        public static void Tick() { }
    }
}
