using System.Collections.Generic;
using System.Threading.Tasks;
using CYVEFEN.Common.DataService;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.Server;

namespace CYVEFEN.Client.DataService
{
    /// <summary>
    /// The city's avatars as the client knows them: one object per avatar, filled from the city server and refreshed
    /// when asked again; synced fields are written back to the server.
    /// </summary>
    public class ClientDataService : IClientDataService
    {
        private CityServerStub City;
        private Dictionary<uint, Avatar> Avatars = new Dictionary<uint, Avatar>();

        public ClientDataService(CityServerStub city)
        {
            City = city;
        }

        /// <summary>The avatar with this persist id (T = Avatar), fetched once; null when the city does not know it.</summary>
        public Task<T> Get<T>(object key)
        {
            var id = System.Convert.ToUInt32(key);
            Avatar a;
            lock (Avatars)
            {
                if (!Avatars.TryGetValue(id, out a)) a = Fetch(id);
            }
            return Task.FromResult((T)(object)a);
        }

        /// <summary>Asks the city again for the avatar with this id (AVATAR_SHOW: online and privacy).</summary>
        public Task<object> Request(System.Enum mask, uint id)
        {
            lock (Avatars) return Task.FromResult((object)Fetch(id));
        }

        /// <summary>Writes the named fields of an avatar back to the city.</summary>
        public void Sync(object entity, string[] fields)
        {
            var a = (Avatar)entity;
            foreach (var field in fields)
            {
                City.SetAvatarField(a.Avatar_Id, field, typeof(Avatar).GetProperty(field).GetValue(a));
            }
        }

        /// <summary>The city's avatar copied into the client's object for it (made on first sight).</summary>
        private Avatar Fetch(uint id)
        {
            var served = City.GetAvatar(id);
            if (served == null) return null;
            Avatar a;
            if (!Avatars.TryGetValue(id, out a)) Avatars[id] = a = new Avatar();
            foreach (var p in typeof(Avatar).GetProperties()) p.SetValue(a, p.GetValue(served));
            return a;
        }
    }
}
