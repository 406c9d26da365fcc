/*
 * Implements tunable rules for crops, fishing and stored food; every rule value is read from the
 * "pellenor" tuning table through T, with a built-in default. A planting limit counts the live
 * plots whose two planter attributes hold the avatar's persist ID. Stamp writes that ID and the
 * farmer's grade onto a plot, and Harvest and GrowHours later read the grade and update small
 * carry attributes on the same plot. Star-split counts have four slots: plain, then one to three
 * stars. These counts are formatted as text, copied into local inventory, taken from the server by
 * Take, and drawn from fridge buckets by Clamp, CanTake and TakeFood.
 */
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Marshals;
using CYVEFEN.SimAntics.Primitives;
using System;
using System.Collections.Generic;

namespace CYVEFEN.SimAntics.Engine
{
    public static class PellenorFarm
    {
        public const uint PlotGUID = 0x2BABD2BC;
        public const int FarmerProf = 2, FishProf = 3, FarmCategory = 2;
        /// <summary>
        /// These are attribute slots on plot objects: the planter ID halves, the stored grade
        /// (usable stars plus one for farmers, 0 otherwise) and the two carries that Harvest and
        /// GrowHours keep between calls. CropAttr also serves as the fridge's item total in Clamp.
        /// </summary>
        public const int PlanterLo = 20, PlanterHi = 21, StarAttr = 22, HarvestCarry = 23, GrowthCarry = 24, CropAttr = 5, Stars = 4;
        /// <summary>
        /// Fridge buckets are indexed by star: food stars 0 to 3 sit at attributes 70 to 73, and
        /// fish stars sit at 74 to 77.
        /// </summary>
        public const int FoodStar = 70, FishStar = 74, MealCap = 68;
        public const short MealPlain = 9;
        private static float T(VM vm, int i, float def){ var v = vm == null ? null : vm.Tuning?.GetTuning("pellenor", 0, i); return v.HasValue ? v.Value : def; }
        /// <summary>
        /// Gates the whole feature: it is off in TS1 mode, without TSO state, or when tuning 97 is
        /// zero or below.
        /// </summary>
        public static bool On(VM vm){ return vm != null && !vm.TS1 && vm.TSOState != null && T(vm, 97, 1f) > 0; }
        /// <summary>
        /// Only non-pet, persisted, non-staff avatars count as players for limits and rolls.
        /// </summary>
        private static bool Player(VMAvatar a){ return a != null && !a.IsPet && a.PersistID != 0 && !PellenorStaff.IsStaff(a); }
        public static bool OnFarm(VM vm){ return vm?.TSOState != null && vm.TSOState.PropertyCategory == FarmCategory; }
        public static bool IsFarmer(VM vm, VMAvatar a){ return On(vm) && Player(a) && a.PellenorHasProf && PellenorProfession.Has(a, FarmerProf); }
        public static bool IsFisherman(VM vm, VMAvatar a){ return On(vm) && Player(a) && a.PellenorHasProf && PellenorProfession.Has(a, FishProf); }
        public static bool FishOn(VM vm){ return vm != null && !vm.TS1 && vm.TSOState != null && T(vm, 118, 1f) > 0; }
        /// <summary>
        /// Gives a percent chance: a base rate (19 for fishermen, 12 otherwise, by default) raised
        /// 25% per star. Example: a 2-star fisherman gets 19 × 150 / 100 = 28.5.
        /// </summary>
        public static double FishChance(VM vm, bool fisherman, int stars){ return (fisherman ? T(vm, 110, 19) : T(vm, 111, 12)) * (100.0 + T(vm, 112, 25) * stars) / 100.0; }
        /// <summary>
        /// Maps a 0 to 99 roll to a size index, checking the large band first and the small band
        /// after it. Example: with sizeStars 3, large = 25 and small = 45, so r 0 to 24 gives 2, 25
        /// to 69 gives 1, and 70 to 99 gives 0.
        /// </summary>
        public static int FishSize(VM vm, int sizeStars, int r){
            double small = T(vm, 113, 30) + T(vm, 115, 5) * sizeStars;
            double large = T(vm, 114, 10) + T(vm, 116, 5) * sizeStars;
            return r < large ? 2 : (r < large + small ? 1 : 0); }
        /// <summary>
        /// On a miss it returns false with kind 0, but stars keeps the computed value.
        /// Non-fishermen roll with zero stars. Fishing on a farm lot adds one star to the size roll
        /// only, not to the chance. A hit yields kind 4, 5 or 6 for sizes 0, 1 and 2.
        /// </summary>
        public static bool FishRoll(VM vm, VMAvatar a, out int kind, out int stars){
            kind = 0; stars = 0;
            if (!FishOn(vm) || !Player(a)) return false;
            bool fisherman = IsFisherman(vm, a);
            stars = fisherman ? PellenorProfession.UsableStars(vm, a, FishProf) : 0;
            if (vm.Context.NextRandom(100) >= FishChance(vm, fisherman, stars)) return false;
            int size = FishSize(vm, stars + (OnFarm(vm) ? 1 : 0), (int)vm.Context.NextRandom(100));
            kind = 4 + size;
            return true;
        }
        /// <summary>
        /// int.MaxValue means no limit. Non-farmers get tuning 90 (default 2). Farmers get tuning
        /// 92 on farm lots (default 12) or tuning 91 elsewhere (default 4). Negative values become
        /// zero.
        /// </summary>
        public static int Limit(VM vm, VMAvatar a){
            if (!On(vm) || !Player(a)) return int.MaxValue;
            if (!IsFarmer(vm, a)) return Math.Max(0, (int)T(vm, 90, 2));
            return Math.Max(0, (int)T(vm, OnFarm(vm) ? 92 : 91, OnFarm(vm) ? 12 : 4));
        }
        /// <summary>
        /// Rebuilds the 32-bit persist ID from two 16-bit attributes. The ushort casts keep a
        /// negative short from sign-extending into the high half.
        /// </summary>
        public static uint Planter(VMEntity plot){ return (uint)(ushort)plot.GetAttribute(PlanterLo) | ((uint)(ushort)plot.GetAttribute(PlanterHi) << 16); }
        /// <summary>
        /// Counts the avatar's live plots that still hold a crop. MayPlant passes the plot being
        /// planted as except, so replanting that plot does not count against the limit.
        /// </summary>
        public static int Planted(VM vm, VMAvatar a, VMEntity except){
            var parts = vm.Context.ObjectQueries.GetObjectsByGUID(PellenorFarm.PlotGUID);
            if (parts == null) return 0; int n = 0;
            foreach (var p in parts) if (p != except && !p.Dead && p.GetAttribute(CropAttr) != 0 && Planter(p) == a.PersistID) n++;
            return n;
        }
        public static bool MayPlant(VM vm, VMAvatar a, VMEntity plot){ int l = Limit(vm, a); return l == int.MaxValue || Planted(vm, a, plot) < l; }
        /// <summary>
        /// Records who planted the plot and their grade. A 0-star farmer stores 1, which keeps them
        /// distinct from a non-farmer's 0. HarvestCarry starts at 2 quarters, so Harvest rounds the
        /// first fractional yield to the nearest whole number.
        /// </summary>
        public static void Stamp(VM vm, VMEntity plot, VMAvatar who){
            if (plot == null || who == null || who.PersistID == 0 || !On(vm)) return;
            plot.SetAttribute(PlanterLo, (short)(who.PersistID & 0xFFFF)); plot.SetAttribute(PlanterHi, (short)(who.PersistID >> 16));
            plot.SetAttribute(StarAttr, (short)(IsFarmer(vm, who) ? PellenorProfession.UsableStars(vm, who, FarmerProf) + 1 : 0));
            plot.SetAttribute(HarvestCarry, 2); plot.SetAttribute(GrowthCarry, 0); }
        /// <summary>
        /// The base size is harvestSize capped by tuning 93 (default 4) for kind 1 or below, or by
        /// tuning 94 (default 3) otherwise; the cap itself is at least 1. Each stored star then
        /// adds 25%. The yield is computed in quarters, and the leftover quarter is kept in
        /// HarvestCarry so fractions add up across harvests.
        /// </summary>
        public static int Harvest(VM vm, VMEntity plot, int kind, int harvestSize){
            int size = Math.Min(harvestSize, Math.Max(1, (int)T(vm, kind <= 1 ? 93 : 94, kind <= 1 ? 4 : 3)));
            if (!On(vm) || plot == null) return Math.Max(1, size);
            int star = Math.Max(0, plot.GetAttribute(StarAttr) - 1);
            // Example: size 3 at 1 star gives 3 × 125 × 4 / 100 = 15 quarters. Adding a carry of 2
            // makes 17, so the plot yields 4 and keeps a carry of 1.
            long q = (long)size * (100 + (int)T(vm, 95, 25) * star) * 4L / 100;
            q += plot.GetAttribute(HarvestCarry);
            int result = (int)(q / 4); plot.SetAttribute(HarvestCarry, (short)(q % 4));
            return Math.Max(1, result);
        }
        /// <summary>
        /// Growth defaults to 7 hours; only a farmer-stamped plot on a farm lot grows faster. Time
        /// is counted in tenths of an hour, 7000 / (100 + bonus), and the remainder is carried in
        /// GrowthCarry. Example: with bonus 25, 56 tenths gives 5 hours and carry 6; the next call
        /// has 62 tenths, giving 6 hours and carry 2.
        /// </summary>
        public static int GrowHours(VM vm, VMEntity plot){
            if (!On(vm) || plot == null || plot.GetAttribute(StarAttr) <= 0 || !OnFarm(vm)) return 7;
            int a = Math.Max(0, (int)T(vm, 96, 25));
            int units = plot.GetAttribute(GrowthCarry) + 7000 / (100 + a);
            int hours = units / 10;
            plot.SetAttribute(GrowthCarry, (short)(units - hours * 10));
            return Math.Max(1, hours);
        }

        /// <summary>
        /// Sum, At and Split read at most the first four entries and treat negative or missing
        /// entries as zero.
        /// </summary>
        public static int Sum(IList<int> c){ if (c == null) return 0; int n = 0; for (int i = 0; i < 4 && i < c.Count; i++) n += Math.Max(0, c[i]); return n; }
        public static int At(IList<int> c, int star){ return c != null && star >= 0 && star < 4 && star < c.Count ? Math.Max(0, c[star]) : 0; }
        public static int[] Split(IList<int> c){ var a = new int[4]; for (int i = 0; i < 4; i++) a[i] = At(c, i); return a; }
        /// <summary>
        /// Star 0 gives an empty string; any value above 3 still shows three stars.
        /// </summary>
        public static string StarText(int star){ return star > 0 ? new string('★', Math.Min(3, star)) : ""; }
        /// <summary>
        /// All-plain counts print as a bare total; otherwise a star breakdown follows in
        /// parentheses. Example: [2, 0, 1, 0] gives "3 (2 plain, ★★ 1)".
        /// </summary>
        public static string CountText(IList<int> c, string plain = "plain"){
            var a = Split(c); int total = a[0] + a[1] + a[2] + a[3];
            if (a[1] + a[2] + a[3] <= 0) return total.ToString();
            var parts = new List<string>();
            if (a[0] > 0) parts.Add(a[0] + " " + plain);
            for (int i = 1; i < 4; i++) if (a[i] > 0) parts.Add(StarText(i) + " " + a[i]);
            return total + " (" + string.Join(", ", parts) + ")"; }
        /// <summary>
        /// Writes counts into the first four attribute slots of every local inventory item with
        /// this GUID, padding with zeros as needed. A negative count leaves its slot unchanged.
        /// </summary>
        public static void SetLocal(VM vm, uint guid, IList<int> counts){
            if (vm == null || counts == null) return;
            foreach (var item in vm.MyInventory) if (item.GUID == guid) {
                if (item.Attributes == null) item.Attributes = new List<int>();
                for (int i = 0; i < counts.Count && i < 4; i++) { if (counts[i] < 0) continue; while (item.Attributes.Count <= i) item.Attributes.Add(0); item.Attributes[i] = counts[i]; }
            }
        }

        /// <summary>
        /// Takes n items of one GUID from a player's server-side star attributes, taking the
        /// highest star first. Reads run one at a time from star 3 down to 0, each request issued
        /// from the previous callback. Commits then run in the same order. done receives success,
        /// taken per star and remaining per star; on failure, taken is all zeros and remaining
        /// holds the read counts.
        /// </summary>
        public static void Take(VM vm, uint pid, uint guid, int n, Action<bool, int[], int[]> done){
            var link = vm?.GlobalLink;
            var have = new int[4]; var take = new int[4];
            if (link == null || n < 1) { done(false, take, have); return; }
            Action<int> go = null;
            Action<int> read = null;
            read = s => {
                if (s < 0){
                    int need = n;
                    // Example: have [2, 0, 1, 3] with n = 5 gives take [1, 0, 1, 3]. If all stars
                    // together hold fewer than n, nothing is committed and done reports failure.
                    for (int i = 3; i >= 0 && need > 0; i--) { take[i] = Math.Min(have[i], need); need -= take[i]; }
                    if (need > 0) { done(false, new int[4], have); return; }
                    go(3); return;
                }
                int ss = s;
                // A failed or short reply counts as zero of that star; on success, res[1] carries
                // the count.
                link.TokenRequest(vm, pid, guid, VMTokenRequestMode.GetAttribute, new List<int> { ss, 0 },
                    (ok, res) => { have[ss] = ok && res != null && res.Count > 1 ? Math.Max(0, res[1]) : 0; read(ss - 1); });
            };
            var left = new int[4];
            go = s => {
                // Stars with nothing to take are skipped, and their remaining count is the count
                // that was read.
                while (s >= 0 && take[s] <= 0){ left[s] = have[s]; s--; }
                if (s < 0) { done(true, take, left); return; }
                int ss = s;
                link.TokenRequest(vm, pid, guid, VMTokenRequestMode.TransactionAttribute, new List<int> { ss, take[ss] }, (ok, res) => {
                    // Each higher star already committed gets a ModifyAttribute request with its
                    // taken amount. Their replies are not awaited before done reports failure.
                    if (!ok){
                        for (int i = 3; i > ss; i--) if (take[i] > 0)
                            link.TokenRequest(vm, pid, guid, VMTokenRequestMode.ModifyAttribute, new List<int> { i, take[i] }, (a, b) => {});
                        done(false, new int[4], have);
                        return;
                    }
                    // Prefers the server's reported remaining count and falls back to the local
                    // subtraction.
                    left[ss] = res != null && res.Count > 1 ? res[1] : have[ss] - take[ss];
                    go(ss - 1);
                });
            };
            read(3);
        }

        /// <summary>
        /// Returns the lowest star index actually taken; it gives 0 when nothing was taken or the
        /// array is null.
        /// </summary>
        public static int Lowest(int[] taken){ for (int i = 0; i < 4; i++) if (taken != null && taken[i] > 0) return i; return 0; }
        /// <summary>
        /// Star is clamped to 0 to 3. Each star adds tuning 102 percent (default 25, negatives as
        /// 0), and halves round away from zero. Example: base 10 at 3 stars gives 17.5, which
        /// becomes 18.
        /// </summary>
        public static int StarPrice(VM vm, int basePrice, int star){
            star = Math.Max(0, Math.Min(3, star));
            return (int)Math.Round(basePrice * (100.0 + Math.Max(0f, T(vm, 102, 25)) * star) / 100.0, MidpointRounding.AwayFromZero); }
        /// <summary>
        /// A mark of 1 or below gets no bonus. Each mark above 1, up to three, adds tuning 103
        /// percent (default 25).
        /// </summary>
        public static int PreserveBonus(VM vm, int baseBonus, int mark){ int a = Math.Max(0, Math.Min(3, mark - 1)); return (int)Math.Round(baseBonus * (100.0 + Math.Max(0f, T(vm, 103, 25)) * a) / 100.0, MidpointRounding.AwayFromZero); }
        public static int Bucket(VMEntity fridge, int star, int bucketBase = FoodStar){ return Math.Max(0, (int)fridge.GetAttribute(bucketBase + star)); }
        /// <summary>
        /// Cuts food plus fish buckets down to the fridge's CropAttr total, removing from the
        /// lowest star upward and food before fish at each star. Example: a total of 5 with food
        /// star 0 at 3 and fish star 0 at 4 finds 7, so food star 0 drops to 1 and the fish stay
        /// untouched.
        /// </summary>
        public static void Clamp(VMEntity fridge){
            if (fridge == null) return;
            int total = Math.Max(0, (int)fridge.GetAttribute(CropAttr)), found = 0;
            for (int i = 0; i < 4; i++) found += Bucket(fridge, i, FoodStar) + Bucket(fridge, i, FishStar);
            for (int i = 0; i < 4 && found > total; i++) foreach (int b in new[]{FoodStar, FishStar}){
                int taken = Math.Min(Bucket(fridge, i, b), Math.Max(0, found - total));
                if (taken <= 0) continue;
                fridge.SetAttribute(b + i, (short)(Bucket(fridge, i, b) - taken)); found -= taken; }
        }
        /// <summary>
        /// Sums only the chosen bucket family and does not clamp first.
        /// </summary>
        public static bool CanTake(VMEntity fridge, int need, int bucketBase = FoodStar){
            if (fridge == null || need < 1) return false;
            int total = 0;
            for (int i = 0; i < 4; i++) total += Bucket(fridge, i, bucketBase);
            return total >= need;
        }
        /// <summary>
        /// Clamps first, then takes items starting at the chef's star level up to 3, then from
        /// chefStars - 1 down to 0. Example: chefStars 2 gives the order 2, 3, 1, 0. When it
        /// returns false, lowest is 0 and only the clamp has changed anything.
        /// </summary>
        public static bool TakeFood(VMEntity fridge, int need, int chefStars, out int lowest, int bucketBase = FoodStar){
            lowest = 0;
            Clamp(fridge);
            var have = new int[4];
            int total = 0;
            for (int i = 0; i < 4; i++) { have[i] = Bucket(fridge, i, bucketBase); total += have[i]; }
            if (need < 1 || total < need) return false;
            chefStars = Math.Max(0, Math.Min(3, chefStars));
            var order = new List<int>();
            for (int i = chefStars; i < 4; i++) order.Add(i);
            for (int i = chefStars - 1; i >= 0; i--) order.Add(i);
            int left = need; lowest = 4;
            foreach (int star in order){
                int taken = Math.Min(have[star], left);
                if (taken <= 0) continue;
                fridge.SetAttribute(bucketBase + star, (short)(have[star] - taken));
                left -= taken;
                lowest = Math.Min(lowest, star);
                if (left <= 0) break;
            }
            return true;
        }
    }
}
