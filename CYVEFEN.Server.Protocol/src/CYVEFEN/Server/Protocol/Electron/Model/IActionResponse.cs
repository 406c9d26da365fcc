namespace CYVEFEN.Server.Protocol.Electron.Model
{
    /// <summary>
    /// The server's answer to an action request: whether it worked and the result code.
    /// </summary>
    public interface IActionResponse
    {
        bool Success { get; }

        object OCode { get; }
    }
}
