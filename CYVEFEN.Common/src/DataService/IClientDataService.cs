using System.Threading.Tasks;

namespace CYVEFEN.Common.DataService
{
    /// <summary>
    /// The client's view of the city's data: entities (avatars, lots) fetched by key, asked for
    /// again in part, and changed fields sent back.
    /// </summary>
    public interface IClientDataService
    {
        /// <summary>The entity of type T with this key (an avatar or lot id).</summary>
        Task<T> Get<T>(object key);

        /// <summary>Asks the server for the fields of the entity with this id that the mask names
        /// (a CYVEFEN.Server.DataService.Model.MaskedStruct).</summary>
        Task<object> Request(System.Enum mask, uint id);

        /// <summary>Sends the named fields of the entity to the server.</summary>
        void Sync(object entity, string[] fields);
    }
}
