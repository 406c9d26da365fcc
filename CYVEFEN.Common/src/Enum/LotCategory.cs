namespace CYVEFEN.Common.Enum
{
    /// <summary>
    /// Category of a lot, as stored with the lot. The SimAntics hooks compare the stored number
    /// directly (1 workshop, 2 farm, 3 studio, 4 spa, 6 academy, 8 restaurant, 9 entertainment),
    /// so these values must not move.
    /// </summary>
    public enum LotCategory : byte
    {
        none = 0,
        money = 1,
        offbeat = 2,
        romance = 3,
        services = 4,
        shopping = 5,
        skills = 6,
        welcome = 7,
        games = 8,
        entertainment = 9,
        residence = 10,
        community = 11,
        recent = 12
    }
}
