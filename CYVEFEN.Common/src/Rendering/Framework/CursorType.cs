namespace CYVEFEN.Common.Rendering.Framework
{
    /// <summary>
    /// The mouse cursors the game shows.
    /// </summary>
    public enum CursorType
    {
        Normal,
        /// <summary>The eyedropper's pick cursor.</summary>
        Pellenor
    }
}
