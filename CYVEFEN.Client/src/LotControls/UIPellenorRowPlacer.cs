using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;
using CYVEFEN.Common.Rendering.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Client.UI.Model;
using CYVEFEN.Content;
using CYVEFEN.HIT;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.Platform;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.NetPlay.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels.LotControls
{
    /// <summary>
    /// drag placer for the otiaplanterow. the stroke runs along lot tile
    /// edges. a planter box goes on every corner where two or more row edges
    /// meet, and a lone edge gets a box halfway along it.
    /// straight drags snap to the longer axis and are clamped to 63 tiles.
    /// shift+drag takes a rect, ctrl+drag removes the edges, or the edges
    /// around the start corner when nothing is drawn.
    /// while dragging the planned boxes show as ghosts and the real boxes
    /// they replace are hidden.
    /// </summary>
    public class UIPellenorRowPlacer : UICustomLotControl
    {
        private const int MaxSegments = 64;

        // side bits of a box.
        private const int SideRight = 1;
        private const int SideBottom = 4;
        private const int SideLeft = 16;
        private const int SideTop = 64;

        VMMultitileGroup WallCursor;
        VMMultitileGroup Info;
        VM vm;
        World World;
        UILotControl Parent;
        uint GUID;

        bool Drawing;
        Point Start;
        Point End;
        bool Removing;
        bool LastDisallowed;

        // ghost boxes are kept around while you keep placing, so looping over
        // the line again doesnt make them anew.
        List<VMMultitileGroup> Ghosts = new List<VMMultitileGroup>();
        /// <summary>
        /// GhostSegs[i] is what Ghosts[i] shows now, used to skip rebuilds.
        /// </summary>
        List<Seg> GhostSegs = new List<Seg>();

        List<long> All = new List<long>();
        Plan Current = new Plan();
        int LastTotal = -1;

        /// <summary>
        /// stands out of the world where the world doesnt care. its there
        /// so the tooltip has an object for the name.
        /// </summary>
        public VMEntity InfoObject() {
            // Info is made once, on first need. if making it fails it stays null and the next call
            // tries again.
            try { if (Info == null) Info = vm.Context.CreateObjectInstance(GUID, LotTilePos.OUT_OF_WORLD, Direction.NORTH, true); } catch (Exception) { }
            return Info?.BaseObject;
        }

        public UIPellenorRowPlacer(VM vm, World world, UILotControl parent, List<int> parameters)
        {
            // the low 16 bits come from parameters[0], the high from parameters[1]. 0x1234 and
            // 0xABCD give 0xABCD1234.
            GUID = (ushort)parameters[0] | ((uint)(ushort)parameters[1] << 16);
            this.vm = vm;
            World = parent.World;
            Parent = parent;

            try
            {
                WallCursor = vm.Context.CreateObjectInstance(0x0439, LotTilePos.OUT_OF_WORLD, Direction.NORTH, true);
                ((CYVEFEN.LotView.Components.ObjectComponent)WallCursor.Objects[0].WorldUI).ForceDynamic = true; // let the cursor run through walls
            }
            catch (Exception) { }
        }

        // the graphic the cursor shows for the current mode.
        public void SetCursorGraphic(short id)
        {
            try
            {
                WallCursor.Objects[0].SetValue(VMStackObjectVariable.Graphic, id);
                ((VMGameObject)WallCursor.Objects[0]).RefreshGraphic();
            }
            catch (Exception) { }
        }

        // cursor on the tile corner instead of a tile middle.
        private Point CornerAt(UpdateState state)
        {
            var pos = World.EstTileAtPosWithScroll(Parent.GetScaledPoint(state.MouseState.Position).ToVector2(), -1);
            // Math.Round rounds halves to even, so 2.5 goes to 2 and 3.5 to 4.
            return new Point((int)Math.Round(pos.X), (int)Math.Round(pos.Y));
        }

        // the boxes cost what they cost in buy mode, catalog price less the
        // discount the lot gets on it.
        private int PricePerBox() {
            int price = 0;
            try {
                var obj = Content.Content.Get().WorldCatalog.GetItemByGUID(GUID);
                if (obj != null) {
                    price = (int)obj.Value.Price;
                    int discount = VMBuildableAreaInfo.GetDiscountFor(obj.Value, vm);
                    // integer division rounds down, so a price of 25 with 10 percent off costs 22.
                    price = price * (100 - discount) / 100;
                }
            } catch (Exception) { }
            return price;
        }

        // grey tooltip wins when you cant pay yet. the count is shown all
        // drag, just the grey tells you.
        private bool BudgetOk(int total)
        {
            // with no active entity the budget never blocks.
            return Parent.ActiveEntity == null ||
                total <= Parent.ActiveEntity.TSOState.Budget.Value;
        }

        /* ---------- edge helpers. an edge key packs the tile x,y
           plus the direction into one long. ---------- */

        private static long EK(int x, int y, int axis)
        {
            // x takes the high 32 bits, y only its low 16 bits shifted up one, and bit 0 is the
            // axis, 0 for an x edge and 1 for a y edge. so EK(3, 5, 1) is (3 << 32) | 11, and EY
            // gives y back only while it lies in 0..65535.
            return ((long)x << 32) | ((long)(y & 0xFFFF) << 1) | axis;
        }

        private static int EX(long k) { return (int)(k >> 32); }
        private static int EY(long k) { return (int)((k >> 1) & 0xFFFF); }
        private static int EA(long k) { return (int)(k & 1); }

        // position key, x and y each in 32 bits.
        private static long PK(int ux, int uy) { return ((long)ux << 32) | (uint)uy; }
        private static int PX(long k) { return (int)(k >> 32); }
        private static int PY(long k) { return (int)(k & 0xFFFFFFFF); }

        // tile corner key.
        private static long CK(int cx, int cy) { return PK(cx, cy); }

        // the two corners an edge runs between.
        private static void Ends(long e, out long c1, out long c2)
        {
            int x = EX(e);
            int y = EY(e);
            c1 = CK(x, y);
            c2 = EA(e) == 0 ? CK(x + 1, y) : CK(x, y + 1);
        }

        // the four edges around a corner, in EK's whole-tile coords.
        private static long[] Around(int cx, int cy)
        {
            return new[] {
                EK(cx, cy, 0), EK(cx - 1, cy, 0),
                EK(cx, cy, 1), EK(cx, cy - 1, 1)
            };
        }

        /* ---------- planning. ---------- */

        // the edges along the stroke, straight line between the corners.
        // a rect takes all four sides, clamped to the segment limit.
        void FillEdges(List<long> list, bool rect, Point cursor)
        {
            list.Clear();
            if (rect) {
                int ax = Math.Min(Start.X, cursor.X), bx = Math.Max(Start.X, cursor.X);
                int ay0 = Math.Min(Start.Y, cursor.Y), by = Math.Max(Start.Y, cursor.Y);
                for (int x = ax; x < bx; x++) list.Add(EK(x, ay0, 0));
                // a rect one row high or one column wide adds that side once, not twice.
                if (by != ay0) for (int x = ax; x < bx; x++) list.Add(EK(x, by, 0));
                for (int y = ay0; y < by; y++) list.Add(EK(ax, y, 1));
                if (bx != ax) for (int y = ay0; y < by; y++) list.Add(EK(bx, y, 1));
                // the sides go in as top, bottom, left, right, so cutting at 64 drops the right
                // side first, then the left.
                if (list.Count > MaxSegments) {
                    list.RemoveRange(MaxSegments, list.Count - MaxSegments);
                }
            }
            else if (End.Y == Start.Y) {
                int x1 = Math.Min(Start.X, End.X), x2 = Math.Max(Start.X, End.X);
                for (int x = x1; x < x2 && list.Count < MaxSegments; x++) list.Add(EK(x, Start.Y, 0));
            }
            else {
                int y1 = Math.Min(Start.Y, End.Y), y2 = Math.Max(Start.Y, End.Y);
                for (int y = y1; y < y2 && list.Count < MaxSegments; y++) list.Add(EK(Start.X, y, 1));
            }
        }

        static List<VMEntity> BoxesOnLevel(VM vm, uint guid, int level)
        {
            var list = new List<VMEntity>();
            try {
                foreach (var e in vm.Entities) {
                    // only the base object of each group is taken, so a multitile box counts once,
                    // and ghost images never count as real boxes.
                    if (e == null || e.GhostImage || e is VMAvatar) continue;
                    if (e.MultitileGroup == null || e.MultitileGroup.BaseObject != e) continue;
                    if (e.Object?.OBJ != null && e.Object.OBJ.GUID == guid && e.Position.Level == level) list.Add(e);
                }
            } catch (Exception) { }
            return list;
        }

        // a wall along the edge blocks it, the lot border counts too.
        private static bool Blocked(VM vm, long e, int level)
        {
            try {
                var arch = vm.Context.Architecture;
                Ends(e, out var c1, out var c2);
                foreach (long c in new[] { c1, c2 }) {
                    // a corner on the outer ring of the lot, or any failure reading the walls,
                    // counts as blocked.
                    if (PX(c) < 1 || PX(c) >= arch.Width - 1 || PY(c) < 1 || PY(c) >= arch.Height - 1) return true;
                }
                var wall = arch.GetWall((short)EX(e), (short)EY(e), (sbyte)level);
                var mask = EA(e) == 0 ? WallSegments.TopRight : WallSegments.TopLeft;
                return (wall.Segments & mask) != 0;
            }
            catch (Exception) { return true; }
        }

        // a box spot in 16ths of a tile. one halfway along a y edge faces
        // east, the rest face north.
        private static Seg At(long pos)
        {
            int ux = PX(pos), uy = PY(pos);
            // ux on a whole tile with uy half a tile in is the middle of a y edge. corner spots
            // and middles of x edges all face north.
            Direction dir = (ux % 16 == 0 && uy % 16 == 8)
                ? Direction.EAST : Direction.NORTH;
            return new Seg { X = (short)ux, Y = (short)uy, Dir = dir };
        }

        // a piece at a box spot, with the graphic and facing the sim picks
        // for its side bits.
        private static Seg Piece(long pos, int adj)
        {
            int ux = PX(pos), uy = PY(pos);
            short graphic = 0;
            var dir = At(pos).Dir;
            VM.PellenorRowPiece(adj, ref graphic, ref dir);
            return new Seg { X = (short)ux, Y = (short)uy, Dir = dir, Graphic = graphic };
        }

        // the link mask a box holds now.
        private static int Sides(VMEntity e)
        {
            return e.GetAttribute(20);
        }

        // side bits for a box spot. a corner box gets the row edges around
        // it, a box halfway along an edge gets the sides whose corner has
        // two or more edges.
        private static int SidesFor(long pos, HashSet<long> edges, Dictionary<long, int> deg)
        {
            int ux = PX(pos), uy = PY(pos);
            if (ux % 16 == 0 && uy % 16 == 0) {
                int cx = ux / 16, cy = uy / 16;
                int bits = 0;
                // the y edge ending at the corner sets SideRight, the x edge starting there
                // SideBottom, the y edge starting there SideLeft and the x edge ending there
                // SideTop.
                if (edges.Contains(EK(cx, cy - 1, 1))) bits |= SideRight;
                if (edges.Contains(EK(cx, cy, 0))) bits |= SideBottom;
                if (edges.Contains(EK(cx, cy, 1))) bits |= SideLeft;
                if (edges.Contains(EK(cx - 1, cy, 0))) bits |= SideTop;
                return bits;
            }
            // ux % 16 == 8 means the box sits halfway along the x edge at x (ux - 8) / 16,
            // otherwise halfway along a y edge. a and b are that edge's corners, and a corner
            // missing from deg reads as degree 0.
            Ends(ux % 16 == 8 ? EK((ux - 8) / 16, uy / 16, 0) : EK(ux / 16, (uy - 8) / 16, 1), out long a, out long b);
            deg.TryGetValue(a, out int da);
            deg.TryGetValue(b, out int db);
            int shared = 0;
            if (ux % 16 == 8) {
                if (da >= 2) shared |= SideTop;
                if (db >= 2) shared |= SideBottom;
            }
            else {
                if (da >= 2) shared |= SideRight;
                if (db >= 2) shared |= SideLeft;
            }
            return shared;
        }

        // what the stroke changes: the row edges after adding, or with ctrl
        // removing, the drawn ones. then the boxes the touched stretch needs,
        // which loose boxes slide over or go, what gets bought and the link
        // masks to send. all of it one action, so one ctrl+Z takes back all
        // of it.
        private static Plan MakePlan(VM vm, uint guid, List<long> drawn, bool removing, int level, Point start)
        {
            var plan = new Plan();
            var boxes = BoxesOnLevel(vm, guid, level);
            var here = new Dictionary<long, VMEntity>();
            var rowCenters = new Dictionary<long, long[]>();
            // here is keyed in the same 16ths the box spots use, which is what wanted and spare
            // are checked against.
            foreach (var b in boxes) here[PK(b.Position.x, b.Position.y)] = b;
            var fenceEdges = PellenorPlantFence.RowEdges(here, rowCenters);

            var edges = new HashSet<long>(fenceEdges);
            var changed = new List<long>();
            if (removing) {
                var drop = new List<long>(drawn);
                // a ctrl click with no drag removes the four edges around the start corner.
                if (drop.Count == 0) drop.AddRange(Around(start.X, start.Y));
                foreach (var e in drop) if (edges.Remove(e)) changed.Add(e);
            }
            else {
                foreach (var e in drawn) {
                    // an edge already in the row still counts as changed, so drawing over an
                    // existing run recomputes its boxes. a new edge that is blocked is dropped and
                    // leaves nothing in the plan.
                    if (edges.Contains(e)) changed.Add(e);
                    else if (Blocked(vm, e, level)) { }
                    else { edges.Add(e); changed.Add(e); }
                }
            }
            // nothing added or removed gives an empty plan, and MouseUp sends nothing for it.
            if (changed.Count == 0) return plan;

            // only that stretch changes, found by flood fill so two
            // separate runs dont carry each other along.
            var stretch = new HashSet<long>(fenceEdges);
            stretch.UnionWith(edges);
            var tiles = new HashSet<long>();
            var queue = new Queue<long>();
            foreach (var e in changed) {
                Ends(e, out long c1, out long c2);
                if (tiles.Add(c1)) queue.Enqueue(c1);
                if (tiles.Add(c2)) queue.Enqueue(c2);
            }
            while (queue.Count > 0) {
                long t = queue.Dequeue();
                foreach (long e in Around(PX(t), PY(t))) {
                    if (!stretch.Contains(e)) continue;
                    Ends(e, out long c1, out long c2);
                    if (tiles.Add(c1)) queue.Enqueue(c1);
                    if (tiles.Add(c2)) queue.Enqueue(c2);
                }
            }

            // the boxes the stretch needs. a corner with two or more edges
            // at it gets a box on the corner, one with a single edge gets a
            // box halfway along that edge.
            var wanted = new HashSet<long>();
            var deg = new Dictionary<long, int>();
            foreach (long c in tiles) {
                int ux = PX(c), uy = PY(c);
                long cap = 0;
                int n = 0;
                foreach (long e in Around(ux, uy)) {
                    if (edges.Contains(e)) { n++; cap = e; }
                }
                deg[c] = n;
                if (n >= 2) wanted.Add(PK(ux * 16, uy * 16));
                else if (n == 1) { Ends(cap, out long a, out long b); wanted.Add(PK((PX(a) + PX(b)) * 8, (PY(a) + PY(b)) * 8)); }
            }
            // boxes in the stretch that are no longer wanted.
            var loose = new List<long>();
            foreach (var kv in rowCenters) {
                bool inStretch = false;
                foreach (long e in kv.Value) if (tiles.Contains(e)) inStretch = true;
                if (inStretch && !wanted.Contains(kv.Key)) loose.Add(kv.Key);
            }

            // the real boxes of the stretch hide while the ghosts stand in.
            foreach (var kv in rowCenters) {
                foreach (long e in kv.Value) {
                    if (tiles.Contains(e)) { plan.Hide.Add(here[kv.Key]); break; }
                }
            }

            // every wanted box shows as a ghost with its side bits.
            var add = new Dictionary<long, int>();
            foreach (long pos in wanted) {
                int s = SidesFor(pos, edges, deg);
                add[pos] = s;
                plan.Show.Add(Piece(pos, s));
            }

            // a loose box moves to the nearest free spot within one tile, so
            // a broken run is a slide across instead of a delete and a buy.
            // if there is none it goes. a spot is never used as a target
            // twice, and the spots left over are bought.
            var spare = new List<long>();
            foreach (long pos in wanted) {
                if (!here.ContainsKey(pos)) spare.Add(pos);
            }
            // both lists are sorted so the pairing below doesnt follow hash set order. the plan
            // made at release then matches the one previewed for the same edges.
            spare.Sort();
            loose.Sort();
            foreach (long pos in loose) {
                int best = -1;
                int bestD = int.MaxValue;
                for (int i = 0; i < spare.Count; i++) {
                    // the distance is the larger axis gap in 16ths, so 16 is one tile, diagonals
                    // included. on a tie the earlier spot in sorted order wins, since only a
                    // strictly smaller d replaces best.
                    int d = Math.Max(Math.Abs(PX(spare[i]) - PX(pos)), Math.Abs(PY(spare[i]) - PY(pos)));
                    if (d <= 16 && d < bestD) { bestD = d; best = i; }
                }
                if (best >= 0) {
                    plan.Move.Add(new KeyValuePair<VMEntity, Seg>(here[pos], At(spare[best])));
                    spare.RemoveAt(best);
                }
                else {
                    plan.Delete.Add(here[pos]);
                }
            }
            foreach (long pos in spare) {
                plan.Buy.Add(At(pos));
            }

            // a box already standing in place with the right mask needs no
            // link. every other wanted spot gets one.
            var target = new HashSet<long>();
            foreach (var mv in plan.Move) target.Add(PK(mv.Value.X, mv.Value.Y));
            foreach (long pos in wanted) {
                // the mask is the side bits with 0x100 set, the same form Sides reads from
                // attribute 20. move and buy targets never have a box in here, so they always get
                // a link.
                int req = 0x100 | add[pos];
                if (!target.Contains(pos) && here.TryGetValue(pos, out var full) && Sides(full) == req) continue;
                var seg = At(pos);
                seg.Graphic = (short)req;
                plan.Links.Add(seg);
            }
            return plan;
        }

        // hides the real boxes the ghosts stand in for, and shows again the
        // ones no longer in the plan.
        private void SetHidden(List<VMEntity> boxes)
        {
            var now = new List<ObjectComponent>();
            foreach (var e in boxes) { if (e.WorldUI is ObjectComponent c) now.Add(c); }
            // first off anything that came back into the line, then knock down
            // whatever's left, so nothing flickers off while you drag.
            foreach (var c in HiddenNow) { if (!now.Contains(c)) { try { c.PellenorHeldHide = false; } catch (Exception) { } } }
            foreach (var c in now) { try { c.PellenorHeldHide = true; } catch (Exception) { } }
            HiddenNow = now;
        }

        List<ObjectComponent> HiddenNow = new List<ObjectComponent>();

        // drops every ghost and shows the hidden boxes again.
        private void ClearGhosts()
        {
            SetHidden(new List<VMEntity>());
            foreach (var g in Ghosts) {
                try { g.Delete(vm.Context); } catch (Exception) { }
            }
            Ghosts.Clear();
            GhostSegs.Clear();
        }

        private void UpdateGhosts(List<Seg> segs)
        {
            try {
                // rebuilding every mouse move was the stutter. same seg list,
                // same ghosts, nothing to do.
                bool same = segs.Count == GhostSegs.Count;
                for (int i = 0; same && i < segs.Count; i++) if (!segs[i].Equals(GhostSegs[i])) same = false;
                // an unchanged seg list rebuilds nothing. GhostSegs is only updated at the end, so
                // a throw midway makes the next call try again.
                if (same) return;
                while (Ghosts.Count > segs.Count) {
                    var g = Ghosts[Ghosts.Count - 1];
                    Ghosts.RemoveAt(Ghosts.Count - 1);
                    try { g.Delete(vm.Context); } catch (Exception) { }
                }
                float height = (this.World.State.Level - 1) * (2.95f); // thanks toolState for the maths!
                for (int i = 0; i < segs.Count; i++) {
                    if (i < Ghosts.Count && Ghosts[i] != null) {
                        // the facing is fixed when a ghost is made, so a new Dir needs a new
                        // ghost, while a new graphic is just set.
                        if (i >= GhostSegs.Count || GhostSegs[i].Dir != segs[i].Dir) {
                            try { Ghosts[i].Delete(vm.Context); } catch (Exception) { }
                            Ghosts[i] = null;
                        }
                    }
                    if (i >= Ghosts.Count || Ghosts[i] == null) {
                        // a ghost whose facing changed is made anew with its
                        // own facing.
                        var g = vm.Context.CreateObjectInstance(GUID, LotTilePos.OUT_OF_WORLD, segs[i].Dir, true);
                        if (g != null) {
                            foreach (var o in g.Objects) {
                                if (o.WorldUI is ObjectComponent c) c.ForceDynamic = true;
                            }
                        }
                        if (i >= Ghosts.Count) Ghosts.Add(g);
                        else Ghosts[i] = g;
                    }
                    if (Ghosts[i] != null) {
                        // a new graphic goes on every object of the ghost.
                        foreach (var o in Ghosts[i].Objects) {
                            if (o.GetValue(VMStackObjectVariable.Graphic) != segs[i].Graphic) {
                                o.SetValue(VMStackObjectVariable.Graphic, segs[i].Graphic);
                                (o as VMGameObject)?.RefreshGraphic();
                            }
                        }
                        // seg positions are in 16ths of a tile. the height is 2.95 per level above
                        // the first, so level 3 sits at 5.9.
                        Ghosts[i].SetVisualPosition(new Vector3(segs[i].X / 16f, segs[i].Y / 16f, height), segs[i].Dir, vm.Context);
                    }
                }
                GhostSegs.Clear();
                GhostSegs.AddRange(segs);
            }
            catch (Exception) { }
        }

        private static List<VMNetCommandBodyAbstract> PlanCommands(VM vm, uint guid, Plan plan, int level, bool donate)
        {
            var cmds = new List<VMNetCommandBodyAbstract>();
            foreach (var box in plan.Delete)
            {
                cmds.Add(new VMNetDeleteObjectCmd { ObjectID = box.ObjectID, CleanupAll = true, PellenorRow = true });
            }
            foreach (var mv in plan.Move)
            {
                cmds.Add(new VMNetMoveObjectCmd
                {
                    ObjectID = mv.Key.ObjectID,
                    x = mv.Value.X,
                    y = mv.Value.Y,
                    level = (sbyte)level,
                    dir = mv.Value.Dir,
                    Free = true,
                    PellenorRow = true
                });
            }
            foreach (var spot in plan.Buy)
            {
                cmds.Add(new VMNetBuyObjectCmd
                {
                    GUID = guid,
                    dir = spot.Dir,
                    level = (sbyte)level,
                    x = spot.X,
                    y = spot.Y,
                    Free = true,
                    Mode = donate ? PurchaseMode.DonateMoney : PurchaseMode.Regular
                });
            }
            // the link masks for the run, in one packet as the last command.
            if (plan.Links.Count > 0) {
                var link = new VMNetPellenorRowLinkCmd { Level = (sbyte)level };
                foreach (var pc in plan.Links) {
                    link.X.Add(pc.X);
                    link.Y.Add(pc.Y);
                    link.Mask.Add(pc.Graphic);
                }
                cmds.Add(link);
            }
            return cmds;
        }

        /// <summary>
        /// erases row edges straight off, no placer window. runs the same plan
        /// the ctrl-delete uses for every planter kind and sends it all as one
        /// undo group.
        /// </summary>
        public static bool EraseEdges(VM vm, List<long> edges, int level)
        {
            try {
                // all planter kinds go out together, so they step back in one undo.
                var cmds = new List<VMNetCommandBodyAbstract>();
                // it returns false when no planter kind had anything to change or something threw.
                // only a non empty plan adds commands.
                foreach (uint candidate in PellenorPlantFence.GUIDs) {
                    var plan = MakePlan(vm, candidate, edges, true, level, Point.Zero);
                    if (!plan.Empty) cmds.AddRange(PlanCommands(vm, candidate, plan, level, false));
                }
                if (cmds.Count == 0) return false;
                PellenorUndo.OpenGroup(cmds);
                foreach (var cmd in cmds) vm.SendCommand(cmd);
                return true;
            }
            catch (Exception) { return false; }
        }

        private struct Seg
        {
            public short X, Y;
            public Direction Dir;
            public short Graphic;
            public bool Equals(Seg o)
            {
                return X == o.X && Y == o.Y && Dir == o.Dir && Graphic == o.Graphic;
            }
        }


        private class Plan
        {
            /// <summary>
            /// Show and Hide dont count, and Update shows no ghosts for an empty plan.
            /// </summary>
            public bool Empty => Buy.Count == 0 && Move.Count == 0 && Delete.Count == 0 && Links.Count == 0;
            public List<Seg> Buy = new List<Seg>();
            // a box that stays, dragged to where the run wants one.
            public List<KeyValuePair<VMEntity, Seg>> Move = new List<KeyValuePair<VMEntity, Seg>>();
            // a loose box with no spot to move to.
            public List<VMEntity> Delete = new List<VMEntity>();
            // ghosts to show while dragging, and the real boxes hidden meanwhile.
            public List<Seg> Show = new List<Seg>();
            public List<VMEntity> Hide = new List<VMEntity>();
            // spots and the link mask they want.
            public List<Seg> Links = new List<Seg>();
        }

        #region UICustomToolMode
        public void MouseDown(UpdateState state)
        {
            if (!Drawing)
            {
                HITVM.Get().PlaySoundEvent(UISounds.BuildDragToolDown);
                Drawing = true;
                Start = CornerAt(state);
                End = Start;
                // -1 so the first red frame of a new stroke beeps even if its total matches the
                // last stroke.
                LastTotal = -1;
            }
        }

        public void MouseUp(UpdateState state)
        {
            if (Drawing)
            {
                bool placed = false;
                try
                {
                    int level = World.State.Level;
                    // the plan is made again at release with ctrl as it is now, not as the last
                    // Update saw it. empty or over budget, nothing is sent and the up sound plays.
                    var plan = MakePlan(vm, GUID, All, state.CtrlDown, level, Start);
                    int total = PricePerBox() * plan.Buy.Count;
                    if (!plan.Empty && BudgetOk(total))
                    {
                        var cmds = PlanCommands(vm, GUID, plan, level, Parent.ObjectHolder.DonateMode);
                        PellenorUndo.OpenGroup(cmds); // so one undo takes back all of them
                        foreach (var cmd in cmds)
                        {
                            vm.SendCommand(cmd);
                        }
                        placed = true;
                    }
                }
                catch (Exception) { }
                HITVM.Get().PlaySoundEvent(placed ? UISounds.BuildDragToolPlace : UISounds.BuildDragToolUp);
            }
            // this runs even when no stroke was going, so ghosts and hidden boxes always get
            // cleared.
            Drawing = false;
            Removing = false;
            ClearGhosts();
            state.UIState.TooltipProperties.Show = false;
            state.UIState.TooltipProperties.Opacity = 0f;
        }

        public void Update(UpdateState state, bool scrolled)
        {
            try
            {
                var now = CornerAt(state);
                // Removing holds only while drawing with ctrl down, and it is reset every frame.
                Removing = false;

                if (Drawing)
                {
                    int level = World.State.Level;
                    if (state.ShiftDown) {
                        End = now;              // rect stretches to the cursor corner
                        FillEdges(All, true, now);
                    }
                    else {
                        int qx = now.X - Start.X, qy = now.Y - Start.Y;
                        // equal offsets pick the horizontal axis. 63 keeps a line to 63 edges,
                        // below MaxSegments.
                        if (Math.Abs(qx) >= Math.Abs(qy)) End = new Point(Start.X + Math.Sign(qx) * Math.Min(Math.Abs(qx), 63), Start.Y);
                        else End = new Point(Start.X, Start.Y + Math.Sign(qy) * Math.Min(Math.Abs(qy), 63));
                        // the cursor shows the snapped end, not the mouse.
                        now = End;              // cursor shows where the line actually ends
                        FillEdges(All, false, now);
                    }
                    Removing = state.CtrlDown;

                    Current = MakePlan(vm, GUID, All, Removing, level, Start);
                    if (Current.Empty) { SetHidden(new List<VMEntity>()); UpdateGhosts(new List<Seg>()); }
                    else { SetHidden(Current.Hide); UpdateGhosts(Current.Show); }
                    var props = state.UIState;
                    props.TooltipProperties.Show = true;
                    props.TooltipProperties.Opacity = 1f;
                    props.TooltipProperties.Position =
                        new Vector2(state.MouseState.X, state.MouseState.Y);
                    props.TooltipProperties.UpdateDead = false;

                    if (Removing)
                    {
                        props.TooltipProperties.Color = Color.Black;
                        props.Tooltip = "Remove";
                        // -1 so a red total after switching back from remove beeps again.
                        LastTotal = -1;
                    }
                    else
                    {
                        int total = PricePerBox() * Current.Buy.Count;
                        bool disallow = !BudgetOk(total);
                        props.TooltipProperties.Color =
                            disallow ? Color.DarkRed : Color.Black;
                        props.Tooltip = "$" + total;
                        if (disallow)
                        {
                            // the error sound plays once per new total or on turning red, not
                            // every frame.
                            if (total != LastTotal || !LastDisallowed)
                            {
                                HITVM.Get().PlaySoundEvent(UISounds.Error);
                            }
                        }
                        LastTotal = total;
                        LastDisallowed = disallow;
                    }
                }
                else
                {
                    All.Clear();
                    Current = new Plan();
                    state.UIState.TooltipProperties.Show = false;
                    state.UIState.TooltipProperties.Opacity = 0f;
                }

                if (WallCursor != null)
                {
                    // the cursor stands on the floor of the current level.
                    WallCursor.SetVisualPosition(new Vector3(now.X, now.Y,
                        (World.State.Level - 1) * (2.95f)), Direction.NORTH, vm.Context); // thanks toolState for the maths!
                }
                // shift draws a rect, ctrl removes. nothing held means a plain
                // line.
                if (state.ShiftDown) SetCursorGraphic(3);
                else if (state.CtrlDown) SetCursorGraphic(1);
                else SetCursorGraphic(0);
            }
            catch (Exception) { }
        }
        public void Release()
        {
            ClearGhosts();
            try { if (WallCursor != null) WallCursor.Delete(vm.Context); }
            catch (Exception) { }
            WallCursor = null;
            try { if (Info != null) Info.Delete(vm.Context); }
            catch (Exception) { }
            Info = null;
        }

        #endregion
    }
}
