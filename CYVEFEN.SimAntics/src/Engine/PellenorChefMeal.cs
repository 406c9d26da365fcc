using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Common;
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.Marshals.Threads;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.LotView.Model;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// PELLENOR-CHEF - cooking and sharing food. A Chef's meals are stamped with the cook and the
    /// cook's stars; servings are priced for paying outsiders, the chef is paid when a serving is
    /// eaten, and the cook can turn a meal into a gift. Switched off on TS1 lots.
    /// </summary>
    public static partial class PellenorChefMeal
    {
        public const int CookLo = 64;
        public const int CookHi = 65;
        public const int StarSlot = 66;
        public const int FlagSlot = 67;
        public const short Settled = 1;
        public const short Boosted = 2;
        public const short Gift = 4;
        public const short GiftParam = -31002;
        public const int ChefProf = 1;
        public const int NotAMeal = 0;
        public const int QuickMeal = 1;
        public const int FullMeal = 2;

        // tuning pellenor Table 0;
        // Value = defaults
        private static float T(VM vm, int i, float def)
        {
            // Falls back to def when there is no VM, no tuning or no entry.
            float? t = vm?.Tuning?.GetTuning("pellenor", 0, (ushort)i);
            return t ?? def;
        }

        /// <summary>
        /// Column 54 is the switch. With no tuning entry it defaults to on.
        /// </summary>
        public static bool On(VM vm) => vm != null && !vm.TS1 && vm.TSOState != null && T(vm, 54, 1) > 0;

        /// <summary>What one serving of a meal costs, in simoleons, by stars. tier 2 = a full Chef
        /// meal, 1 = a Chef meal quickie (a percent of the full price).</summary>
        public static int Price(VM vm, int stars, int tier = 2)
        {
            // Out-of-range stars are clamped to 0..3 so DefaultPrice is always indexed safely.
            stars = System.Math.Max(0, System.Math.Min(3, stars));
            // One tuning column per star, 55..58. A negative tuned price becomes 0.
            int price = System.Math.Max(0, (int)T(vm, 55 + stars, DefaultPrice[stars]));
            // A quickie costs a percent of the full price (column 64). Example: 2 stars at the
            // default 18 and 60% gives 10.8, which rounds to 11.
            if (tier == 1) price = (int)System.Math.Round(price * T(vm, 64, 60) / 100.0,
                System.MidpointRounding.AwayFromZero);
            return price;
        }
        private static readonly int[] DefaultPrice = { 8, 12, 18, 28 };

        private static readonly uint[] QuickMeals = { 0x500DDE2B, 0x62F8762A };
        private static readonly uint[] FullMeals =
        {
            0xBF630153, 0x1586BD94, 0x624FE565, 0x626DC5F8, 0x8816D0C2, 0xA9FF4A73, 0x621EA6C2
        };

        /// <summary>0 = not one of the joke meals, 1 = a Chef meal quickie, 2 = a full Chef meal.</summary>
        public static int Tier(VMEntity food)
        {
            // A missing object gives GUID 0, which is in neither list, so the result is NotAMeal.
            uint g = food?.Object?.OBJ?.GUID ?? 0;
            if (Array.IndexOf(FullMeals, g) >= 0) return PellenorChefMeal.FullMeal;
            if (Array.IndexOf(QuickMeals, g) >= 0) return PellenorChefMeal.QuickMeal;
            return PellenorChefMeal.NotAMeal;
        }

        /// <summary>Minutes of boost the meal's eater gets, by tier. Tuning pellenor table 0,
        /// columns 60/61; Value = defaults.</summary>
        public static int BoostMinutes(VM vm, VMEntity food)
        {
            switch (PellenorChefMeal.Tier(food))
            {
                case PellenorChefMeal.QuickMeal: return (int)T(vm, 60, 15);
                case PellenorChefMeal.FullMeal: return (int)T(vm, 61, 30);
                default: return 0;
            }
        }

        // ---------------------------------------------------------------- pack state (64..67)

        public static bool IsChefMeal(VMEntity food) =>
            food != null && PellenorChef.IsFood(food) && food.GetAttribute(StarSlot) > 0 && PellenorChefMeal.Tier(food) != PellenorChefMeal.NotAMeal;

        /// <summary>Whoever cooked it last (0 = nobody), stored as two 16-bit halves of a pid.</summary>
        public static uint Cook(VMEntity food) => (ushort)food.GetAttribute(CookLo) | (uint)(ushort)food.GetAttribute(CookHi) << 16;

        /// <summary>Stars the chef set on it.</summary>
        public static int Stars(VMEntity food) => System.Math.Max(0, food.GetAttribute(StarSlot) - 1);

        private static bool Flag(VMEntity food, short f) => (food.GetAttribute(FlagSlot) & f) != 0;
        public static bool IsGift(VMEntity food) => IsChefMeal(food) && Flag(food, PellenorChefMeal.Gift);
        /// <summary>
        /// A group meal counts servings in attribute 2. A single meal has one serving until it is
        /// Settled.
        /// </summary>
        public static bool HasServings(VMEntity food) =>
            IsGroup(food) ? food.GetAttribute(2) > 0 : !Flag(food, PellenorChefMeal.Settled);
        private static void SetFlag(VMEntity food, short f) =>
            food.SetAttribute(FlagSlot, (short)(food.GetAttribute(FlagSlot) | f));

        /// <summary>A group meal (several servings on one object).</summary>
        public static bool IsGroup(VMEntity food) => food.GetAttribute(4) != 0;

        // ---------------------------------------------------------------- who pays

        /// <summary>Paying players only - pets and staff are never charged.</summary>
        private static bool Player(VMAvatar a) => a != null && !a.IsPet && a.PersistID != 0 && !PellenorStaff.IsStaff(a);
        /// <summary>
        /// Community lots have no residents, so everyone eating there pays.
        /// </summary>
        public static bool Resident(VM vm, uint pid) =>
            pid != 0 && vm.TSOState != null && !vm.TSOState.CommunityLot &&
            (vm.TSOState.OwnerID == pid || vm.TSOState.Roommates.Contains(pid));

        /// <summary>What a serving costs this avatar - 0 for anything that isn't a paid Chef meal:
        /// the switch, a plain meal, a settled serving, a gift, nobody cooked it, the cook
        /// themselves, or cook and eater both residents of this lot.</summary>
        public static int PriceFor(VM vm, VMEntity food, VMAvatar eater)
        {
            if (!On(vm) || !IsChefMeal(food) || Flag(food, PellenorChefMeal.Settled) || Flag(food, PellenorChefMeal.Gift) ||
                !Player(eater)) return 0;
            uint cook = Cook(food);
            // Cook 0 means the meal was never stamped.
            if (cook == 0 || cook == eater.PersistID) return 0;
            if (Resident(vm, cook) && Resident(vm, eater.PersistID)) return 0;
            return Price(vm, Stars(food), PellenorChefMeal.Tier(food));
        }

        /// <summary>The actions that take a serving: anything starting with "Eat", and for group
        /// meals "Carry Serving".</summary>
        public static bool TakesServing(VMEntity food, string name)
        {
            name = (name ?? "").Trim();
            // Only the last path part is matched, so "a/b/Eat" is tested as "Eat".
            int cut = name.LastIndexOf('/');
            if (cut >= 0) name = name.Substring(cut + 1);
            if (name.StartsWith("Eat", StringComparison.OrdinalIgnoreCase)) return true;
            // "Carry Serving" - group meals only.
            return IsGroup(food) && name.StartsWith("Carry Serving", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Fridge: a refrigerator model, or anything with "Serve Meal" / "Have A Snack".
        /// Grills, bbqs, buffets and vending machines are never fridges.</summary>
        public static bool IsFridge(VMEntity e)
        {
            if (!(e is VMGameObject) || PellenorChef.IsFood(e) || e.Object?.Resource?.MainIff == null) return false;
            string m = (((GameIffResource)e.Object.Resource).MainIff.Filename ?? "").ToLowerInvariant();
            // The exclusions are checked first, so they win over "fridge" in the file name.
            if (m.Contains("grill") || m.Contains("bbq") || m.Contains("buffet") || m.Contains("vend")) return false;
            return m.Contains("fridge") || PellenorChef.ByName(e, "Serve Meal") >= 0 ||
                PellenorChef.ByName(e, "Have A Snack") >= 0;
        }

        private static bool IsChef(VMAvatar a) => Player(a) && a.PellenorHasProf &&
            PellenorProfession.Has(a, PellenorChefMeal.ChefProf);

        // ---------------------------------------------------------------- cooking

        private static void NeedCrops(VM vm, VMEntity fridge, VMEntity made, VMAvatar chef)
        {
            // Reset first so that no earlier value caps stars in Stamp. 0 means no crop limit.
            made.SetAttribute(68, 0);
            if (PellenorChefMeal.Tier(made) == PellenorChefMeal.NotAMeal) return;
            if (!PellenorFarm.On(vm)) return;
            int star;
            int need = Need(vm, fridge, made, chef), stars = PellenorProfession.UsableStars(vm, chef, PellenorChefMeal.ChefProf);
            // The share of need drawn from the second stock (74), rounded up: need 3 at the
            // default 50 gives 2. It is 0 when FishOn is false.
            int want = PellenorFarm.FishOn(vm) ? (int)System.Math.Ceiling(need * System.Math.Max(0, T(vm, 117, 50)) / 100.0) : 0;
            PellenorFarm.Clamp(fridge);
            // Both stocks are checked before either is taken, so a short second stock never leaves
            // the first one partly drawn.
            if (PellenorFarm.CanTake(fridge, need, 70) &&
                (want <= 0 || PellenorFarm.CanTake(fridge, want, 74)))
            {
                PellenorFarm.TakeFood(fridge, need, stars, out star, 70);
                // Starting got at 4 lets the first stock's star decide when the second stock isn't
                // drawn.
                var got = 4;
                if (want > 0) PellenorFarm.TakeFood(fridge, want, stars, out got, 74);
                // Stored plus 1, which Stamp reads back.
                made.SetAttribute(68, (short)(System.Math.Min(star, got) + 1));
            }
            else made.SetAttribute(68, 9);
        }

        public static void Cooked(VMStackFrame context, ushort function)
        {
            try
            {
                // Only function 1 counts, and check threads are skipped because they only test an
                // action and must not stamp or charge.
                if (function != 1 || context.Thread.IsCheck || !On(context.VM)) return;
                if (!(context.Caller is VMAvatar chef)) return;
                VMEntity made = chef.GetSlot(0);
                if (made == null || !PellenorChef.IsFood(made)) return;
                // A multitile stove is judged by its base object.
                VMEntity st = (context.StackObject?.MultitileGroup?.BaseObject) ?? context.StackObject;
                if (!(IsChef(chef) && PellenorChef.IsStove(st))) return;
                VM vm = context.VM;
                Stamp(vm, made, chef);
                VMQueuedAction ac = chef.Thread?.ActiveAction;
                // Eating needs the stamp just written, so a chef already eating the single meal
                // they cooked is settled and boosted here.
                if (IsGroup(made) || ac == null || !ReferenceEquals(ac.Callee, made) || !TakesServing(made, ac.Name)) return;
                Eating(chef, ac, vm);
            }
            catch (Exception) { }
        }

        private static void Stamp(VM vm, VMEntity food, VMAvatar chef)
        {
            if (PellenorChefMeal.Tier(food) == PellenorChefMeal.NotAMeal) return;
            int earlier = food.GetAttribute(68);
            // 9 is what NeedCrops writes when stock is short. Such a meal keeps its cook and stars
            // as they were.
            if (earlier == 9) return;
            uint cook0 = PellenorChefMeal.Cook(food);
            // The pid is split into two 16-bit halves. Cook() reads each back through ushort so a
            // negative short can't spill into the high bits. Example: pid 0x00012345 gives lo
            // 0x2345 and hi 1.
            food.SetAttribute(PellenorChefMeal.CookLo, (short)(chef.PersistID & 0xFFFF));
            food.SetAttribute(PellenorChefMeal.CookHi, (short)(chef.PersistID >> 16));
            int startars = PellenorProfession.UsableStars(vm, chef, PellenorChefMeal.ChefProf);
            // Attribute 68 holds the crop star plus 1 (1..4), so the meal never gets more stars
            // than its produce. Example: 3 usable stars with 68 = 2 gives a 1-star meal.
            if (earlier > 0 && earlier <= 4) startars = System.Math.Min(startars, earlier - 1);
            // Stored plus 1 so that 0 keeps meaning "not a Chef meal"; Stars() takes the 1 back
            // off.
            food.SetAttribute(PellenorChefMeal.StarSlot, (short)(startars + 1));
            // A different cook's meal loses the old gift flag; the same cook re-stamping keeps it.
            if (cook0 != chef.PersistID) food.SetAttribute(PellenorChefMeal.FlagSlot, (short)(food.GetAttribute(PellenorChefMeal.FlagSlot) & unchecked((short)~PellenorChefMeal.Gift)));
        }

        // ---------------------------------------------------------------- pack creation

        public static void Created(VMStackFrame context, VMEntity source, VMEntity made)
        {
            try
            {
                // A source that yields itself would copy onto itself and be charged again.
                if (context.Thread.IsCheck || !On(context.VM) || made == null || ReferenceEquals(source, made) || !PellenorChef.IsFood(made)) return;
                VMEntity fridge = (source != null && IsFridge(source)) ? source : (IsFridge(context.Callee) ? context.Callee : null);
                if (fridge != null)
                {
                    if (context.Caller is VMAvatar a && IsChef(a))
                    {
                        // NeedCrops must run before Stamp, because Stamp reads the attribute 68
                        // that NeedCrops writes.
                        NeedCrops(context.VM, fridge, made, a);
                        // Flags are zeroed so a freshly plated meal starts unsettled, unboosted
                        // and paid.
                        Stamp(context.VM, made, a); made.SetAttribute(PellenorChefMeal.FlagSlot, 0);
                    }
                    return;
                }
                if (source == null || !IsChefMeal(source)) return;
                made.SetAttribute(PellenorChefMeal.CookLo, source.GetAttribute(PellenorChefMeal.CookLo));
                made.SetAttribute(PellenorChefMeal.CookHi, source.GetAttribute(PellenorChefMeal.CookHi));
                made.SetAttribute(PellenorChefMeal.StarSlot, source.GetAttribute(PellenorChefMeal.StarSlot));
                // A serving split off a Chef meal is created Settled because Taken below charges
                // for it now. Only the gift flag carries over.
                made.SetAttribute(PellenorChefMeal.FlagSlot, (short)(PellenorChefMeal.Settled | (source.GetAttribute(PellenorChefMeal.FlagSlot) & PellenorChefMeal.Gift)));
                Taken(context.VM, source, context.Caller as VMAvatar);
            }
            catch (Exception) { }
        }

        // ---------------------------------------------------------------- taken / eaten

        /// <summary>A serving has been taken: the eater pays the chef (if the meal is priced for
        /// them) and the chef is credited with a customer.</summary>
        public static void Taken(VM vm, VMEntity food, VMAvatar eater)
        {
            // The guards below repeat PriceFor's cook and resident rules so that CreditCustomer
            // runs only for outsiders. That includes unpriced servings such as gifts.
            int price = PriceFor(vm, food, eater);
            uint cook = Cook(food);
            if (!Player(eater) || cook == 0 || cook == eater.PersistID) return;
            if (Resident(vm, cook) && Resident(vm, eater.PersistID)) return;    // resident to resident: never
            VMAvatar chefPlayer = vm.GetAvatarByPersist(cook);

            if (price > 0)
            {
                var link = vm.GlobalLink;
                if (link != null)
                {
                    uint eaterId = eater.PersistID, chef = cook;
                    int stars = PellenorChefMeal.Stars(food);
                    link.PerformTransaction(vm, false, eaterId, chef, price, 2,
                        (ok, res, fromId, toId, amt, auxData) =>
                        {
                            if (!ok) Console.WriteLine("Pellenor chef meal: " + eaterId + " could not pay $"
                                + price + " to chef " + chef + " (" + stars + " stars), served free");
                        });
                }
                // Headlines show at once, whatever the transaction result; a failed payment is
                // only logged.
                eater.ShowMoneyHeadline(-price);
                chefPlayer?.ShowMoneyHeadline(price);
            }
            PellenorProfession.CreditCustomer(vm, cook, eater, PellenorChefMeal.ChefProf);
        }

        /// <summary>A player eats a plated Chef meal: the serving is settled and paid once
        /// (flag Settled), and the meal's boost is fed once (flag Boosted).</summary>
        public static void Eating(VMEntity who, VMQueuedAction action, VM vm)
        {
            try
            {
                if (!(who is VMAvatar a) || !(action != null && action.Callee is VMEntity food)) return;
                if (!(On(vm) && Player(a) && IsChefMeal(food) && !IsGroup(food))) return;
                var chunk = (IffChunk)action.ActionRoutine?.Chunk;
                string label = chunk?.ChunkLabel ?? "";
                // Falls back on the routine's chunk label for eat actions named otherwise.
                if (!TakesServing(food, action.Name) && label.IndexOf("Eat", StringComparison.OrdinalIgnoreCase) < 0) return;

                if (!Flag(food, PellenorChefMeal.Settled))
                {
                    // Settled is set once paid (the price of a settled serving is 0), so a later
                    // call for the same meal never charges again. Boosted works the same way for
                    // the boost.
                    Taken(vm, food, a);
                    SetFlag(food, PellenorChefMeal.Settled);
                }
                if (!Flag(food, PellenorChefMeal.Boosted))
                {
                    SetFlag(food, PellenorChefMeal.Boosted);
                    PellenorBoost.Feed(vm, a, 0, 3, PellenorChefMeal.Stars(food), PellenorChefMeal.BoostMinutes(vm, food));
                }
            }
            catch (Exception) { /* a missed eat-pay must never take HumanEat down */ }
        }
        /// <summary>Veto for taking a serving of a paid Chef meal: always on auto, otherwise when
        /// the avatar's budget can't cover the price.</summary>
        public static bool Refuse(VM vm, VMEntity who, VMQueuedAction action, bool auto)
        {
            try
            {
                if (!(action != null && action.Callee is VMEntity food && IsChefMeal(food) && TakesServing(food, action.Name))) return false;
                int price = PriceFor(vm, food, who as VMAvatar);
                if (price <= 0) return false;
                // An autonomous action never takes a priced serving.
                if (auto) return true;
                VMBudget budget = (who as VMAvatar)?.TSOState?.Budget;
                // A budget exactly equal to the price is enough.
                return budget != null && (long)budget.Value < price;
            }
            catch (Exception) { return false; }
        }

        // ---------------------------------------------------------------- pie labels

        /// <summary>Appends the price the action will charge to a paying caller to the serving
        /// actions' pie names.</summary>
        public static void PieNames(VM vm, VMEntity food, VMEntity caller, List<VMPieMenuInteraction> pie)
        {
            try
            {
                if (pie == null || pie.Count == 0 || !IsChefMeal(food)) return;
                int price = PriceFor(vm, food, caller as VMAvatar);
                if (price <= 0) return;
                foreach (VMPieMenuInteraction p in pie)
                {
                    if (p == null || p.Global) continue;
                    if (!TakesServing(food, p.Name)) continue;
                    // An entry already showing a price is not labelled twice.
                    if ((p.Name ?? "").IndexOf('$') >= 0) continue;
                    p.Name = p.Name + " ($" + price + ")";
                }
            }
            catch (Exception) { }
        }
        #region Sim hovers
        public static string Hover(VM vm, VMEntity food, VMAvatar me)
        {
            try
            {
                if (!On(vm) || !IsChefMeal(food)) return null;
                VMAvatar chef = vm.GetAvatarByPersist(PellenorChefMeal.Cook(food));
                int st = PellenorChefMeal.Stars(food);
                string LineOne = (chef != null ? "Chef " + chef.Name + "'s meal" : "Chef's meal") + (st > 0 ? " " + new string('★', st) : "");
                // A settled or emptied meal shows no price.
                if (Flag(food, PellenorChefMeal.Settled) || !HasServings(food)) return LineOne;
                if (Flag(food, PellenorChefMeal.Gift)) return LineOne + " - a gift";
                int price = PriceFor(vm, food, me);
                return price > 0 ? LineOne + " - $" + price : LineOne;
            }
            catch (Exception) { return null; }
        }

        public static VMPieMenuInteraction GiftEntry(VM vm, VMEntity food, VMAvatar me)
        {
            try
            {
                if (!On(vm) || me == null || !IsChefMeal(food) || me.PersistID == 0 ||
                    PellenorChefMeal.Cook(food) != me.PersistID || !HasServings(food)) return null;
                return new VMPieMenuInteraction
                {
                    Name = Flag(food, PellenorChefMeal.Gift) ? "Make it Paid" : "Make it a Gift",
                    ID = 255,
                    Param0 = PellenorChefMeal.GiftParam,
                    Callee = food,
                    Global = false
                };
            }
            catch (Exception) { return null; }
        }

        /// <summary>One flag, set or cleared, nothing else: a gift keeps its servings and its
        /// stars, it just stops charging. Only the cook may change it.</summary>
        public static bool SetGift(VM vm, VMAvatar caller, VMEntity food, bool gift)
        {
            if (!On(vm) || caller == null || caller.PersistID == 0 || food == null || food.Dead ||
                !IsChefMeal(food) || PellenorChefMeal.Cook(food) != caller.PersistID) return false;
            short f = food.GetAttribute(PellenorChefMeal.FlagSlot);
            food.SetAttribute(PellenorChefMeal.FlagSlot, (short)(gift ? f | PellenorChefMeal.Gift : f & ~PellenorChefMeal.Gift));
            return true;
        }
        #endregion

    }
    public class VMNetPellenorChefMealCmd : CYVEFEN.SimAntics.NetPlay.Model.VMNetCommandBodyAbstract
    {
        public short ObjectID;
        public bool Gift;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            try { return PellenorChefMeal.SetGift(vm, caller, vm.GetObjectById(ObjectID), Gift); }
            catch (Exception) { return false; }
        }

        // sender must be the cook of a live Chef meal
        public override bool Verify(VM vm, VMAvatar caller)
        {
            // Execute goes through SetGift, which checks the switch and the cook again when the
            // command runs.
            if (caller == null || vm.TS1 || caller.PersistID == 0) return false;
            var food = vm.GetObjectById(ObjectID);
            return food != null && !food.Dead && PellenorChefMeal.IsChefMeal(food) &&
                PellenorChefMeal.Cook(food) == caller.PersistID;
        }

        public override void SerializeInto(System.IO.BinaryWriter writer)
        {
            base.SerializeInto(writer); writer.Write(ObjectID); writer.Write(Gift);
        }
        /// <summary>
        /// Must read in the order SerializeInto writes: base fields, then Int16 ObjectID, then bool
        /// Gift.
        /// </summary>
        public override void Deserialize(System.IO.BinaryReader reader)
        {
            base.Deserialize(reader); ObjectID = reader.ReadInt16(); Gift = reader.ReadBoolean();
        }
    }

    /// <summary>Crop stock kept in batches by star and age: each star's count plus its servings
    /// per age (0 fresh .. 3), aged against the day of the last sync; market prices fall off
    /// with the number already sold.</summary>
    public static class PellenorCropBatch
    {
        // attributes 9..25. 9 = the day of the last sync; 10..25 = the four stars' batches,
        // per AGE (0 fresh, 1 one day back, 2 two, 3 three).
        public static int SpoilDays => System.Math.Max(0, System.Math.Min(3,
            (int)PellenorBillRules.F("garden.spoil.days", 3f)));
        /// <summary>
        /// A batch sits at AttrBatch + star*Ages + age, from star 0 age 0 at 10 to star 3 age 3 at
        /// 25. Indices 0..3 hold each star's count.
        /// </summary>
        public const int AttrDay = 9, AttrBatch = 10, Ages = 4, Stars = 4, AttrEnd = 26;
        /// <summary>
        /// Kept at 1 or more, matching Unit's own guard against dividing by 0.
        /// </summary>
        public static int MarketFull => System.Math.Max(1, (int)PellenorBillRules.F("garden.market.full", 1000f));
        public static int MarketMin => System.Math.Max(0, System.Math.Min(100, (int)PellenorBillRules.F("garden.market.min", 50f)));

        public static double Unit(int floor, int i, int full, int min)
        {
            // The percent falls linearly from 100 to min over full sales, then stays at min.
            // Example: floor 10, full 1000, min 50, i 500 gives 75%, so 7.5.
            double p = System.Math.Max(min, 100.0 - (100.0 - min) * i / System.Math.Max(1, full));
            return floor * p / 100.0;
        }

        public static int Pay(int floor, int sold, int n, int full, int min)
        {
            // Each unit is priced at its own sale index and the total is rounded once. Example:
            // floor 10, sold 0, n 2, full 1000, min 50 gives 10 + 9.995, which rounds to 20.
            double sum = 0; for (int i = 0; i < n; i++) sum += Unit(floor, sold + i, full, min);
            return (int)System.Math.Round(sum, System.MidpointRounding.AwayFromZero);
        }

        private static void Fit(List<int> a)
        {
            while (a.Count < AttrEnd) a.Add(0);
        }

        public static int Batch(System.Collections.Generic.IList<int> a, int star, int age)
        {
            int i = AttrBatch + star * Ages + age;
            return (a != null && i < a.Count) ? System.Math.Max(0, a[i]) : 0;
        }

        public static int BatchSum(System.Collections.Generic.IList<int> a, int star)
        {
            int s = 0; for (int g = 0; g < Ages; g++) s += Batch(a, star, g);
            return s;
        }

        private static int Count(List<int> a, int star) { return a.Count > star ? System.Math.Max(0, a[star]) : 0; }

        /// <summary>Bring the stock to today: batches age by the days since the last sync, those
        /// past spoilDays are dropped from the star's count. Stock the batches don't cover goes
        /// to addAge; batches beyond the count are trimmed from the stalest. Returns the number
        /// of servings lost to spoilage.</summary>
        public static int Sync(List<int> a, int today, int spoilDays, int addAge = 0)
        {
            Fit(a);
            spoilDays = System.Math.Max(0, System.Math.Min(3, spoilDays));
            addAge = System.Math.Max(0, System.Math.Min(spoilDays, addAge));
            // Days since the last sync. It is 0 when no day was ever recorded, and a clock that
            // went back ages nothing.
            int ds = a[AttrDay] > 0 ? System.Math.Max(0, today - a[AttrDay]) : 0;
            int lost = 0;
            for (int star = 0; star < Stars; star++)
            {
                int[] nb = new int[Ages];
                int spill = 0;
                for (int age = 0; age < Ages; age++)
                {
                    int c = Batch(a, star, age);
                    if (c <= 0) continue;
                    int na = age + ds;
                    // Each batch moves ds ages older. Past spoilDays it spills and is dropped from
                    // the star's count. Example: spoilDays 3, ds 2: a batch of age 2 lands at 4
                    // and spills, while one of age 0 becomes age 2.
                    if (na <= spoilDays) nb[na] += c; else spill += c;
                }
                int cur = System.Math.Max(0, a[star]);
                int keep = System.Math.Max(0, cur - spill);
                // Spoilage is capped by the stored count, so batches larger than the count never
                // report more loss than there was stock.
                lost += System.Math.Min(spill, System.Math.Max(0, a[star]));
                int sum = nb[0] + nb[1] + nb[2] + nb[3];
                // The count rules: stock the batches don't cover is put at addAge, and batches
                // beyond the count are trimmed starting at the stalest age.
                if (keep > sum) nb[addAge] += keep - sum;
                else if (keep < sum)                    // take from the stalest
                {
                    int need = sum - keep;
                    // Starts at spoilDays because no batch above it survives the shift.
                    for (int j = spoilDays; j >= 0 && need > 0; j--)
                    {
                        int t = System.Math.Min(nb[j], need);
                        nb[j] -= t;
                        need -= t;
                    }
                }
                a[star] = keep;
                for (int age = 0; age < Ages; age++) a[AttrBatch + star * Ages + age] = nb[age];
            }
            a[AttrDay] = today;
            return lost;
        }

        /// <summary>The n oldest servings' average day from the batch ages (today if nothing
        /// is stocked).</summary>
        public static int AvgDayOfOldest(System.Collections.Generic.IList<int> a, int star, int n, int today)
        {
            // n below 1 gives 0, not today.
            if (n < 1) return 0;
            int need = n, taken = 0;
            long days = 0;
            // Walks from the stalest age down. Example: age 3 = 1 and age 1 = 3 with n 2 gives (3
            // + 1) / 2 = 2, so today − 2. Fewer servings than n are averaged over those present.
            for (int age = Ages - 1; age >= 0 && need > 0; age--)
            {
                int t = System.Math.Min(Batch(a, star, age), need);
                taken += t; days += (long)t * age; need -= t;
            }
            return taken <= 0 ? today : today - (int)System.Math.Round((double)days / taken, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>The count-weighted day of old stock plus n new servings of newDay.</summary>
        public static int StockDay(int old, int oldDay, int n, int newDay)
        {
            if (n <= 0) return oldDay;
            // A day of 0 or less counts as no old stock. Example: 4 at day 10 plus 2 at day 13
            // gives 66 / 6 = 11.
            if (old <= 0 || oldDay <= 0) return newDay;
            return (int)System.Math.Round(((long)old * oldDay + (long)n * newDay) /
                (double)(old + n), System.MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Day 0 is unset, so it never counts as spoiled.
        /// </summary>
        public static bool Spoiled(int day, int today, int spoilDays) { return day > 0 && today - day > System.Math.Max(0, System.Math.Min(3, spoilDays)); }
        public static int AgeOf(int day, int today, int spoilDays)
        {
            // Age is clamped to min(3, spoilDays), matching the highest batch Sync keeps.
            return day <= 0 ? 0 : System.Math.Max(0, System.Math.Min(System.Math.Min(3, spoilDays), today - day));
        }
    }
}
