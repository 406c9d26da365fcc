namespace CYVEFEN.Common.Utils
{
    /// <summary>
    /// Work handed to another time or thread, without arguments.
    /// </summary>
    public delegate void Callback();
}
