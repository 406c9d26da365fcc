namespace CYVEFEN.Content.Model
{
    /// <summary>
    /// A wall style as the build catalogue sells it.
    /// </summary>
    public class WallStyle
    {
        public ushort ID;
        public int Price;
        public string Name;
        public string Description;
    }
}
