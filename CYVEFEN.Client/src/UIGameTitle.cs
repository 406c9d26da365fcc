namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The game's title: the lot's name and how many people are here, as "Lot name - 12" (the layout's name pill reads
    /// it through {lot} and {here}). The bottom bar keeps it current.
    /// </summary>
    public class UIGameTitle
    {
        public static string PellenorTitle;
    }
}
