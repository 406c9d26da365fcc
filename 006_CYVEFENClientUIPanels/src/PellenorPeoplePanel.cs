namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class PellenorPeoplePanel
    {
        public static int HoverTick;
    }
}
