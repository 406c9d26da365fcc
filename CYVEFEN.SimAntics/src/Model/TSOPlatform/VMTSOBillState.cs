/*
 * Keeps the lot's bill settings and one tab per person id, and writes them to and reads them from
 * a fixed binary layout. SerializeInto writes the five scalar fields, then the tab count, then
 * each tab as its key and five fields; Deserialize reads the same sequence and must stay in step
 * with it field for field.
 */
using System.Collections.Generic;
using System.IO;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// The lot's running bills: every person's tab, the week's progress and the repo flag. The
    /// server fills it; clients get it whole in VMNetPellenorBillCmd.
    /// </summary>
    public class VMTSOBillState
    {
        public Dictionary<uint, VMTSOBillTab> People = new Dictionary<uint, VMTSOBillTab>();
        public int WeekMinutes;
        public int Cap;
        public int Minutes;
        public byte MissLimit;
        public bool RepoActive;

        /// <summary>
        /// Never returns null: an unknown uid gets a new empty tab stored under it, so even a
        /// read-only lookup adds an entry.
        /// </summary>
        public VMTSOBillTab Get(uint uid)
        {
            VMTSOBillTab t;
            if (!People.TryGetValue(uid, out t)) { t = new VMTSOBillTab(); People[uid] = t; }
            return t;
        }

        public void SerializeInto(BinaryWriter writer)
        {
            writer.Write(WeekMinutes);
            writer.Write(Cap);
            writer.Write(Minutes);
            writer.Write(MissLimit);
            writer.Write(RepoActive);
            // The count comes first so the reader knows how many records follow; each record is 18
            // bytes (uint key 4, float 4, int 4, byte 1, bool 1, int 4).
            writer.Write(People.Count);
            foreach (var kv in People)
            {
                writer.Write(kv.Key);
                writer.Write(kv.Value.Accrued);
                writer.Write(kv.Value.Due);
                writer.Write(kv.Value.Misses);
                writer.Write(kv.Value.AutoPay);
                writer.Write(kv.Value.LastBill);
            }
        }

        public void Deserialize(BinaryReader reader)
        {
            WeekMinutes = reader.ReadInt32();
            Cap = reader.ReadInt32();
            Minutes = reader.ReadInt32();
            MissLimit = reader.ReadByte();
            RepoActive = reader.ReadBoolean();
            int n = reader.ReadInt32();
            // A new dictionary replaces the old one, so earlier tabs are dropped rather than
            // merged, and tabs already handed out by Get no longer belong to People.
            People = new Dictionary<uint, VMTSOBillTab>();
            for (int i = 0; i < n; i++)
            {
                uint uid = reader.ReadUInt32();
                // Object initializer members are assigned in written order, so these reads follow
                // the write order in SerializeInto.
                People[uid] = new VMTSOBillTab { Accrued = reader.ReadSingle(), Due = reader.ReadInt32(),
                    Misses = reader.ReadByte(), AutoPay = reader.ReadBoolean(), LastBill = reader.ReadInt32() };
            }
        }
    }
}
