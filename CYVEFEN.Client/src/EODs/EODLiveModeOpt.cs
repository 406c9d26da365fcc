namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// What an object window asks of the live panel when it opens (UIEODController.ShowEODMode): the size of its
    /// area and what the head of its box shows.
    /// </summary>
    public class EODLiveModeOpt
    {
        public EODHeight Height;
        public EODLength Length;
        public EODTextTips Tips;
        public EODTimer Timer;
        public EODButtons Buttons;
        /// <summary>Whether the window has an upper part the player can show or hide, and whether it is shown.</summary>
        public bool Expandable;
        public bool Expanded;
    }
}
