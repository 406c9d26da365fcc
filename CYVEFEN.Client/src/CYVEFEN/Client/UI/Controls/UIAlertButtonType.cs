namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// The kind of an alert's button: OK, No and Cancel stand in a row along the bottom; X is the close button at the
    /// top right.
    /// </summary>
    public enum UIAlertButtonType
    {
        OK,
        No,
        Cancel,
        X,
    }
}
