namespace CYVEFEN.Client.Utils
{
    // SKELETON
    public class Binding<T>
    {
        public T Value;
    }
}
