namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// An outfit worn at one skin tone, and the thumbnail that shows it.
    /// </summary>
    public class Appearance
    {
        public ulong ID;
        public ulong OutfitID;
        public AppearanceType Skin;
        public ulong ThumbnailID;
    }
}
