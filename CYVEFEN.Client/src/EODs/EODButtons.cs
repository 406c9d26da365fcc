namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// Buttons an object window asks the live panel to show beside it.
    /// </summary>
    public enum EODButtons
    {
        None = 0,
    }
}
