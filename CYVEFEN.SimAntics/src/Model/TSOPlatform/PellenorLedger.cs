using System;
using System.Collections.Generic;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// Every person's bill record, kept by the server for all lots. Readers get a copy; writers
    /// change it under the lock.
    /// </summary>
    public static class PellenorLedger
    {
        private static Dictionary<uint, PellenorLedgerEntry> Entries = new Dictionary<uint, PellenorLedgerEntry>();

        public static PellenorLedgerEntry Get(uint uid)
        {
            lock (Entries)
            {
                PellenorLedgerEntry e;
                return Entries.TryGetValue(uid, out e) ? e.Copy() : new PellenorLedgerEntry();
            }
        }

        public static PellenorLedgerEntry Update(uint uid, Action<PellenorLedgerEntry> change)
        {
            lock (Entries)
            {
                PellenorLedgerEntry e;
                if (!Entries.TryGetValue(uid, out e)) { e = new PellenorLedgerEntry(); Entries[uid] = e; }
                change(e);
                return e.Copy();
            }
        }
    }
}
