namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A column of a list box: its width in pixels.
    /// </summary>
    public class UIListBoxColumn
    {
        public int Width;
    }
}
