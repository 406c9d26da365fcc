namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// How an object is taken off the lot. Demolish (the default, 0) deletes it by its object id.
    /// </summary>
    public enum DeleteMode : byte
    {
        Demolish = 0
    }
}
