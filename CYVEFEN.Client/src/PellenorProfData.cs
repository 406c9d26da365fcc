using CYVEFEN.Client.Regulators;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using Ninject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// One Sim's two professions, in enough detail to write their character card.
    /// </summary>
    public class PellenorProfInfo
    {
        /// <summary>
        /// Slot values come from Parse (clamped to 0..9) or from the VM. 0 means the slot has no
        /// profession.
        /// </summary>
        public byte[] Prof = new byte[2];
        public int[] Stars = new int[2];
        public bool[] Maxed = new bool[2];
        /// <summary>Customers per profession, read from a Sim on this lot. -1 when not known.</summary>
        public int[] Cust = { -1, -1 };
    }

    public static class PellenorProfData
    {
        private static bool Fetching;

        /// <summary>Refetched at most once a minute, off the game thread.</summary>
        public static void Ensure()
        {
            // Fetching keeps a second fetch from starting while one is running.
            lock (Lock) { if (Fetching || (DateTime.UtcNow - Stamp).TotalSeconds < 60) return; Fetching = true; }
            Task.Run(() =>
            {
                string text = null;
                try { text = CYVEFENFacade.Kernel.Get<LoginRegulator>().PellenorFetchText("pellenor-prof.txt", 400000); } catch (Exception) { }
                try { if (text != null) Parse(text); } catch (Exception) { }
                lock (Lock) { Stamp = DateTime.UtcNow; Fetching = false; }   // a server with no file must not be asked again in a second
            });
        }

        private static void Parse(string text)
        {
            var sims = new Dictionary<uint, PellenorProfInfo>();
            var wanted = new List<int>();
            foreach (var raw in text.Split('\n'))
            {
                var p = raw.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                // Expected line: "a <sim> <prof> <stars> <maxed> <prof> <stars> <maxed>". Lines
                // with a bad number are skipped.
                if (p[0] == "a" && p.Length >= 8)
                {
                    uint sim; var v = new int[6];
                    bool ok = uint.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out sim);
                    for (int i = 0; i < 6 && ok; i++) ok = int.TryParse(p[2 + i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i]);
                    if (!ok) continue;
                    var info = new PellenorProfInfo();
                    // Values are clamped to profession 0..9 and stars 0..3. Any nonzero maxed
                    // counts as true.
                    for (int k = 0; k < 2; k++) { info.Prof[k] = (byte)Math.Max(0, Math.Min(9, v[k * 3])); info.Stars[k] = Math.Max(0, Math.Min(3, v[k * 3 + 1])); info.Maxed[k] = v[k * 3 + 2] != 0; }
                    // A later line for the same Sim replaces an earlier one.
                    sims[sim] = info;
                }
                else if (p[0] == "d")
                    for (int i = 1; i < p.Length && wanted.Count < 3; i++)
                    {
                        int b; if (int.TryParse(p[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out b) && b >= 1 && b <= 9 && !wanted.Contains(b)) wanted.Add(b);
                    }
            }
            // New collections are swapped in whole, so readers never see a half-parsed list. A
            // failed parse keeps the old data.
            lock (Lock) { Sims = sims; WantedNow = wanted.ToArray(); }
        }

        /// <summary>The professions wanted right now, at most three, as read from the town list.
        /// Empty until that list has been read.</summary>
        public static int[] Wanted() { lock (Lock) return WantedNow; }

        /// <summary>Straight from VM memory: for a Sim on our lot this is both cheaper and never a
        /// minute stale. Null when there is no such Sim or it has no profession.</summary>
        public static PellenorProfInfo FromVm(VM vm, VMAvatar a)
        {
            if (a == null || !a.PellenorHasProf) return null;
            var info = new PellenorProfInfo();
            for (int k = 0; k < 2; k++)
            {
                int b = PellenorProfession.Get(a, k);
                info.Prof[k] = (byte)b;
                // An empty slot keeps stars 0, not maxed, and customers -1.
                if (b == 0) continue;
                info.Stars[k] = PellenorProfession.Stars(vm, a, b);
                info.Maxed[k] = PellenorProfession.SkillMaxed(vm, a, b);
                info.Cust[k] = PellenorProfession.Customers(a, b);
            }
            return info;
        }

        /// <summary>Never blocks the caller. A Sim on this lot is read from the VM; anyone else comes
        /// from the town list, which may not have been fetched yet.</summary>
        public static PellenorProfInfo For(uint avatarId, VM vm)
        {
            try
            {
                // A VM failure falls through to the town list.
                if (vm != null) { var a = vm.GetAvatarByPersist(avatarId); if (a != null && a.PellenorHasProf) return FromVm(vm, a); }
            }
            catch (Exception) { }
            // Returns the cached instance itself, not a copy.
            lock (Lock) { PellenorProfInfo i; return Sims.TryGetValue(avatarId, out i) ? i : null; }
        }

        /// <summary>Money with a comma between thousands.</summary>
        public static string Money(int n) { return "$" + n.ToString("#,0", CultureInfo.InvariantCulture); }

        private static readonly object Lock = new object();
        private static Dictionary<uint, PellenorProfInfo> Sims = new Dictionary<uint, PellenorProfInfo>();
        private static int[] WantedNow = new int[0];
        private static DateTime Stamp = DateTime.MinValue;
    }
}
