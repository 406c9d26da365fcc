using System.Collections.Generic;

namespace CYVEFEN.Common.DatabaseService.Model
{
    /// <summary>
    /// What a search found.
    /// </summary>
    public class SearchResponse
    {
        public List<SearchResponseItem> Items = new List<SearchResponseItem>();
    }
}
