using System.Threading.Tasks;
using CYVEFEN.Common.DatabaseService;
using CYVEFEN.Common.DatabaseService.Model;
using CYVEFEN.Server;

namespace CYVEFEN.Client.DataService
{
    /// <summary>
    /// The city's database as the client asks it: name searches answered by the city server.
    /// </summary>
    public class ClientDatabaseService : IDatabaseService
    {
        private CityServerStub City;

        public ClientDatabaseService(CityServerStub city)
        {
            City = city;
        }

        /// <summary>The city's sims named the query (exact, ignoring case) or whose name holds it.</summary>
        public Task<SearchResponse> Search(SearchRequest request, bool exact)
        {
            return Task.FromResult(City.Search(request, exact));
        }
    }
}
