namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class UIGameTitle
    {
        public static string PellenorTitle;
    }
}
