using System.Threading.Tasks;
using CYVEFEN.Common.DatabaseService.Model;

namespace CYVEFEN.Common.DatabaseService
{
    /// <summary>
    /// The city's database as the client can ask it: searches by name.
    /// </summary>
    public interface IDatabaseService
    {
        /// <summary>The entities of the request's type whose name is the query (exact) or holds it.</summary>
        Task<SearchResponse> Search(SearchRequest request, bool exact);
    }
}
