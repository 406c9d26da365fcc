namespace CYVEFEN.Client.Utils
{
    /// <summary>
    /// A value a panel shows, set by whoever knows it.
    /// </summary>
    public class Binding<T>
    {
        public T Value { get; set; }
    }
}
