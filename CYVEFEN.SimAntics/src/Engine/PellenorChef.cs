/*
 * Classifies lot objects as stoves, serving surfaces, food, fridges and buffets, mostly by the
 * lowercase filename of each object's main IFF and partly by entry point checks. A stove stores
 * its link to a surface in attributes 43 to 45 through SetSurface, and Surface reads that link
 * back. Staffed keeps a per-VM cache, refreshed once per clock tick, of whether any live staff
 * avatar is posted to a bin or to a stove. Find chooses a chef's next job in fixed priority, and
 * Still rechecks a chosen target. The frame-based hooks return null, false or the input unchanged
 * when anything throws.
 */
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Primitives;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CYVEFEN.SimAntics.Engine
{
    public static class PellenorChef
    {
        public const string ChefJobs = "Chef";
        /// <summary>
        /// Attribute index on the stove that holds the linked surface's ObjectID; SetSurface also
        /// uses attributes 44 and 45 for the low and high halves of the surface's persist ID.
        /// </summary>
        public const int SurfaceSlot = 43;
        /// <summary>
        /// When a fridge's attribute 5 is below LowFridge, Ready raises it to FullFridge.
        /// </summary>
        public const short FullFridge = 500;
        public const short LowFridge = 200;
        /// <summary>
        /// Indexes into EntryPoints: a nonzero action at ServeEntry marks a surface tile, and a
        /// nonzero action at CookEntry can mark a stove.
        /// </summary>
        public const int ServeEntry = 14;
        public const int CookEntry = 19;
        /// <summary>
        /// Job kinds produced by Find and Still; Still returns -1 instead when a target no longer
        /// needs work.
        /// </summary>
        public const byte KindClean = 0;
        public const byte KindCook = 1;

        /// <summary>
        /// IsFood results keyed by object GUID and shared by every VM; each access locks the
        /// dictionary itself.
        /// </summary>
        private static Dictionary<uint, bool> FoodKinds = new Dictionary<uint, bool>();

        /// <summary>
        /// Strips any directory from the lowercased filename, so "Objects/StoveGas.iff" becomes
        /// "stovegas.iff"; a missing object or resource gives "", and every name test on it fails.
        /// </summary>
        private static string File(VMEntity e)
        {
            var name = (e?.Object?.Resource?.MainIff?.Filename ?? "").ToLowerInvariant();
            int slash = name.LastIndexOfAny(new[] { '/', '\\' });
            if (slash >= 0) name = name.Substring(slash + 1);
            return name;
        }

        /// <summary>
        /// True only when the entity has more than entry entry points and that slot's action
        /// function is nonzero.
        /// </summary>
        private static bool HasEntry(VMEntity e, int entry)
        {
            return e != null && e.EntryPoints != null && e.EntryPoints.Length > entry
                && e.EntryPoints[entry].ActionFunction != 0;
        }

        /// <summary>
        /// Name rules are checked before entry points: "stove" accepts, while "grill", "bbq" or a
        /// "food" or "fridge" prefix rejects. A CookEntry action decides only when no name rule
        /// applies, and avatars are rejected outright.
        /// </summary>
        public static bool IsStove(VMEntity e)
        {
            try
            {
                if (!(e is VMGameObject)) return false;
                var f = File(e);
                if (f.Contains("stove")) return true;
                if (f.Contains("grill") || f.Contains("bbq") ||
                    f.StartsWith("food") || f.StartsWith("fridge")) return false;
                return HasEntry(e, CookEntry);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// A ServeEntry action on any tile of the multitile group makes every tile of that group a
        /// surface.
        /// </summary>
        public static bool IsSurface(VMEntity e)
        {
            if (!(e is VMGameObject) || e.MultitileGroup == null) return false;
            return e.MultitileGroup.Objects.Any(o => HasEntry(o, ServeEntry));
        }

        /// <summary>
        /// Computed once per GUID: a "food" filename prefix or a routine 0x1062 labelled "leave
        /// plate?" marks food, and a lookup that throws is cached as false.
        /// </summary>
        public static bool IsFood(VMEntity e)
        {
            if (!(e is VMGameObject) || e.Object?.OBJ == null) return false;
            var guid = e.Object.OBJ.GUID;
            lock (FoodKinds) if (FoodKinds.TryGetValue(guid, out var cached)) return cached;

            bool food;
            try
            {
                food = File(e).StartsWith("food") || e.Object.Resource?.Get<BHAV>(0x1062)?.ChunkLabel == "leave plate?";
            }
            catch (Exception) { food = false; }
            lock (FoodKinds) FoodKinds[guid] = food;
            return food;
        }

        /// <summary>
        /// Only live, in-world food that no avatar holds can qualify; it is dirty when it has no
        /// container or its DirtyLevel is at least 800, so a plate on a counter at 750 is skipped.
        /// </summary>
        public static bool DirtyPlate(VMEntity e)
        {
            if (!IsFood(e) || e.Dead || e.Position == LotTilePos.OUT_OF_WORLD || e.Container is VMAvatar) return false;
            return e.Container == null || e.GetValue(VMStackObjectVariable.DirtyLevel) >= 800;
        }

        /// <summary>
        /// Staff exist only on TSO community lots, and elsewhere both outputs stay false. The
        /// entity scan runs at most once per clock tick per VM, and later calls in the same tick
        /// reuse the cached flags under the entry's lock.
        /// </summary>
        public static void Staffed(VM vm, out bool maid, out bool chef)
        {
            chef = maid = false;
            if (vm.TS1 || vm.TSOState == null || !vm.TSOState.CommunityLot) return;
            var n = Now.GetOrCreateValue(vm);
            lock (n)
            {
                if (n.Tick != vm.Context.Clock.Ticks)
                {
                    bool m = false, c = false;
                    foreach (var e in vm.Entities)
                        if (e is VMAvatar a && !a.Dead && PellenorStaff.IsStaff(a))
                        {
                            // The avatar's post decides its role: a bin post counts as a maid and
                            // a stove post counts as a chef, with the bin test checked first.
                            var p = vm.GetObjectById(a.PellenorStaffOf);
                            if (PellenorMaid.IsBin(p)) m = true;
                            else if (IsStove(p)) c = true;
                        }
                    // The tick is written together with the flags inside the lock, so a reader
                    // never pairs flags with another tick.
                    n.Maid = m; n.Chef = c; n.Tick = vm.Context.Clock.Ticks;
                }
                maid = n.Maid; chef = n.Chef;
            }
        }

        public static bool ChefOnLot(VM vm)
        {
            Staffed(vm, out _, out var c);
            return c;
        }

        /// <summary>
        /// A fridge needs both a "Serve Meal" interaction and "fridge" in its filename.
        /// </summary>
        private static bool IsFridge(VMEntity e)
        { return e is VMGameObject && ByName(e, "Serve Meal") >= 0 && File(e).Contains("fridge"); }

        /// <summary>
        /// Returns the TTA index of the first interaction whose trimmed name ends with end,
        /// ignoring case, or -1 if none does. Because the match is a suffix match, "Fill" matches
        /// both "Fill" and "Refill".
        /// </summary>
        public static int ByName(VMEntity e, string end)
        {
            if (e?.TreeTable == null || e.TreeTableStrings == null) return -1;
            foreach (var i in e.TreeTable.Interactions)
                if ((e.TreeTableStrings.GetString((int)i.TTAIndex) ?? "").Trim()
                    .EndsWith(end, StringComparison.OrdinalIgnoreCase)) return (int)i.TTAIndex;
            return -1;
        }

        /// <summary>
        /// Null clears all three link attributes. Otherwise the link targets the group's base
        /// object: its ObjectID goes in SurfaceSlot, and its persist ID is split into the low 16
        /// bits in 44 and the high 16 bits in 45, so 0x00012345 stores 0x2345 and 0x0001.
        /// </summary>
        public static void SetSurface(VMEntity stove, VMEntity surface)
        {
            if (surface == null)
            {
                stove.SetAttribute(SurfaceSlot, 0);
                stove.SetAttribute(44, 0);
                stove.SetAttribute(45, 0);
                return;
            }
            var b = surface.MultitileGroup.BaseObject ?? surface;
            stove.SetAttribute(SurfaceSlot, b.ObjectID);
            stove.SetAttribute(44, (short)(b.PersistID & 0xFFFF));
            stove.SetAttribute(45, (short)(b.PersistID >> 16));
        }

        /// <summary>
        /// Looks the surface up first by the persist ID rebuilt from 44 and 45, then falls back to
        /// the ObjectID in SurfaceSlot. The result is dropped unless it is alive, in the world and
        /// still a surface, and it is returned as its group's base object.
        /// </summary>
        public static VMEntity Surface(VM vm, VMEntity stove)
        {
            if (stove == null) return null;
            // Each half is cast through ushort, so a stored -1 becomes 0xFFFF instead of
            // sign-extending into the high bits.
            uint p = (ushort)stove.GetAttribute(44)
                   | ((uint)(ushort)stove.GetAttribute(45) << 16);
            VMEntity e = null;
            if (p != 0)
                e = vm.Entities.FirstOrDefault(o => o.PersistID == p && o is VMGameObject);
            if (e == null)
            {
                short id = stove.GetAttribute(SurfaceSlot);
                if (id > 0) e = vm.GetObjectById(id);
            }
            if (e == null || e.Dead || e.Position == LotTilePos.OUT_OF_WORLD || !IsSurface(e)) return null;
            return e.MultitileGroup.BaseObject ?? e;
        }

        public static VMEntity PostOf(VM vm, VMEntity sim)
        {
            // A chef's post is the stove named by PellenorStaffOf, so staff posted to anything
            // else get null.
            if (!(sim is VMAvatar a) || !PellenorStaff.IsStaff(a)) return null;
            var s = vm.GetObjectById(a.PellenorStaffOf);
            if (!IsStove(s)) return null;
            return s;
        }

        /// <summary>
        /// Returns the caller's stove group for function 1 and its linked surface group for
        /// function 10. It returns null for any other function, for a caller that is not chef
        /// staff, or on error.
        /// </summary>
        public static VMMultitileGroup Steer(VMStackFrame context, ushort function)
        {
            try
            {
                if (function != 10 && function != 1) return null;
                var s = PostOf(context.VM, context.Caller);
                if (s == null) return null;
                if (function == 1) return s.MultitileGroup;
                return Surface(context.VM, s)?.MultitileGroup;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// True when the caller is staff, or when the caller or stack object is a stove for which
        /// PellenorStaff.HasLook holds.
        /// </summary>
        public static bool NoFire(VMStackFrame context)
        {
            try
            {
                if (PellenorStaff.IsStaff(context.Caller)) return true;
                foreach (var o in new[] { context.Caller, context.StackObject })
                {
                    // A stove tile is resolved to its group's base object before the stove and
                    // HasLook tests.
                    var s = o?.MultitileGroup?.BaseObject ?? o;
                    if (s != null && IsStove(s) && PellenorStaff.HasLook(s)) return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        public static void Ready(VMAvatar chef, VMEntity fridge)
        {
            // Raises CookingSkill to at least 1000; the fridge top-up below acts on the fridge's
            // base object and only when its value is under 200.
            if (chef.GetPersonData(VMPersonDataVariable.CookingSkill) < 1000)
                chef.SetPersonData(VMPersonDataVariable.CookingSkill, 1000);
            var f = fridge?.MultitileGroup?.BaseObject ?? fridge;
            if (f != null && f.GetAttribute(5) < LowFridge) f.SetAttribute(5, FullFridge);
        }

        public static bool IsBuffet(VMEntity e)
        { return e is VMGameObject && File(e).Contains("buffet"); }

        /// <summary>
        /// True only on a TSO community lot, for one of the two listed transfer types, when an
        /// avatar acts on a buffet as stack object.
        /// </summary>
        public static bool FreeBuffet(VMStackFrame context, VMTransferFundsType type)
        {
            try
            {
                if (context.VM.TS1 || context.VM.TSOState == null || !context.VM.TSOState.CommunityLot) return false;
                if (type != VMTransferFundsType.FromMeToStackObject && type != VMTransferFundsType.MeToMaxis) return false;
                return IsBuffet(context.StackObject) && context.Caller is VMAvatar;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Same lot and avatar test as FreeBuffet, but it matches a buffet as either callee or
        /// stack object.
        /// </summary>
        public static bool QuietBuffet(VMStackFrame context)
        {
            try
            {
                if (context.VM.TS1 || context.VM.TSOState == null ||
                    !context.VM.TSOState.CommunityLot || !(context.Caller is VMAvatar))
                    return false;
                return IsBuffet(context.Callee) || IsBuffet(context.StackObject);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Removes a trailing price such as "$10" or "$ -25", so "Eat Meal $10" becomes "Eat Meal".
        /// Names on other lots or on other objects pass through unchanged.
        /// </summary>
        public static string BuffetName(VMStackFrame context, string name)
        {
            try
            {
                if (name == null || context.VM.TS1 || context.VM.TSOState == null ||
                    !context.VM.TSOState.CommunityLot) return name;
                if (!IsBuffet(context.Callee) && !IsBuffet(context.StackObject)) return name;
                return System.Text.RegularExpressions.Regex.Replace(name, @"\s*\$\s*-?\d+\s*$", "");
            }
            catch (Exception) { return name; }
        }

        /// <summary>
        /// Counts food as on the surface when its container belongs to the surface's multitile
        /// group, so items on any tile of a long counter are included.
        /// </summary>
        private static IEnumerable<VMEntity> FoodOn(VM vm, VMEntity surface)
        {
            var g = surface.MultitileGroup;
            return vm.Entities.Where(e => IsFood(e) && !e.Dead && e.Container != null
                && e.Container.MultitileGroup == g);
        }

        /// <summary>
        /// The surface still has food when any item on it has attribute 2 above zero.
        /// </summary>
        private static bool FoodLeft(VM vm, VMEntity surface)
        {
            return FoodOn(vm, surface).Any(e => e.GetAttribute(2) > 0);
        }

        /// <summary>
        /// Asks each serving tile whether it can take a meal. Without a check routine, an empty
        /// slot 0 means room; with one, the routine is run for the chef, and RETURN_TRUE or an
        /// unresolvable routine means room.
        /// </summary>
        private static bool Room(VM vm, VMAvatar chef, VMEntity surface)
        {
            foreach (var o in surface.MultitileGroup.Objects)
            {
                if (!HasEntry(o, ServeEntry)) continue;
                var ep = o.EntryPoints[ServeEntry];
                if (ep.ConditionFunction == 0)
                {
                    if (o.GetSlot(0) == null) return true;
                    continue;
                }
                var cr = o.GetRoutineWithOwner(ep.ConditionFunction, vm.Context);
                if (cr == null) return true;
                // Running the check writes to the chef thread's temp registers and TempXL and to
                // the VM random seed. They are copied here and restored in finally, so the probe
                // leaves that state as it found it.
                var thread = chef.Thread;
                short[] tr = (short[])thread.TempRegisters.Clone();
                int[] tx = (int[])thread.TempXL.Clone();
                ulong seed = vm.Context.RandomSeed;
                try
                {
                    var frame = new VMStackFrame
                    {
                        Caller = chef,
                        Callee = o,
                        CodeOwner = cr.owner,
                        StackObject = o,
                        Routine = cr.routine,
                        Args = new short[4],
                    };
                    if (VMThread.EvaluateCheck(vm.Context, chef, frame, null, new List<VMPieMenuInteraction>())
                        == VMPrimitiveExitCode.RETURN_TRUE) return true;
                }
                catch (Exception) { }
                finally
                {
                    Array.Copy(tr, thread.TempRegisters, tr.Length);
                    Array.Copy(tx, thread.TempXL, tx.Length);
                    vm.Context.RandomSeed = seed;
                }
            }
            return false;
        }

        /// <summary>
        /// True for a buffet whose parts object, identified by attribute 2 or by the buffet itself
        /// when that is not positive, has attribute 0 equal to zero.
        /// </summary>
        private static bool PartsCount(VM vm, VMEntity e)
        {
            if (!(e is VMGameObject) || !File(e).StartsWith("buffet")) return false;
            var parts = e.GetAttribute(2) > 0
                ? vm.GetObjectById(e.GetAttribute(2))
                : null;
            return (parts ?? e).GetAttribute(0) == 0;
        }

        /// <summary>
        /// Priority: first the nearest buffet needing parts whose "Fill" action is free, unused and
        /// accepted by PellenorMaid.Passes. Next, if the linked surface is empty and has room, the
        /// nearest free base-object fridge for cooking. Last, the nearest free dirty plate with
        /// "Clean Up". free lets the caller exclude targets, and equal distances go to the lower
        /// ObjectID.
        /// </summary>
        public static bool Find(VM vm, VMAvatar chef, VMEntity stove,
            Func<VMEntity, bool> free, out VMEntity target, out int interaction, out byte kind)
        {
            target = null; interaction = -1; kind = KindClean;
            var surface = Surface(vm, stove);

            foreach (var t in vm.Entities.Where(
                         e => e is VMGameObject && !e.Dead && e.Position != LotTilePos.OUT_OF_WORLD && PartsCount(vm, e))
                     .OrderBy(e => Dist(stove, e)).ThenBy(e => e.ObjectID))
            {
                int ix = ByName(t, "Fill");
                if (ix < 0 || !free(t) || t.IsInUse(vm.Context, true)) continue;
                if (!PellenorMaid.Passes(vm, chef, t.GetAction(ix, chef, vm.Context, false))) continue;
                target = t; interaction = ix;
                return true;
            }

            if (surface != null && !FoodLeft(vm, surface) && Room(vm, chef, surface))
            {
                foreach (var f in vm.Entities.Where(
                                e => (e.MultitileGroup?.BaseObject ?? e) == e && !e.Dead
                                     && e.Position != LotTilePos.OUT_OF_WORLD && IsFridge(e))
                             .OrderBy(e => Dist(stove, e)).ThenBy(e => e.ObjectID))
                {
                    if (!free(f) || f.IsInUse(vm.Context, true)) continue;
                    target = f; interaction = ByName(f, "Serve Meal"); kind = KindCook;
                    return true;
                }
            }

            foreach (var p in vm.Entities.Where(DirtyPlate).OrderBy(e => Dist(stove, e)).ThenBy(e => e.ObjectID))
            {
                if (!free(p) || p.IsInUse(vm.Context, true)) continue;
                int ix = ByName(p, "Clean Up");
                if (ix < 0) continue;
                target = p; interaction = ix;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rechecks a target from Find: KindClean while a plate stays dirty or a buffet still needs
        /// parts, KindCook while the fridge's linked surface exists and is empty, otherwise -1.
        /// Room on the surface is not tested here.
        /// </summary>
        public static int Still(VM vm, VMAvatar chef, VMEntity stove, VMEntity t)
        {
            if (t == null || t.Dead) return -1;
            if (IsFood(t))
                return DirtyPlate(t) ? KindClean : -1;
            if (PartsCount(vm, t)) return KindClean;
            if (IsFridge(t))
            {
                var surface = Surface(vm, stove);
                return surface == null || FoodLeft(vm, surface) ? -1 : KindCook;
            }
            return -1;
        }

        /// <summary>
        /// Squared distance, with each floor of difference weighted as 128, so two objects one
        /// floor apart at the same x and y score 16384.
        /// </summary>
        private static int Dist(VMEntity a, VMEntity b)
        {
            int x = a.Position.x - b.Position.x, y = a.Position.y - b.Position.y;
            int z = (a.Position.Level - b.Position.Level) * 16 * 8;
            return x * x + y * y + z * z;
        }

        /// <summary>
        /// Staffed's flags for one VM and the clock tick they were computed on.
        /// </summary>
        private class StaffNow
        {
            public bool Maid;
            public bool Chef;
            public long Tick = -1;
        }

        /// <summary>
        /// Keyed weakly, so an entry does not keep its VM alive.
        /// </summary>
        private static ConditionalWeakTable<VM, StaffNow> Now = new ConditionalWeakTable<VM, StaffNow>();
    }
}
