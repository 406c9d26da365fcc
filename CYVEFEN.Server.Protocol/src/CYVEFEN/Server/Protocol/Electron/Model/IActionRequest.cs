namespace CYVEFEN.Server.Protocol.Electron.Model
{
    /// <summary>
    /// A request that asks the server to perform one action of a given type.
    /// </summary>
    public interface IActionRequest
    {
        object OType { get; }

        bool NeedsValidation { get; }
    }
}
