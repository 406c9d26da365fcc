namespace CYVEFEN.Content.Model
{
    /// <summary>
    /// A wall pattern (wallpaper) or floor pattern as the build catalogue lists it. Patterns cost nothing: the
    /// architecture command charges only for new wall segments.
    /// </summary>
    public class PatternStyle
    {
        public ushort ID;
        public string Name;
    }
}
