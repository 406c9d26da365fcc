using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using CYVEFEN.Content;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// Objects standing on raised surfaces: finding the surface under an item, telling decor apart,
    /// testing slots for cover and carrying riders along when their surface moves or turns.
    /// </summary>
    public static class PellenorDecor
    {
        /// <summary>Tuning index of the lift from which a surface counts as raised.</summary>
        public const int TuneRaised = 24;
        /// <summary>How far an item's lift may differ from a surface's top and still stand on it.</summary>
        public const int Near = 40;
        /// <summary>Tuning index of the cover radius.</summary>
        public const int TuneCover = 26;

        /// <summary>The lift from which a surface counts as raised: the tuned value capped at 1400, or 80 by default.</summary>
        public static short RaisedFrom(VM vm)
        {
            // A null VM or tuning store, or a missing entry, reads as 0 here, which picks the
            // default of 80 below.
            float? a = vm == null ? (float?)null : vm.Tuning?.GetTuning("pellenor", 0, TuneRaised);
            // A tuned 2000 becomes 1400; a tuned 0 or a negative value gives 80. A tuned 0.5
            // passes the test but truncates to 0 in the cast.
            return (short)(a.GetValueOrDefault() > 0f ? Math.Min(a.GetValueOrDefault(), 1400f) : 80f);
        }

        public static bool IsSurfaceKind(VMEntity s)
        {
            var e = s?.EntryPoints;
            // Checks the length first so that entry point 20 can be read. The kind counts if
            // either its action or its condition function is set.
            return e != null && e.Length > 20 && (e[20].ActionFunction != 0 || e[20].ConditionFunction != 0);
        }

        /// <summary>
        /// Only objects standing on the floor count, not ones held in a container. The PellenorLift
        /// &gt; 0 test keeps unlifted objects out even when a tiny tuned value truncates the
        /// threshold to 0.
        /// </summary>
        public static bool IsRaisedSurface(VM vm, VMEntity s)
            => s is VMGameObject && s.PellenorLift > 0 && s.Container == null && s.PellenorLift >= RaisedFrom(vm) && IsSurfaceKind(s);

        /// <summary>A drawn-up object's true TOP: its base plus its lift. 0 when it has no base height.</summary>
        public static short TopOf(VMEntity s)
        {
            // Base 30 plus lift 50 gives a top of 80. With no positive base the result is 0, which
            // every caller treats as "no top".
            var b = VMContext.PellenorLiftOf(s);
            return (short)(b > 0 ? b + s.PellenorLift : 0);
        }

        /// <summary>The drawn-up object a floor item sits on, if any: a 3x3 catch whose top is near the item's. Nothing is stored.</summary>
        public static VMEntity SurfaceUnder(VMContext ctx, VMEntity item)
        {
            // Only loose, lifted floor items in the world can stand on something.
            if (!(item is VMGameObject) || item.Container != null || item.PellenorLift <= 0 || item.Position == LotTilePos.OUT_OF_WORLD) return null;
            // Items with more than one part never count as standing on a surface.
            if (item.MultitileGroup != null && item.MultitileGroup.Objects.Count > 1) return null;
            var pos = item.Position;
            VMEntity best = null;
            for (var k = -1; k <= 1; k++)
            for (var j = -1; j <= 1; j++)
            {
                // Candidates come from the item's tile and its eight neighbours. The obstacle test
                // below decides whether the item really lies on one of them.
                var objs = ctx.ObjectQueries.GetObjectsAt(LotTilePos.FromBigTile((short)(pos.TileX + k), (short)(pos.TileY + j), pos.Level));
                if (objs == null) continue;
                foreach (var s in objs)
                {
                    // Parts of the item's own multitile group are never its surface.
                    if (s == item || !(s is VMGameObject) || s.Dead || s.Container != null || s.Position.Level != pos.Level || (s.MultitileGroup == item.MultitileGroup)) continue;
                    var top = TopOf(s);
                    // With a top of 80, an item lifted 40 to 120 passes and one at 121 does not.
                    if (top <= 0 || Math.Abs(top - item.PellenorLift) > Near) continue;
                    var ob = s.GetObstacle(s.Position, s.Direction, true);
                    // The box is half-open: x2 and y2 themselves fall outside.
                    if (ob == null || pos.x < ob.x1 || pos.x >= ob.x2 || pos.y < ob.y1 || pos.y >= ob.y2) continue;
                    // When several surfaces qualify, the lowest object id wins, so the answer does
                    // not depend on query order.
                    if (best == null || s.ObjectID < best.ObjectID) best = s;
                }
            }
            return best;
        }

        /// <summary>A part riding a raised surface is decor; things held by a sim are not.</summary>
        public static bool IsDecor(VM vm, VMEntity item)
        {
            // Walks up at most four containers; a longer chain counts as not decor.
            for (var depth = 0; item != null && depth < 4; depth++)
            {
                var c = item.Container;
                // Anything held by a sim, at any depth, is never decor.
                if (c is VMAvatar) return false;
                if (c != null) { if (IsRaisedSurface(vm, c)) return true; item = c; continue; }
                // A top-level item with no lift stands on the floor, not on a surface.
                if (item.PellenorLift <= 0) return false;
                var under = SurfaceUnder(vm.Context, item);
                return under != null && IsRaisedSurface(vm, under);
            }
            return false;
        }

        /// <summary>The tuned cover radius: -1 when switched off, 6 by default.</summary>
        public static int CoverRadius(VM vm)
        {
            float? v = vm == null ? (float?)null : vm.Tuning?.GetTuning("pellenor", 0, TuneCover);
            // Any negative tuning switches cover off.
            if (v.GetValueOrDefault() < 0f) return -1;
            // A missing or zero value gives 6; a tuned 7.9 truncates to 7.
            return v.GetValueOrDefault() > 0f ? (int)v.GetValueOrDefault() : 6;
        }

        /// <summary>Does a big object stand on this part, over the given slot?</summary>
        public static bool Covered(VM vm, VMEntity part, int slot)
        {
            // Any exception while testing reads as not covered.
            try
            {
            if (vm == null || vm.TS1 || !(part is VMGameObject) || part.Container != null || part.Position == LotTilePos.OUT_OF_WORLD) return false;
            var reach = CoverRadius(vm);
            if (reach < 0 || TopOf(part) <= 0) return false;
            double px = part.Position.x, py = part.Position.y;
            var ownOnly = true;
            // The test point moves to the slot's offset only when slot table 0 holds this index.
            // Otherwise the part's own position is used and the radius is not applied.
            if (part.Slots != null && part.Slots.Slots.TryGetValue(0, out var sl) && slot >= 0 && slot < sl.Count)
            {
                var o = sl[slot].Offset;
                // Offsets shorter than 3 units (squared under 9) skip the radius check. Then only
                // standing on this part matters.
                ownOnly = o.X * o.X + o.Y * o.Y < 9f;
                var a = part.RadianDirection; var c = Math.Cos(a); var n = Math.Sin(a);
                // Rotates the offset by the part's facing: (4,0) at a quarter turn becomes (0,4).
                px += o.X * c - o.Y * n; py += o.X * n + o.Y * c;
            }
            var pos = part.Position;
            for (var k = -1; k <= 1; k++)
            for (var j = -1; j <= 1; j++)
            {
                var objs = vm.Context.ObjectQueries.GetObjectsAt(LotTilePos.FromBigTile((short)(pos.TileX + k), (short)(pos.TileY + j), pos.Level));
                if (objs == null) continue;
                foreach (var s in objs)
                {
                    if (s == part || !(s is VMGameObject) || s.Dead || s.GhostImage || s.Container != null || s.PellenorLift <= 0 || (s.MultitileGroup == part.MultitileGroup)) continue;
                    var dx = s.Position.x - px; var dy = s.Position.y - py;
                    // Compared squared: a radius of 6 allows a squared distance of up to 36.
                    if (!ownOnly && dx * dx + dy * dy > reach * reach) continue;
                    // A blocker must have an obstacle, be big and stand on this very part.
                    if (s.GetObstacle(s.Position, s.Direction, true) != null && Big(s) && SurfaceUnder(vm.Context, s) == part) return true;
                }
            }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>Catalogue category 14 or 15; a failed catalogue lookup counts as not big.</summary>
        public static bool Big(VMEntity item)
        {
            try
            {
                // Uses the group's base object GUID when there is one, otherwise the object's own
                // GUID.
                var guid = item.MultitileGroup?.BaseObject?.MasterDefinition?.GUID ?? item.Object.OBJ.GUID;
                var it = Content.Content.Get().WorldCatalog.GetItemByGUID(guid);
                return it != null && (it.Value.Category == 14 || it.Value.Category == 15);
            }
            catch (Exception) { return false; }
        }

        public static bool IsWater(VMQueuedAction a)
        {
            // A null name never matches. Leading spaces and letter case are ignored.
            return a != null && (a.Name ?? "").Trim().StartsWith("Water", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A sim's interaction with decor is blocked, watering excepted.</summary>
        public static bool Blocks(VM vm, VMEntity caller, VMQueuedAction a)
        {
            // Only sims acting on some other game object are blocked; watering always passes.
            return caller is VMAvatar && a != null && a.Callee is VMGameObject && a.Callee != caller && !IsWater(a) && IsDecor(vm, a.Callee);
        }

        /// <summary>Watering decor: route to the slot's locations, then to the tiles around the object, nearest first, facing it.</summary>
        public static bool WaterRoute(VMStackFrame context, VMRoutingFrame pathFinder, SLOTItem slot)
        {
            try
            {
                var water = context.StackObject;
                var av = context.Caller as VMAvatar;
                // Returning false leaves routing as it was. This requires her own thread, a
                // watering action and a decor target.
                if (av == null || water == null || av.Thread != context.Thread || !IsWater(context.Thread.ActiveAction) || !IsDecor(context.VM, water)) return false;
                // The slot's own locations stay first in the route list; a null result becomes an
                // empty list.
                var locations = new VMSlotParser(slot).FindAvaliableLocations(water, context.VM.Context, av) ?? new List<VMFindLocationResult>();
                var near = water.Position;
                var standpoints = new List<KeyValuePair<int, VMFindLocationResult>>();
                // A 7x7 square around the object, minus its own tile: 48 candidate standpoints.
                for (var j = -3; j <= 3; j++)
                    for (var k = -3; k <= 3; k++)
                    {
                        if (j == 0 && k == 0) continue;
                        var p = LotTilePos.FromBigTile((short)(near.TileX + j), (short)(near.TileY + k), near.Level);
                        // Skips the outer border tiles. On a lot 64 tiles wide, tiles 1 to 62
                        // remain.
                        if (p.TileX < 1 || p.TileY < 1 || p.TileX >= context.VM.Context.Architecture.Width - 1 || p.TileY >= context.VM.Context.Architecture.Height - 1) continue;
                        var dx = p.x - near.x; var dy = p.y - near.y;
                        // Keyed by squared distance. The direction from atan2 turns the sim to
                        // face the object.
                        standpoints.Add(new KeyValuePair<int, VMFindLocationResult>(dx * dx + dy * dy, new VMFindLocationResult { Position = p, RadianDirection = (float)Math.Atan2(near.x - p.x, -(near.y - p.y)), Score = 0 }));
                    }
                // OrderBy is stable, so standpoints at equal distance keep the loop's order.
                locations.AddRange(standpoints.OrderBy(x => x.Key).Select(x => x.Value));
                pathFinder.InitRoutes(locations);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>An item riding a surface, with its position relative to the surface when it was taken.</summary>
        public class Rider
        {
            public VMEntity Item;
            public VMEntity Surface;
            public int RelX;
            public int RelY;
            /// <summary>
            /// The item's lift minus the surface's top: a lift of 110 on a top of 80 stores 30.
            /// </summary>
            public short RelLift;
            public LotTilePos From;
            public Direction Dir;
            public Direction SurfaceDir;
            public short SurfaceTop;
        }

        /// <summary>Every item standing on a part of the group, ordered by object id.</summary>
        public static List<Rider> Riders(VM vm, VMMultitileGroup group)
        {
            var list = new List<Rider>();
            // Empty for a null group and in TS1 mode.
            if (group == null || vm.TS1) return list;
            // A group's own parts never ride it.
            var have = new HashSet<VMEntity>(group.Objects);
            // An item near several parts is taken once, by the first part it stands on.
            var taken = new HashSet<VMEntity>();
            foreach (var s in group.Objects)
            {
                if (s.Position == LotTilePos.OUT_OF_WORLD || s.Container != null) continue;
                var top = TopOf(s);
                if (top <= 0) continue;
                var p = s.Position;
                for (var k = -1; k <= 1; k++)
                for (var j = -1; j <= 1; j++)
                {
                    var objs = vm.Context.ObjectQueries.GetObjectsAt(LotTilePos.FromBigTile((short)(p.TileX + k), (short)(p.TileY + j), p.Level));
                    if (objs == null) continue;
                    // Iterates a copy of the query result.
                    foreach (var item in objs.ToList())
                    {
                        if (have.Contains(item) || taken.Contains(item) || item.GhostImage) continue;
                        if (SurfaceUnder(vm.Context, item) != s) continue;
                        taken.Add(item);
                        list.Add(new Rider { Item = item, Surface = s, From = item.Position, Dir = item.Direction, SurfaceDir = s.Direction, RelX = item.Position.x - p.x, RelY = item.Position.y - p.y, SurfaceTop = top, RelLift = (short)(item.PellenorLift - top) });
                    }
                }
            }
            // Sorted by object id so items are carried in a fixed order.
            return list.OrderBy(r => r.Item.ObjectID).ToList();
        }

        static int DirIndex(Direction d)
        {
            // Direction holds a single bit; its position is the eighth-turn index. Any other value
            // maps to 0.
            for (var i = 0; i < 8; i++) if ((int)d == 1 << i) return i;
            return 0;
        }

        /// <summary>Follow every surface that moved or turned: X and Y by its rotation, the item's own turn with it, and its height kept relative to the surface's top.</summary>
        public static void Carry(VM vm, List<Rider> riders)
        {
            if (riders == null) return;
            var ctx = vm.Context;
            foreach (var r in riders)
            {
                var item = r.Item;
                var s = r.Surface;
                // Skips riders that died, were picked up or were moved since they were taken.
                if (item.Dead || s.Dead || item.Container != null || item.Position != r.From) continue;
                // A surface taken out of the world leaves its riders set down where they stand.
                if (s.Position == LotTilePos.OUT_OF_WORLD) { Drop(vm, r); continue; }
                // The eighth-turn difference wrapped into 0..7: from index 6 to index 2 gives 4.
                var n = ((DirIndex(s.Direction) - DirIndex(r.SurfaceDir)) % 8 + 8) % 8;
                var a = n * Math.PI / 4.0d;
                var cos = Math.Cos(a); var sin = Math.Sin(a);
                // Rotates the stored offset: (16,0) with n = 2, a quarter turn, becomes (0,16).
                var x = s.Position.x + (int)Math.Round(r.RelX * cos - r.RelY * sin);
                var y = s.Position.y + (int)Math.Round(r.RelX * sin + r.RelY * cos);
                var dir = (Direction)(1 << ((DirIndex(r.Dir) + n) % 8));
                var top = TopOf(s);
                // If the surface now has no top, the remembered top is used. The result is clamped
                // to ±1400.
                var lift = (short)Math.Max(-1400, Math.Min(1400, (top > 0 ? top : r.SurfaceTop) + r.RelLift));
                // When nothing changed, no placement is attempted.
                if (x == r.From.x && y == r.From.y && s.Position.Level == r.From.Level && dir == r.Dir && lift == item.PellenorLift) continue;
                // The requested lift is set just for this placement and reset to short.MinValue
                // right after it.
                VMContext.PellenorAsk(item.MultitileGroup, lift);
                var res = item.SetPosition(new LotTilePos((short)x, (short)y, s.Position.Level), dir, ctx, VMPlaceRequestFlags.UserBuildableLimit | VMPlaceRequestFlags.PellenorFree);
                VMContext.PellenorAsk(item.MultitileGroup, short.MinValue);
                // A failed placement sets the rider down where it stands.
                if (res.Status != VMPlacementError.Success) Drop(vm, r);
            }
        }

        /// <summary>Set a rider down again where it stands.</summary>
        public static void Drop(VM vm, Rider r)
        {
            var item = r.Item;
            if (item.Dead || item.Container != null || item.Position == LotTilePos.OUT_OF_WORLD) return;
            // Re-places the item at its current position and direction with the same flags as
            // Carry.
            item.SetPosition(item.Position, item.Direction, vm.Context, VMPlaceRequestFlags.UserBuildableLimit | VMPlaceRequestFlags.PellenorFree);
        }

        public static void DropAll(VM vm, List<Rider> riders)
        {
            if (riders == null) return;
            foreach (var r in riders) Drop(vm, r);
        }
    }
}
