namespace CYVEFEN.Common.DatabaseService.Model
{
    /// <summary>
    /// The kind of entity a search looks for.
    /// </summary>
    public enum SearchType
    {
        Sim
    }
}
