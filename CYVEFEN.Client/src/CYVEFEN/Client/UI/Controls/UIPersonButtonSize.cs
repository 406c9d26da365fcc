namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// The size of a person button's face frame.
    /// </summary>
    public enum UIPersonButtonSize
    {
        Small,
        Medium
    }
}
