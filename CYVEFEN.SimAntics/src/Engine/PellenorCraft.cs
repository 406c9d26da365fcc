/*
 * Handles the crafter profession at workbenches. Benches are recognised by IFF file name, and the
 * code finds a qualifying crafter on a workshop lot, offers a "Bring an object..." pie entry and
 * prices repairs and upgrades. Quote is the pricing core: it turns an object's level, current
 * value, initial price and upgrade configuration into a menu cost, a crafter fee and a total.
 * ValueOf and FeeOf are the shared formulas, and the fee percentage comes from tuning. Lookups
 * that throw are caught and treated as a no.
 */
using System;
using System.Linq;
using CYVEFEN.Content;
using CYVEFEN.Content.Upgrades;
using CYVEFEN.Content.Upgrades.Model.Runtime;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.Engine
{
    public class PellenorInvInfo
    {
        public uint GUID;
        public int Level;   public int Initial;
        public int Wear;
        public int QtrDays;
    }

    /// <summary>
    /// Ok marks a priced quote, and every rejection inside Quote sets Why to 2. Total is Menu plus
    /// Fee, Added is the cost beyond restoring value to initial, and Target is the level after the
    /// job.
    /// </summary>
    public class PellenorCraftQuote
    {
        public bool Ok;      public byte Why;      public int Menu;      public int Fee;      public int Total;
        public int Added;    public byte Target;
    }

    public static class PellenorCraft
    {
        public const int CrafterProf = 4;
        public const int WorkshopCategory = 1;
        public const int ModeRepair = 0;
        public const int ModeUpgrade = 1;
        public const int ModeCrafter = 2;
        public const int MinFee = 50;
        /// <summary>
        /// Wear floor for ValueOf: any wear of 80 or less prices as 80, which gives full value.
        /// </summary>
        public const int Fresh = 80;
        /// <summary>
        /// Param0 tag carried on the bench pie entry.
        /// </summary>
        public const short BringParam = -31003;
        public const uint PlotGUID = 732680892u;
        /// <summary>
        /// These are compared against the lower-cased file name with its directory removed.
        /// </summary>
        private static readonly string[] Benches = new string[] { "craftingworkbench.iff", "cyvefen_holiday_craftbench.iff" };

        private static float T(CYVEFEN.SimAntics.VM vm, int i, float def)
        {
            var v = vm?.Tuning?.GetTuning("pellenor", 0, i);
            return v.HasValue ? v.Value : def;
        }

        public static bool On(CYVEFEN.SimAntics.VM vm) { return vm != null && !vm.TS1 && vm.TSOState != null && T(vm, 101, 1) > 0; }
        public static float FeePercent(CYVEFEN.SimAntics.VM vm) { return Math.Max(0, T(vm, 98, 10)); }
        public static int PartsPrice(CYVEFEN.SimAntics.VM vm) { return Math.Max(0, (int)T(vm, 100, 250)); }

        private static bool Player(VMAvatar a) { return a != null && !a.IsPet && a.PersistID != 0 && !PellenorStaff.IsStaff(a); }

        public static bool IsCrafter(CYVEFEN.SimAntics.VM vm, VMAvatar a)
        {
            return On(vm) && Player(a) && a.PellenorHasProf && PellenorProfession.Has(a, CrafterProf);
        }

        private static string FileOf(string full)
        {
            // A null path becomes "". The name is kept after the last '/' or '\' and lower-cased,
            // so "Objects\CraftingWorkbench.iff" gives "craftingworkbench.iff".
            string f = (full ?? "").ToLowerInvariant();
            int s = Math.Max(f.LastIndexOf('/'), f.LastIndexOf('\\'));
            if (s >= 0) f = f.Substring(s + 1);
            return f;
        }

        public static bool IsBenchFile(string file) { return Array.IndexOf(Benches, FileOf(file)) >= 0; }

        public static bool IsBench(VMEntity e)
        {
            try { return e != null && !(e is VMAvatar) && e.Object != null && IsBenchFile(e.Object.Resource?.MainIff?.Filename); }
            catch (Exception) { return false; }
        }

        public static bool Lives(CYVEFEN.SimAntics.VM vm, uint uid)
        {
            try
            {
                VMTSOLotState s = vm.TSOState;
                // Counts the owner and both roommate lists; uid 0 never matches, and a missing lot
                // state throws and gives false.
                return uid != 0 && (s.OwnerID == uid || s.Roommates.Contains(uid) || s.BuildRoommates.Contains(uid));
            }
            catch (Exception) { return false; }
        }

        public static bool CrafterOk(CYVEFEN.SimAntics.VM vm, VMAvatar a)
        {
            // IsCrafter runs first and goes through On, so TSOState is known to be non-null before
            // PropertyCategory is read.
            return IsCrafter(vm, a) && !a.Dead && Lives(vm, a.PersistID) && vm.TSOState.PropertyCategory == WorkshopCategory;
        }

        public static VMAvatar CrafterOnLot(CYVEFEN.SimAntics.VM vm)
        {
            try
            {
                if (!On(vm) || vm.TSOState.PropertyCategory != WorkshopCategory) return null;
                // Returns the first qualifying avatar in entity order, or null.
                foreach (VMEntity e in vm.Entities)
                {
                    VMAvatar a = e as VMAvatar;
                    if (a != null && CrafterOk(vm, a)) return a;
                }
            }
            catch (Exception) { }
            return null;
        }

        public static VMPieMenuInteraction BringEntry(CYVEFEN.SimAntics.VM vm, VMEntity bench, VMAvatar me)
        {
            try
            {
                // The user only needs a persist ID; the entry appears only on a bench while a
                // qualifying crafter is on the lot.
                if (me == null || me.PersistID == 0 || !IsBench(bench)) return null;
                if (CrafterOnLot(vm) == null) return null;
                return new VMPieMenuInteraction
                {
                    Name = "Bring an object...", ID = 255,
                    Param0 = BringParam, Callee = bench, Global = false
                };
            }
            catch (Exception) { return null; }
        }

        public static bool NoRare(VMStackFrame frame)
        {
            try
            {
                CYVEFEN.SimAntics.VM vm = frame.VM;
                string file = frame.CodeOwner?.Resource?.MainIff?.Filename;
                // Applies only when the running code belongs to a bench file.
                if (vm == null || file == null || !IsBenchFile(file)) return false;
                return NoRare(vm, frame.Caller as VMAvatar);
            }
            catch (Exception) { return false; }
        }

        public static bool NoRare(CYVEFEN.SimAntics.VM vm, VMAvatar caller)
        {
            if (vm == null || vm.TS1 || T(vm, 99, 1) <= 0) return false;
            // True when tuning 99 (default 1) is positive and the caller is null or lacks the
            // crafter profession.
            return caller == null || !caller.PellenorHasProf || !PellenorProfession.Has(caller, CrafterProf);
        }

        public static int ValueOf(int initial, int wear)
        {
            // value = initial * (400 - max(80, wear)) / 320, clamped to 0..initial. Example with
            // initial 1000: wear 80 gives 1000, wear 240 gives 500, and wear 400 or more gives 0.
            return Math.Max(0, Math.Min(initial, initial * (400 - Math.Max(Fresh, wear)) / 320));
        }

        public static int FeeOf(int basis, float percent)
        {
            // Rounds half away from zero with a floor of MinFee. Example at 10%: a basis of 1000
            // gives 100, and a basis of 300 gives 30, which is raised to 50.
            return Math.Max(MinFee, (int)Math.Round(basis * percent / 100.0, MidpointRounding.AwayFromZero));
        }

        public static string UpgradeFile(uint guid)
        {
            try { return CYVEFEN.Content.Content.Get().WorldObjects.Get(guid)?.Resource?.MainIff?.Filename; }
            catch (Exception) { return null; }
        }

        public static PellenorCraftQuote Quote(int mode, uint guid, int level, int value, int initial, float feePercent, bool star)
        {
            PellenorCraftQuote q = new PellenorCraftQuote { Target = (byte)Math.Max(0, Math.Min(255, level)) };
            try
            {
                initial = Math.Max(0, initial);
                // Value is clamped into 0..initial before any pricing.
                value = Math.Max(0, Math.Min(initial, value));
                if (mode == ModeRepair)
                {
                    // A repair costs the missing value, and its fee is based on initial rather
                    // than on Menu. Example: initial 1000, value 500 and 10% give Menu 500, Fee
                    // 100 and Total 600.
                    q.Menu = initial - value;   q.Fee = FeeOf(initial, feePercent);   q.Total = q.Menu + q.Fee;
                    q.Ok = true;   return q;
                }
                if (mode != ModeUpgrade && mode != ModeCrafter) { q.Why = 2; return q; }

                ObjectUpgradeProvider up = CYVEFEN.Content.Content.Get().Upgrades;
                string file = UpgradeFile(guid);
                RuntimeUpgradeFile rt = file == null ? null : up.GetRuntimeFile(file);
                var cfg = rt?.GetConfig(guid);
                if (cfg == null) { q.Why = 2; return q; }

                // cur is an absolute index into the upgrade levels: the object's own level plus
                // the config's base level.
                int cur = level + cfg.Level;
                int idx;
                if (mode == ModeUpgrade)
                {
                    idx = cur + 1;
                    if (cfg.Limit.HasValue && idx > cfg.Limit.Value) { q.Why = 2; return q; }
                }
                else
                {
                    // Crafter mode needs the star flag and an object sitting exactly at Limit; it
                    // then targets the next index, which must be a hidden level.
                    if (!star || !cfg.Limit.HasValue || cur != cfg.Limit.Value) { q.Why = 2; return q; }
                    idx = cfg.Limit.Value + 1;
                    if (idx >= rt.Levels.Count || rt.Levels[idx].Level == null || rt.Levels[idx].Level.Hidden != true)
                    { q.Why = 2; return q; }
                }
                if (idx < 0 || idx >= rt.Levels.Count) { q.Why = 2; return q; }
                // Plain upgrades may not land on hidden levels; only crafter mode reaches those.
                if (mode == ModeUpgrade && rt.Levels[idx].Level != null && rt.Levels[idx].Level.Hidden == true) { q.Why = 2; return q; }

                // Converts back to a level relative to the config; it must rise and fit in a byte.
                int target = idx - cfg.Level;
                if (target <= level || target > 255) { q.Why = 2; return q; }

                int? full = up.GetUpgradePrice(file, guid, target, level, value);
                if (!full.HasValue) { q.Why = 2; return q; }
                // Example: full 1800, value 500 and initial 1000 give total 1300, Added 800, Menu
                // 1300, Fee 130 at 10% and Total 1430.
                int total = full.Value - value;
                q.Added = Math.Max(total - (initial - value), 0);
                q.Menu = Math.Max(0, total);   q.Fee = FeeOf(q.Menu, feePercent);   q.Total = q.Menu + q.Fee;
                q.Target = (byte)target;   q.Ok = true;
            }
            catch (Exception) { q.Ok = false; q.Why = 2; }
            return q;
        }
    }
}
