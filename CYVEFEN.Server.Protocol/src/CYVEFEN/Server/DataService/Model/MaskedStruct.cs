namespace CYVEFEN.Server.DataService.Model
{
    /// <summary>
    /// Named parts of an entity that the client may ask the data service for.
    /// </summary>
    public enum MaskedStruct
    {
        /// <summary>What shows of an avatar to others (name, online, privacy).</summary>
        AVATAR_SHOW
    }
}
