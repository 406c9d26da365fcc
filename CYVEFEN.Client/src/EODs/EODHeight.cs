namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// The height of an object window's area above the bottom bar.
    /// </summary>
    public enum EODHeight
    {
        /// <summary>One row of parts (wells up to 116 px).</summary>
        Normal = 0,
        /// <summary>Two rows of parts (wells up to 163 px).</summary>
        Tall = 1,
    }
}
