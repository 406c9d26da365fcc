namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The city map's two place markers (where you are, your own property), kept current once a second. This program
    /// opens on a lot and has no city map, so there is nothing to mark.
    /// </summary>
    public static class PellenorMarks
    {
        public static void Tick()
        {
        }
    }
}
