namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// Skin tone of an avatar's appearance.
    /// </summary>
    public enum AppearanceType
    {
        Light = 0,
        Medium = 1,
        Dark = 2
    }
}
