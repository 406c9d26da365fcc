namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// The width of an object window's area above the bottom bar.
    /// </summary>
    public enum EODLength
    {
        /// <summary>The whole width of the live panel's window box.</summary>
        Full = 2,
    }
}
