namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// The frame of a dialog: plain, or with a close button (X) at the top right.
    /// </summary>
    public enum UIDialogStyle
    {
        Standard,
        Close,
    }
}
