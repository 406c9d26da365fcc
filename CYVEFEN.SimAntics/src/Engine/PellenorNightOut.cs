/*
 * Runs drink and dance rewards for night-out players, using tuning values, bar attributes and six
 * person-data slots per avatar. Started stamps a bar with the professional making drinks. When a
 * player has a drink at a stamped bar, Started charges the drinker, credits the bartender, feeds a
 * drink boost and sets a flag. Tick counts a player's dancing while another player DJs, and
 * LightUp then feeds a dance boost and pays the performer. Combo extends both boosts and pays a
 * one-time bonus once both flags are set. Refuse, PieNames and Hover enforce or show the price.
 */
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Marshals;
using CYVEFEN.SimAntics.Primitives;
using System;
using System.Collections.Generic;

namespace CYVEFEN.SimAntics.Engine
{
    public static class PellenorNightOut
    {
        public const int BartenderProf = 7, PerformerProf = 8;
        public const int First = 224, Size = 232;
        /// <summary>
        /// These are person-data slots: a dance counter, flag bits, and the last bartender's and
        /// performer's persist IDs split into 16-bit halves.
        /// </summary>
        public const int DanceMin = 224, Flags = 225, BarLo = 226, BarHi = 227, PerfLo = 228, PerfHi = 229;
        /// <summary>
        /// These are bits in the Flags slot. ComboGiven stops a second combo payout and lengthens
        /// later boosts.
        /// </summary>
        public const short HadDrink = 1, LitUp = 2, ComboGiven = 4;
        /// <summary>
        /// These are bar attributes: the bartender ID halves and the grade, stored as usable stars
        /// plus one; 0 means no professional bartender.
        /// </summary>
        public const int BarLoAttr = 64, BarHiAttr = 65, BarStarAttr = 66;
        /// <summary>
        /// Default prices indexed by stars 0 to 3, used when tuning 69 to 72 is unset.
        /// </summary>
        private static readonly int[] DefaultPrice = new int[]{3,5,8,12};
        /// <summary>
        /// Action-name prefixes on dance objects that do not count as dancing.
        /// </summary>
        private static readonly string[] NotDancing = {
            "DJ","Turn On","Turn Off","Switch to","Repair","Have Repairman","Break","Play Next Song","Go Here","Stop Dancing","Watch","Learn To Use"
        };

        /// <summary>
        /// Reads tuning table "pellenor" at index i. Falls back to def when there is no VM or no tuned
        /// value.
        /// </summary>
        private static float T(VM vm, int i, float def){ var v = vm == null ? null : vm.Tuning?.GetTuning("pellenor", 0, i); return v.HasValue ? v.Value : def; }
        public static bool On(VM vm){ return vm != null && !vm.TS1 && vm.TSOState != null && T(vm, 75, 1f) > 0; }
        private static bool Player(VMAvatar a){ return a != null && !a.IsPet && a.PersistID != 0 && !PellenorStaff.IsStaff(a); }
        /// <summary>
        /// Example: 2 stars with no tuning reads index 71 and falls back to 8.
        /// </summary>
        public static int Price(VM vm, int stars){ stars = Math.Max(0, Math.Min(3, stars)); return Math.Max(0, (int)T(vm, 69 + stars, DefaultPrice[stars])); }
        public static bool Resident(VM vm, uint pid){ return PellenorChefMeal.Resident(vm, pid); }

        /// <summary>
        /// Slot numbers are cast straight to VMPersonDataVariable, and values are stored as shorts.
        /// </summary>
        private static int Get(VMAvatar a, int slot){ return a.GetPersonData((VMPersonDataVariable)slot); }
        private static void Set(VMAvatar a, int slot, int v){ a.SetPersonData((VMPersonDataVariable)slot, (short)v); }
        private static uint GetId(VMAvatar a, int lo, int hi){ return (uint)(ushort)Get(a, lo) | ((uint)(ushort)Get(a, hi) << 16); }
        private static void SetId(VMAvatar a, int lo, int hi, uint id){ Set(a, lo, (short)(id & 0xFFFF)); Set(a, hi, (short)(id >> 16)); }

        /// <summary>
        /// Keeps only the trimmed text after the last '/', so "Bar/Have a Drink" becomes "Have a
        /// Drink". NameIs is a case-insensitive prefix test, so a name with a price appended by
        /// PieNames still matches.
        /// </summary>
        private static string ActionName(string name){ name = (name ?? "").Trim(); int i = name.LastIndexOf('/'); if (i >= 0) name = name.Substring(i + 1); return name.Trim(); }
        private static bool NameIs(string name, string start){ return ActionName(name).StartsWith(start, StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Multitile parts resolve to their base object, which is where the bar attributes are
        /// stored.
        /// </summary>
        private static VMEntity BaseOf(VMEntity e){ var b = e == null ? null : e.MultitileGroup?.BaseObject; return b != null ? b : e; }

        public static bool IsBar(VMEntity e){ var g = BaseOf(e) as VMGameObject; return g != null && PellenorChef.ByName(g, "Make Drinks") >= 0 && PellenorChef.ByName(g, "Have a Drink") >= 0; }
        public static uint Bartender(VMEntity bar){ var b = BaseOf(bar); return (uint)(ushort)b.GetAttribute(BarLoAttr) | ((uint)(ushort)b.GetAttribute(BarHiAttr) << 16); }
        /// <summary>
        /// Returns the stored grade minus one, never below 0.
        /// </summary>
        public static int BarStars(VMEntity bar){ return Math.Max(0, BaseOf(bar).GetAttribute(BarStarAttr) - 1); }
        public static bool IsProBar(VMEntity bar){ return IsBar(bar) && BaseOf(bar).GetAttribute(BarStarAttr) > 0; }

        /// <summary>
        /// The price is zero when the feature is off, the drinker is not a player, the bar has no
        /// grade or no recorded bartender, the bartenders serve themselves, or both parties are
        /// residents. Otherwise the price depends only on the bar's stars.
        /// </summary>
        public static int DrinkPrice(VM vm, VMEntity bar, VMAvatar drinker){
            if (!On(vm) || !Player(drinker) || !IsProBar(bar)) return 0;
            uint bt = Bartender(bar);
            if (bt == 0 || bt == drinker.PersistID) return 0;
            if (Resident(vm, bt) && Resident(vm, drinker.PersistID)) return 0;
            return Price(vm, BarStars(bar));
        }

        /// <summary>
        /// The base is tuning 67 (default 15), truncated to an int and scaled by tuning 76 percent
        /// after the combo. Math.Round rounds halves to even, so 22.5 becomes 22.
        /// </summary>
        private static int DrinkMinutes(VM vm, VMAvatar a){
            double m = (int)T(vm, 67, 15);
            if ((Get(a, Flags) & ComboGiven) != 0) m = m * T(vm, 76, 150) / 100.0;
            return (int)Math.Round(m);
        }
        private static int DanceMinutes(VM vm, VMAvatar a){
            double m = (int)T(vm, 68, 15);
            if ((Get(a, Flags) & ComboGiven) != 0) m = m * T(vm, 76, 150) / 100.0;
            return (int)Math.Round(m);
        }

        /// <summary>
        /// Hooked when an action starts. Each "Make Drinks" restamps the bar: a bartender
        /// professional writes their ID and grade, and anyone else clears them, which makes the
        /// bar's drinks free. "Have a Drink" is handled only at a stamped bar, for a player with
        /// the night-out flag. Exceptions are swallowed.
        /// </summary>
        public static void Started(VMEntity who, VMQueuedAction action, VM vm){
            try {
                var av = who as VMAvatar;
                var callee = action != null ? action.Callee : null;
                if (!On(vm) || callee == null || action.Name == null) return;
                var bar = BaseOf(callee);

                if (NameIs(action.Name, "Make Drinks")){
                    if (!IsBar(bar)) return;
                    if (Player(av) && av.PellenorHasProf && PellenorProfession.Has(av, BartenderProf)){
                        bar.SetAttribute(BarLoAttr, (short)(av.PersistID & 0xFFFF));
                        bar.SetAttribute(BarHiAttr, (short)(av.PersistID >> 16));
                        bar.SetAttribute(BarStarAttr, (short)(PellenorProfession.UsableStars(vm, av, BartenderProf) + 1));
                    } else {
                        bar.SetAttribute(BarLoAttr, 0); bar.SetAttribute(BarHiAttr, 0); bar.SetAttribute(BarStarAttr, 0);
                    }
                    return;
                }
                if (!NameIs(action.Name, "Have a Drink")) return;
                if (!IsProBar(bar) || !Player(av) || !av.PellenorHasNight) return;

                uint bt = Bartender(bar);
                int stars = BarStars(bar);
                // A bartender drinking at their own bar is neither charged nor credited but still
                // gets the boost.
                if (bt != av.PersistID){
                    int price = DrinkPrice(vm, bar, av);
                    // Credit depends only on the residency test, so it can happen even when the
                    // price is zero.
                    bool charged = !Resident(vm, bt) || !Resident(vm, av.PersistID);
                    var bartender = bt != 0 ? vm.GetAvatarByPersist(bt) : null;
                    // Headlines show at once, before the transaction replies. A failed transfer is
                    // only logged, and the drink is still served.
                    if (price > 0){
                        var link = vm.GlobalLink;
                        if (link != null){
                            uint from = av.PersistID;
                            link.PerformTransaction(vm, false, from, bt, price, (short)2,
                                (success, t, u1, b1, u2, b2) => { if (!success) Console.WriteLine("Pellenor night-out: " + from + " could not pay $" + price + " to bartender " + bt + " (" + stars + " stars), served free"); });
                        }
                        av.ShowMoneyHeadline(-price);
                        bartender?.ShowMoneyHeadline(price);
                    }
                    if (charged) PellenorProfession.CreditCustomer(vm, bt, av, BartenderProf);
                }
                // The boost, the flag and the stored bartender ID apply whether or not money
                // moved. Combo uses the stored ID and skips it when it is the drinker's own.
                PellenorBoost.Feed(vm, av, PellenorBoost.ModeDrinkNorm, 1, stars, DrinkMinutes(vm, av));
                Set(av, Flags, Get(av, Flags) | HadDrink);
                SetId(av, BarLo, BarHi, bt);
                Combo(vm, av);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns true to block the drink, and only paid drinks can be blocked. Autonomous
        /// attempts are refused outright. Chosen attempts are refused only when a known budget is
        /// below the price; an unknown budget or any exception lets the drink through.
        /// </summary>
        public static bool Refuse(VM vm, VMEntity who, VMQueuedAction action, bool auto){
            try {
                var callee = action != null ? action.Callee : null;
                if (callee == null || !NameIs(action.Name, "Have a Drink") || !IsProBar(callee)) return false;
                int price = DrinkPrice(vm, callee, who as VMAvatar);
                if (price <= 0) return false;
                if (auto) return true;
                var sim = who as VMAvatar;
                var budget = sim != null ? sim.TSOState?.Budget : null;
                return budget != null && (long)budget.Value < price;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// The '$' check stops a repeated call from appending the price twice.
        /// </summary>
        public static void PieNames(VM vm, VMEntity obj, VMEntity caller, System.Collections.Generic.List<VMPieMenuInteraction> pie){
            try {
                if (pie == null || pie.Count == 0 || !IsProBar(obj)) return;
                int price = DrinkPrice(vm, obj, caller as VMAvatar);
                if (price <= 0) return;
                foreach (var item in pie) {
                    if (item == null || item.Global || !NameIs(item.Name, "Have a Drink")) continue;
                    if ((item.Name ?? "").IndexOf('$') < 0) item.Name = item.Name + " ($" + price + ")";
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Example: at 2 stars with no tuning and no bartender avatar found, this gives
        /// "Bartender's drinks ★★ - $8". It returns null when the bar is unstamped.
        /// </summary>
        public static string Hover(VM vm, VMEntity obj, VMAvatar me){
            try {
                if (!On(vm) || !IsProBar(obj)) return null;
                var bt = vm.GetAvatarByPersist(Bartender(obj));
                int stars = BarStars(obj);
                string label = (bt != null ? "Bartender " + bt.Name + "'s drinks" : "Bartender's drinks") + (stars > 0 ? " " + new string('★', stars) : "");
                int price = DrinkPrice(vm, obj, me);
                return price > 0 ? label + " - $" + price : label;
            }
            catch (Exception) { return null; }
        }

        public static bool IsDjBooth(VMEntity e){ var g = BaseOf(e); return g != null && PellenorChef.ByName(g, "DJ") >= 0 && PellenorChef.ByName(g, "Play Next Song") >= 0; }
        /// <summary>
        /// Dance spots are recognised only by substrings of the object's resource filename,
        /// lowercased.
        /// </summary>
        public static bool IsDanceSpot(VMEntity e){ var n = (BaseOf(e)?.Object?.Resource?.MainIff?.Filename ?? "").ToLowerInvariant(); return n.Contains("dancefloor") || n.Contains("djbooth") || n.Contains("dancecage"); }

        /// <summary>
        /// Picks the lowest ObjectID among performer professionals running exactly "DJ" on a DJ
        /// booth, so the result does not depend on the order avatars are listed. It returns null
        /// when none qualify.
        /// </summary>
        public static VMAvatar Performer(VM vm){
            VMAvatar pick = null;
            foreach (VMEntity e in vm.Context.ObjectQueries.Avatars) {
                var av = e as VMAvatar;
                if (av == null || !Player(av) || !av.PellenorHasProf || !PellenorProfession.Has(av, PerformerProf)) continue;
                var action = av.Thread?.ActiveAction;
                if (action == null || action.Callee == null || !IsDjBooth(action.Callee)) continue;
                if (!string.Equals(ActionName(action.Name), "DJ", StringComparison.OrdinalIgnoreCase)) continue;
                if (pick == null || av.ObjectID < pick.ObjectID) pick = av;
            }
            return pick;
        }

        /// <summary>
        /// An action counts as dancing when its callee is a dance spot and its name starts with
        /// none of the NotDancing prefixes.
        /// </summary>
        public static bool Dancing(VMAvatar a){
            var action = a != null ? a.Thread?.ActiveAction : null;
            if (action == null || action.Callee == null || !IsDanceSpot(action.Callee)) return false;
            foreach (string s in NotDancing) if (NameIs(action.Name, s)) return false;
            return true;
        }

        /// <summary>
        /// Computes seconds × 30 / ticksPerMinute, rounded up, with a minimum of 1. The small
        /// epsilon stops float error from pushing an exact whole result up by one. Example: 120
        /// seconds at 60 ticks per minute gives 60.
        /// </summary>
        public static int MinutesNeeded(float seconds, int ticksPerMinute){
            if (ticksPerMinute < 1) ticksPerMinute = 1;
            return Math.Max(1, (int)Math.Ceiling(seconds * 30.0 / ticksPerMinute - 1e-9));
        }

        /// <summary>
        /// Each call adds one to the counter, capped at 30000 to fit a short, while a different
        /// avatar performs and this one dances. At the threshold, LightUp runs only if no dance
        /// boost is active, and the counter then resets. Otherwise the counter holds at the
        /// threshold, so the first call after the boost ends lights up.
        /// </summary>
        public static void Tick(VM vm, VMAvatar a){
            try {
                if (!On(vm) || !Player(a) || !a.PellenorHasNight) return;
                var perf = Performer(vm);
                if (perf == null || perf == a || !Dancing(a)) return;
                int have = Math.Min(30000, Get(a, DanceMin) + 1);
                Set(a, DanceMin, have);
                int needed = MinutesNeeded(T(vm, 74, 120), vm.Context.Clock.TicksPerMinute);
                if (have < needed) return;
                if (PellenorBoost.Mode(a, PellenorBoost.ModeDanceNorm) == 0){ LightUp(vm, a, perf); Set(a, DanceMin, 0); }
                else Set(a, DanceMin, needed);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The boost uses the performer's stars. Pay comes from source uint.MaxValue rather than
        /// from the dancer, and only when the two are not both residents; the same test decides
        /// whether the customer is recorded.
        /// </summary>
        private static void LightUp(VM vm, VMAvatar a, VMAvatar perf){
            int stars = PellenorProfession.UsableStars(vm, perf, PerformerProf);
            PellenorBoost.Feed(vm, a, PellenorBoost.ModeDanceNorm, 2, stars, DanceMinutes(vm, a));
            if (!Resident(vm, perf.PersistID) || !Resident(vm, a.PersistID)){
                int price = Price(vm, stars);
                if (price > 0){
                    if (vm.GlobalLink != null){
                        uint pid = perf.PersistID;
                        vm.GlobalLink.PerformTransaction(vm, false, uint.MaxValue, pid, price, (success, transferAmount, uid1, budget1, uid2, budget2) => {
                            if (!success) Console.WriteLine("Pellenor night-out: could not pay $" + price + " to performer " + pid);
                        });
                    }
                    perf.ShowMoneyHeadline(price);
                }
                PellenorProfession.RecordCustomer(vm, perf, a, PerformerProf);
            }
            Set(a, Flags, Get(a, Flags) | LitUp);
            SetId(a, PerfLo, PerfHi, perf.PersistID);
            Combo(vm, a);
        }

        /// <summary>
        /// Called after each drink and each light-up. The flag is set before paying, so a repeated
        /// call cannot pay again. It extends both boosts by tuning 76 percent (default 150) and
        /// pays each stored professional tuning 73 (default 2).
        /// </summary>
        public static void Combo(VM vm, VMAvatar a){
            try {
                if (vm == null || a == null || !a.PellenorHasNight) return;
                int f = Get(a, Flags);
                if ((f & HadDrink) == 0 || (f & LitUp) == 0 || (f & ComboGiven) != 0) return;
                Set(a, Flags, f | ComboGiven);
                int pct = (int)T(vm, 76, 150);
                PellenorBoost.Extend(vm, a, PellenorBoost.ModeDrinkNorm, pct);
                PellenorBoost.Extend(vm, a, PellenorBoost.ModeDanceNorm, pct);
                int pay = (int)T(vm, 73, 2);
                if (pay <= 0) return;
                uint bar = GetId(a, BarLo, BarHi), perf = GetId(a, PerfLo, PerfHi);
                Extra(vm, a, bar, pay);
                Extra(vm, a, perf, pay);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Skips an empty ID or the customer's own. The headline appears only when the
        /// professional's avatar is found.
        /// </summary>
        private static void Extra(VM vm, VMAvatar customer, uint pro, int extra){
            if (pro == 0 || pro == customer.PersistID) return;
            if (vm.GlobalLink != null){
                vm.GlobalLink.PerformTransaction(vm, false, uint.MaxValue, pro, extra, (success, transferAmount, uid1, budget1, uid2, budget2) => {
                    if (!success) Console.WriteLine("Pellenor night-out: could not pay combo $" + extra + " to " + pro);
                });
            }
            vm.GetAvatarByPersist(pro)?.ShowMoneyHeadline(extra);
        }
    }
}
