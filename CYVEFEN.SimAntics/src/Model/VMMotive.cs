namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// An avatar's needs, in the order the motive decay runs them.
    /// </summary>
    public enum VMMotive : short
    {
        Hunger = 0,
        Comfort = 1,
        Hygiene = 2,
        Bladder = 3,
        Energy = 4,
        Fun = 5,
        Social = 6
    }
}
