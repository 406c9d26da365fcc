using CYVEFEN.SimAntics;

namespace CYVEFEN.Client.UI.Screens
{
    /// <summary>
    /// A screen that runs a lot: its VM.
    /// </summary>
    public interface IGameScreen
    {
        VM vm { get; }
    }
}
