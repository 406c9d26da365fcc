namespace CYVEFEN.Common.DatabaseService.Model
{
    /// <summary>
    /// A search of the city's database: the name asked for and what kind of entity has it.
    /// </summary>
    public class SearchRequest
    {
        public string Query;
        public SearchType Type;
    }
}
