using System.Collections.Generic;
using CYVEFEN.SimAntics.Engine;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// The server's record of customers served by professionals who were not on the lot
    /// (PellenorProfession.OfflineCustomer), kept in memory for all lots and credited with their
    /// own day once the professional is on a lot again.
    /// </summary>
    public static class PellenorOfflineCredits
    {
        private static Dictionary<uint, List<int[]>> Pending = new Dictionary<uint, List<int[]>>();

        /// <summary>Sets the profession rules' hook; the VM does this before any rule can serve a customer.</summary>
        public static void Install()
        {
            PellenorProfession.OfflineCustomer = Keep;
        }

        private static void Keep(uint pro, int prof, uint customer, int day)
        {
            lock (Pending)
            {
                List<int[]> list;
                if (!Pending.TryGetValue(pro, out list)) Pending[pro] = list = new List<int[]>();
                list.Add(new[] { prof, (int)customer, day });
            }
        }

        /// <summary>Credits what was kept for this professional, on the server.</summary>
        public static void Apply(VM vm, VMAvatar pro)
        {
            if (pro.PersistID == 0) return;
            List<int[]> list;
            lock (Pending)
            {
                if (!Pending.TryGetValue(pro.PersistID, out list)) return;
                Pending.Remove(pro.PersistID);
            }
            foreach (var c in list) PellenorProfession.ApplyCredit(vm, pro, c[0], (uint)c[1], c[2]);
        }
    }
}
