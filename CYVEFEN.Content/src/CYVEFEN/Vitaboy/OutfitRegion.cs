namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// The part of an avatar an outfit dresses.
    /// </summary>
    public enum OutfitRegion
    {
        Head = 0,
        Body = 1
    }
}
