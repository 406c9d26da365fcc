namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// Whether an object window shows a line of text from the object (EODMessage) in its head.
    /// </summary>
    public enum EODTextTips
    {
        None = 0,
    }
}
