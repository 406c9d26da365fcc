namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A row of a list box: a value per column, drawn as text. A disabled row is drawn in the disabled style and cannot
    /// be selected.
    /// </summary>
    public class UIListBoxItem
    {
        public object[] Columns;
        public bool Disabled;

        public UIListBoxItem(params object[] columns)
        {
            Columns = columns;
        }
    }
}
