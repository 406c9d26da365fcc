namespace CYVEFEN.Common.Utils
{
    /// <summary>
    /// Work handed to another time or thread, without arguments.
    /// </summary>
    public delegate void Callback();

    /// <summary>
    /// Work handed to another time or thread, with the value it waited for.
    /// </summary>
    public delegate void Callback<T>(T value);
}
