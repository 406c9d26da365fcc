namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The list of the people here. For now only the time the mouse last rested over a Pellenor list or panel, which
    /// the lists set while hovered.
    /// </summary>
    public class PellenorPeoplePanel
    {
        /// <summary>Environment.TickCount when the mouse last rested over a list.</summary>
        public static int HoverTick;
    }
}
