namespace CYVEFEN.Common.DatabaseService.Model
{
    /// <summary>
    /// One entity a search found: its name and id.
    /// </summary>
    public class SearchResponseItem
    {
        public string Name;
        public uint EntityId;
    }
}
