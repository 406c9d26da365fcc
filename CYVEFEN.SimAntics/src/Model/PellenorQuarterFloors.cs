using System;
using System.Collections.Generic;
using System.Linq;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// Per-quarter shared floor registry. Identical floor arrays are interned once and referenced by ID.
    ///   ID &lt; VisBase  = index into Real (loaded floors).
    ///   ID &gt;= VisBase = VisBase + index into Vis (visible floors, cleared with ClearVis).
    /// </summary>
    public class PellenorQuarterFloors
    {
        public List<ushort[]> Real = new List<ushort[]> { null }; // 1-based; 0 = no override / sentinel
        private Dictionary<string, int> RealIndex = new Dictionary<string, int>();
        private List<ushort[]> Vis = new List<ushort[]>();
        private Dictionary<string, int> VisIndex = new Dictionary<string, int>();
        public const int VisBase = 0x8000; // IDs >= this are Vis entries

        private static String Key(ushort[] q)
        {
            // The comma separator keeps arrays apart: {1,20} gives "1,20" and {12,0} gives "12,0".
            return String.Join(",", q);
        }

        public ushort[] Get(ushort id)
        {
            if (id == 0) return null;
            if (id >= VisBase)
            {
                var i = id - VisBase;
                return (i < Vis.Count) ? Vis[i] : null;
            }
            return (id < Real.Count) ? Real[id] : null;
        }

        /// <summary>Intern a floor array (dedup, all-zero = 0). real=true -> Real pool;
        /// real=false -> Vis pool.</summary>
        public ushort Intern(ushort[] q, bool real)
        {
            // all-zero arrays stay 0
            var anyNonZero = false;
            foreach (var v in q) { if (v != 0) { anyNonZero = true; break; } }
            if (!anyNonZero) return 0;
            var k = Key(q);
            int existing;
            // The Real pool is checked even when real is false, so an array already loaded keeps
            // its Real ID rather than getting a Vis ID.
            if (RealIndex.TryGetValue(k, out existing)) return (ushort)existing;
            if (real)
            {
                // Real IDs must stay below VisBase, or Get would read them as Vis entries.
                if (Real.Count >= VisBase) return 0; // overflow -> treated as invalid
                // The copy keeps later edits by the caller from changing the stored floor or its
                // key.
                Real.Add((ushort[])q.Clone());
                RealIndex[k] = Real.Count - 1;
                return (ushort)(Real.Count - 1);
            }
            else
            {
                if (VisIndex.TryGetValue(k, out existing)) return (ushort)(VisBase + existing);
                // This cap keeps VisBase + index within ushort: 0x8000 + 0x7FFE = 0xFFFE.
                if (Vis.Count >= 0x7fff) return 0; // overflow -> invalid until cleared
                Vis.Add((ushort[])q.Clone());
                VisIndex[k] = Vis.Count - 1;
                return (ushort)(VisBase + Vis.Count - 1);
            }
        }

        public void ClearVis()
        {
            // After clearing, IDs handed out earlier resolve to null until they are reused.
            Vis.Clear();
            VisIndex.Clear();
        }

        /// <summary>Replaces the Real pool with the given list (idx 0 = none) and clears Vis.</summary>
        public void Load(List<ushort[]> real)
        {
            Real = new List<ushort[]> { null };
            RealIndex.Clear();
            ClearVis();
            // Starting at 1 skips the input's slot 0, so each ID equals its index in the given
            // list.
            for (int i = 1; i < real.Count; i++)
            {
                Real.Add(real[i]);
                RealIndex[Key(real[i])] = i;
            }
        }
    }
}
