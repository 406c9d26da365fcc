namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// Whether an object window shows a timer (EODTime) in its head.
    /// </summary>
    public enum EODTimer
    {
        None = 0,
    }
}
