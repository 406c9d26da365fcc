using System.Collections.Generic;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// Names of avatars the lot has seen, so people who are not here can still be named.
    /// </summary>
    public class VMTSONameStore
    {
        public Dictionary<uint, string> Names = new Dictionary<uint, string>();

        public string GetNameForID(VM vm, uint id)
        {
            var av = vm?.GetAvatarByPersist(id);
            if (av != null && av.Name != null) Names[id] = av.Name;
            string name;
            return Names.TryGetValue(id, out name) ? name : null;
        }
    }
}
