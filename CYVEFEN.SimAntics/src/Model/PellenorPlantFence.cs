/*
 * Treats wall styles 240 to 242 as plant-box fences. It turns the positions of plant-box objects
 * into wall edges, lays out boxes or quarter-tile plant pieces along those edges, and removes
 * plant edges from the walls that drawing receives. Edges, corners and positions are packed into
 * long keys (EK, CK and PK on a grid where 16 position units make one tile; QK on a quarter-tile
 * grid), so they can be kept in hash sets and sorted. RowEdges and EdgesOf build edge sets, and
 * Layout and QuarterLayout consume them, calling VM.PellenorRowPiece to turn a side mask into a
 * graphic and direction. ToWorld hands drawing a plant-free copy of the walls, and LoadFix, on a
 * server, deletes box objects with a refund and clears style-240 edges.
 */
using System;
using System.Collections.Generic;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Model
{
    public static class PellenorPlantFence
    {
        /// <summary>
        /// Style is the plain plant fence that SetEdge writes. The other two styles pair with box
        /// object GUIDs through GuidOf and StyleOf, and IsPlant accepts all three.
        /// </summary>
        public const ushort Style = (ushort) 240;
        public const ushort FauxBooStyle = (ushort) 241;
        public const ushort FinnsStyle = (ushort) 242;
        public static int ParamVersion = 0;
        /// <summary>The box GUID behind a wall style (0 = unknown).</summary>
        public static uint GuidOf(ushort style)
        {
            switch (style)
            {
                // Style itself falls to the default case, so GuidOf(Style) is 0 and StyleOf never
                // returns Style.
                case FinnsStyle: return 999151131;
                case FauxBooStyle: return 875276373;
                default: return 0;
            }
        }

        /// <summary>And the other way round.</summary>
        public static ushort StyleOf(uint guid)
        {
            switch (guid)
            {
                case 999151131: return FinnsStyle;
                case 875276373: return FauxBooStyle;
                default: return 0;
            }
        }

        /// <summary>
        /// Holds the same two GUIDs that GuidOf and StyleOf map, and IsBox tests membership here.
        /// </summary>
        public static readonly HashSet<uint> GUIDs = new HashSet<uint> { 875276373u, 999151131u };

        public static bool IsBox(VMEntity e)
        {
            // Each link in the chain is null-checked, so an entity without object data is simply
            // not a box.
            return (e != null) && (e.Object != null) && (e.Object.OBJ != null) && GUIDs.Contains(e.Object.OBJ.GUID);
        }

        /// <summary>Styles a flower box can be wearing on a wall edge - any of the fences.</summary>
        public static bool IsPlant(ushort style)
        {
            switch (style)
            {
                case Style:
                case FauxBooStyle:
                case FinnsStyle:
                    return true;
                default:
                    return false;
            }
        }

        // ===== Edge placement =====================================================================

        public static long EK(int x, int y, int axis) { return (((long)x) << 32) | (((long)(y & 0xFFFF)) << 1) | (long)axis; }
        /// <summary>
        /// EK packs an edge as x in the high 32 bits, y masked to 16 bits shifted left by one, and
        /// the axis in bit 0. Axis 0 runs from corner (x,y) to (x+1,y), the TopRight segment; axis
        /// 1 runs to (x,y+1), the TopLeft segment. For example, EK(3,5,1) is (3 &lt;&lt; 32) | 10 |
        /// 1, and EY recovers 5 by shifting right and masking with 0xFFFF. A y outside 0 to 65535
        /// does not survive the round trip.
        /// </summary>
        public static int EX(long k) { return (int)(k >> 32); }
        public static int EY(long k) { return (int)((k >> 1) & 0xFFFF); }
        public static int EA(long k) { return (int)(k & 1); }

        /// <summary>
        /// PK casts uy to uint so a negative y does not sign-extend over x. PY's int cast restores
        /// the sign, and PX uses an arithmetic shift, so negative x comes back too.
        /// </summary>
        public static long PK(int ux, int uy) { return (((long)ux) << 32) | (uint)uy; }
        public static int PX(long k) { return (int)(k >> 32); }
        public static int PY(long k) { return (int)(k & 0xFFFFFFFF); }

        /// <summary>
        /// Corner keys use the same packing as positions but count whole tiles rather than
        /// sixteenths of a tile.
        /// </summary>
        public static long CK(int cx, int cy) { return PK(cx, cy); }

        /// <summary>
        /// Gives the two end corners of an edge. c1 is always the corner at the edge's own (x,y),
        /// and c2 is one step along +x for axis 0 or along +y for axis 1.
        /// </summary>
        public static void Ends(long e, out long c1, out long c2)
        {
            int x = EX(e);
            int y = EY(e);
            c1 = CK(x, y);
            c2 = (EA(e) == 0) ? CK(x + 1, y) : CK(x, y + 1);
        }

        private static int Sides(VMEntity e)
        {
            // Attribute 20 holds the box's side mask. As SidesFor and QDir build it, bits 4 and 64
            // mean +x and −x, and 16 and 1 mean +y and −y. Joined treats bit 256 as "only the
            // listed sides may join".
            return e.GetAttribute(20);
        }

        private static bool Joined(Dictionary<long, VMEntity> byPos, VMEntity me, int x, int y, int sx, int sy, int bit)
        {
            int back;
            switch (bit)
            {
                // back is the opposite side bit, which is what the neighbour box would carry
                // toward this one.
                case 16: back = 1; break;
                case 4: back = 64; break;
                case 1: back = 16; break;
                default: back = 4; break;
            }
            int mine = Sides(me);
            // A box with bit 256 set refuses any direction it does not list, even when a neighbour
            // is present.
            if ((mine & 256) != 0 && (mine & bit) == 0) return false;
            VMEntity other;
            // Any box at the half step, the midpoint of the edge in that direction, joins
            // unconditionally, whatever its own mask says.
            if (byPos.TryGetValue(PK(x + sx / 2, y + sy / 2), out other)) return true;
            if (!byPos.TryGetValue(PK(x + sx, y + sy), out other)) return false;
            int theirs = Sides(other);
            // A corner box one full tile away joins unless it restricts its sides with 256 and
            // leaves out the bit pointing back here.
            return (theirs & 256) == 0 || (theirs & back) != 0;
        }

        /// <summary>
        /// Maps each box position (in sixteenths of a tile) to wall edges. When owner is given, it
        /// also records which corner keys each box covers. Boxes at neither a corner nor an edge
        /// midpoint add nothing and get no owner entry.
        /// </summary>
        public static HashSet<long> RowEdges(Dictionary<long, VMEntity> byPos, Dictionary<long, long[]> owner)
        {
            HashSet<long> edges = new HashSet<long>();
            foreach (KeyValuePair<long, VMEntity> entry in byPos)
            {
                int x = PX(entry.Key);
                int y = PY(entry.Key);
                // A box at x%16 == 8 on a tile row sits at the middle of an axis-0 edge. For
                // example, a box at (24,32) gives EK(1,2,0), with owner corners (1,2) and (2,2).
                if (x % 16 == 8 && y % 16 == 0)
                {
                    long e = EK((x - 8) / 16, y / 16, 0);
                    edges.Add(e);
                    long c1, c2;
                    Ends(e, out c1, out c2);
                    if (owner != null) owner[entry.Key] = new long[] { c1, c2 };
                }
                else if (x % 16 == 0 && y % 16 == 8)
                {
                    long e = EK(x / 16, (y - 8) / 16, 1);
                    edges.Add(e);
                    long c1, c2;
                    Ends(e, out c1, out c2);
                    if (owner != null) owner[entry.Key] = new long[] { c1, c2 };
                }
                else if (x % 16 == 0 && y % 16 == 0)
                {
                    // A corner box adds an edge only in each direction where Joined allows it. The
                    // four calls check +x, −x, +y and −y, paired with side bits 4, 64, 16 and 1.
                    int cx = x / 16;
                    int cy = y / 16;
                    if (owner != null) owner[entry.Key] = new long[] { CK(cx, cy) };
                    if (Joined(byPos, entry.Value, x, y, 16, 0, 4)) edges.Add(EK(cx, cy, 0));
                    if (Joined(byPos, entry.Value, x, y, -16, 0, 64)) edges.Add(EK(cx - 1, cy, 0));
                    if (Joined(byPos, entry.Value, x, y, 0, 16, 16)) edges.Add(EK(cx, cy, 1));
                    if (Joined(byPos, entry.Value, x, y, 0, -16, 1)) edges.Add(EK(cx, cy - 1, 1));
                }
            }
            return edges;
        }

        /// <summary>
        /// Collects the base objects of multitile groups with the given GUID on one level, keyed by
        /// raw position. If two boxes share a position, the later one in vm.Entities replaces the
        /// earlier.
        /// </summary>
        public static Dictionary<long, VMEntity> Boxes(VM vm, uint guid, int level)
        {
            Dictionary<long, VMEntity> boxes = new Dictionary<long, VMEntity>();
            foreach (VMEntity ent in vm.Entities)
            {
                // Dead objects, ghost placement images and avatars are skipped. So is any part of
                // a multitile object other than its base, which keeps each object to a single
                // entry.
                if (ent == null || ent.Dead || ent.GhostImage || ent is VMAvatar) continue;
                if (ent.MultitileGroup == null || ent.MultitileGroup.BaseObject != ent) continue;
                if (ent.Object != null && ent.Object.OBJ != null && ent.Object.OBJ.GUID == guid
                    && ent.Position != LotTilePos.OUT_OF_WORLD && ent.Position.Level == level)
                {
                    boxes[PK(ent.Position.x, ent.Position.y)] = ent;
                }
            }
            return boxes;
        }

        public static bool IsFenceEdge(VMArchitecture arch, long e, int level)
        {
            int x = EX(e);
            int y = EY(e);
            // Edges outside the lot or on a level outside 1..Stories count as non-fence without
            // reading the walls.
            if (x < 0 || y < 0 || x >= arch.Width || y >= arch.Height || level < 1 || level > arch.Stories) return false;
            WallTile wall = arch.GetWall((short)x, (short)y, (sbyte)level);
            // An axis-0 edge lives in the tile's TopRight segment and an axis-1 edge in its
            // TopLeft. The segment must be present and must carry a plant style.
            if (EA(e) == 0) return (wall.Segments & WallSegments.TopRight) != 0 && IsPlant(wall.TopRightStyle);
            return (wall.Segments & WallSegments.TopLeft) != 0 && IsPlant(wall.TopLeftStyle);
        }

        /// <summary>
        /// Returns which of tile (x,y)'s four segments are plant fence. The bottom segments take
        /// their style from the neighbouring tile whose top segment they mirror: BottomLeft from
        /// (x,y+1)'s TopRightStyle, and BottomRight from (x+1,y)'s TopLeftStyle. Off-lot input or a
        /// null arch gives no segments.
        /// </summary>
        public static WallSegments PlantSegs(VMArchitecture arch, int x, int y, int level)
        {
            WallSegments segs = 0;
            if (arch == null || x < 0 || y < 0 || x >= arch.Width || y >= arch.Height || level < 1 || level > arch.Stories) return segs;
            WallTile wall = arch.GetWall((short)x, (short)y, (sbyte)level);
            if ((wall.Segments & WallSegments.TopLeft) != 0 && IsPlant(wall.TopLeftStyle))
                segs |= WallSegments.TopLeft;
            if ((wall.Segments & WallSegments.TopRight) != 0 && IsPlant(wall.TopRightStyle))
                segs |= WallSegments.TopRight;
            // The neighbour's style is read only when that neighbour lies on the lot, so the last
            // row and column never report bottom segments.
            if ((wall.Segments & WallSegments.BottomLeft) != 0 && y + 1 < arch.Height
                && IsPlant(arch.GetWall((short)x, (short)(y + 1), (sbyte)level).TopRightStyle))
                segs |= WallSegments.BottomLeft;
            if ((wall.Segments & WallSegments.BottomRight) != 0 && x + 1 < arch.Width
                && IsPlant(arch.GetWall((short)(x + 1), (short)y, (sbyte)level).TopLeftStyle))
                segs |= WallSegments.BottomRight;
            return segs;
        }

        /// <summary>
        /// Writes or clears one plant edge and keeps the mirrored bottom segment on the adjacent
        /// tile in step. A TopRight edge at (x,y) pairs with BottomLeft at (x,y−1), and a TopLeft
        /// edge pairs with BottomRight at (x−1,y).
        /// </summary>
        private static void SetEdge(VMArchitecture arch, long e, int level, bool on)
        {
            short x = (short)EX(e);
            short y = (short)EY(e);
            sbyte lvl = (sbyte)level;
            bool topRight = EA(e) == 0;
            WallTile wall = arch.GetWall(x, y, lvl);
            short nx = topRight ? x : (short)(x - 1);
            short ny = topRight ? (short)(y - 1) : y;
            if (on)
            {
                if (topRight)
                {
                    wall.Segments |= WallSegments.TopRight;
                    // Setting an edge always writes the plain Style with pattern 0, never one of
                    // the box-linked styles.
                    wall.TopRightStyle = Style;
                    wall.TopRightPattern = 0;
                }
                else
                {
                    wall.Segments |= WallSegments.TopLeft;
                    wall.TopLeftStyle = Style;
                    wall.TopLeftPattern = 0;
                }
            }
            else if (topRight)
            {
                wall.Segments &= ~WallSegments.TopRight;
                wall.TopRightStyle = 0;
            }
            else
            {
                wall.Segments &= ~WallSegments.TopLeft;
                wall.TopLeftStyle = 0;
            }
            arch.SetWall(x, y, lvl, wall);
            // On row 0 or column 0 the mirrored tile would be off the lot, so only the edge tile
            // itself is written.
            if (nx < 0 || ny < 0) return;
            WallTile next = arch.GetWall(nx, ny, lvl);
            WallSegments back = topRight ? WallSegments.BottomLeft : WallSegments.BottomRight;
            if (on)
            {
                next.Segments |= back;
                // Clearing leaves the neighbour's pattern alone. Only the segment bit is removed.
                if (topRight) next.BottomLeftPattern = 0;
                else next.BottomRightPattern = 0;
            }
            else
            {
                next.Segments &= ~back;
            }
            arch.SetWall(nx, ny, lvl, next);
        }

        /// <summary>
        /// Returns a version of the wall grid with every plant-style top segment removed, together
        /// with its mirrored bottom segment on the adjacent tile. width is the tiles per row, used
        /// to find those neighbours in the flat per-floor arrays.
        /// </summary>
        public static WallTile[][] Shown(WallTile[][] walls, int width)
        {
            if (walls == null) return walls;
            bool any = false;
            // A cheap first pass stops at the first plant segment. If there is none, the caller's
            // array comes back unchanged and nothing is allocated.
            for (int l = 0; l < walls.Length && !any; l++)
            {
                WallTile[] floor = walls[l];
                if (floor == null) continue;
                for (int i = 0; i < floor.Length; i++)
                {
                    WallSegments segs = floor[i].Segments;
                    if (((segs & WallSegments.TopLeft) != 0 && IsPlant(floor[i].TopLeftStyle))
                        || ((segs & WallSegments.TopRight) != 0 && IsPlant(floor[i].TopRightStyle)))
                    {
                        any = true;
                        break;
                    }
                }
            }
            if (!any) return walls;

            // Each floor is cloned and the edits go to the clone. The tests still read src, so a
            // clearing done earlier in the loop cannot change a later decision.
            WallTile[][] result = new WallTile[walls.Length][];
            for (int l = 0; l < walls.Length; l++)
            {
                WallTile[] src = walls[l];
                if (src == null) continue;
                WallTile[] copy = (WallTile[])src.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    WallSegments segs = src[i].Segments;
                    if ((segs & WallSegments.TopRight) != 0 && IsPlant(src[i].TopRightStyle))
                    {
                        copy[i].Segments &= ~WallSegments.TopRight;
                        copy[i].TopRightStyle = 0;
                        // i − width is the tile one row up (y−1), which holds the mirrored
                        // BottomLeft. On the first row there is none.
                        if (i - width >= 0) copy[i - width].Segments &= ~WallSegments.BottomLeft;
                    }
                    if ((segs & WallSegments.TopLeft) != 0 && IsPlant(src[i].TopLeftStyle))
                    {
                        copy[i].Segments &= ~WallSegments.TopLeft;
                        copy[i].TopLeftStyle = 0;
                        // i − 1 is the tile to the −x side. i % width == 0 means column 0, where
                        // there is no such tile to touch.
                        if (i % width != 0) copy[i - 1].Segments &= ~WallSegments.BottomRight;
                    }
                }
                result[l] = copy;
            }
            return result;
        }

        /// <summary>
        /// Drawing gets the copy without plant edges, while PellenorDecorWalls keeps the full walls.
        /// Decor is marked dirty only when the VM uses the world. Any failure there is swallowed so
        /// the walls are still returned.
        /// </summary>
        public static WallTile[][] ToWorld(VMArchitecture arch)
        {
            // Shown runs against the full walls before PellenorDecorWalls is pointed at them, so
            // the decor keeps the plant edges while the drawn copy lacks them.
            WallTile[][] shown = Shown(arch.Walls, arch.Width);
            arch.PellenorDecorWalls = arch.Walls;
            try
            {
                VM vm = arch.Context?.VM;
                if (vm != null && VM.UseWorld)
                {
                    if (vm.PellenorDecor == null) vm.PellenorDecor = new PellenorPlantDecor();
                    vm.PellenorDecor.Dirty = true;
                }
            }
            catch (Exception)
            {
            }
            return shown;
        }

        /// <summary>
        /// Gives the two box-linked wall styles the catalog price, name and description of their
        /// box object. Styles or objects that fail to load are skipped, and any other failure is
        /// only logged.
        /// </summary>
        public static void InitStyles()
        {
            try
            {
                CYVEFEN.Content.Content content = CYVEFEN.Content.Content.Get();
                foreach (ushort style in new ushort[] { FauxBooStyle, FinnsStyle })
                {
                    CYVEFEN.Content.Model.WallStyle wallStyle = content.WorldWalls.GetWallStyle((ulong)style);
                    if (wallStyle == null) continue;
                    CYVEFEN.Content.GameObject obj = content.WorldObjects.Get(GuidOf(style));
                    if (obj == null || obj.OBJ == null) continue;
                    wallStyle.Price = obj.OBJ.Price;
                    string name = null, description = null;
                    // The inner try keeps a string-table failure from skipping the price already
                    // copied. The name then falls back to the object's chunk label, or to an empty
                    // string.
                    try
                    {
                        CTSS strings = obj.Resource.Get<CTSS>(obj.OBJ.CatalogStringsID);
                        name = strings?.GetString(0);
                        description = strings?.GetString(1);
                    }
                    catch (Exception)
                    {
                    }
                    wallStyle.Name = !string.IsNullOrEmpty(name) ? name : (obj.OBJ.ChunkLabel ?? "");
                    wallStyle.Description = description ?? "";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("pellenor-732 InitStyles: " + e.Message);
            }
        }

        /// <summary>
        /// Lists the four edges that can meet at a corner, in this order: +x, −x, +y, −y.
        /// </summary>
        private static long[] Around(int cx, int cy)
        {
            return new long[] { EK(cx, cy, 0), EK(cx - 1, cy, 0), EK(cx, cy, 1), EK(cx, cy - 1, 1) };
        }

        /// <summary>
        /// Works out the side mask for a Layout position. A corner position gets one bit for each
        /// edge present at it. An edge-midpoint position gets the bit toward an end only when that
        /// end corner has degree 2 or more, meaning another box stands there. For example, a lone
        /// edge with both ends at degree 1 yields 0.
        /// </summary>
        private static int SidesFor(long pos, HashSet<long> edges, Dictionary<long, int> deg)
        {
            int x = PX(pos);
            int y = PY(pos);
            if (x % 16 == 0 && y % 16 == 0)
            {
                int cx = x / 16;
                int cy = y / 16;
                int sides = 0;
                if (edges.Contains(EK(cx, cy - 1, 1))) sides |= 1;
                if (edges.Contains(EK(cx, cy, 0))) sides |= 4;
                if (edges.Contains(EK(cx, cy, 1))) sides |= 16;
                if (edges.Contains(EK(cx - 1, cy, 0))) sides |= 64;
                return sides;
            }
            long c1, c2;
            if (x % 16 == 8) Ends(EK((x - 8) / 16, y / 16, 0), out c1, out c2);
            else Ends(EK(x / 16, (y - 8) / 16, 1), out c1, out c2);
            int d1, d2;
            deg.TryGetValue(c1, out d1);
            deg.TryGetValue(c2, out d2);
            int result = 0;
            if (x % 16 == 8)
            {
                // For an axis-0 midpoint, c1 is the −x end (bit 64) and c2 is the +x end (bit 4).
                // For axis 1, c1 is −y (bit 1) and c2 is +y (bit 16).
                if (d1 >= 2) result |= 64;
                if (d2 >= 2) result |= 4;
            }
            else
            {
                if (d1 >= 2) result |= 1;
                if (d2 >= 2) result |= 16;
            }
            return result;
        }

        /// <summary>
        /// Places one box per corner where two or more edges meet, and one box at the midpoint of
        /// each edge that ends at a degree-1 corner. Each box gets its side mask, graphic and
        /// direction. Positions are in sixteenths of a tile, so they match what RowEdges reads
        /// back.
        /// </summary>
        public static List<Box> Layout(HashSet<long> edges)
        {
            List<Box> boxes = new List<Box>();
            if (edges == null || edges.Count == 0) return boxes;
            HashSet<long> corners = new HashSet<long>();
            foreach (long e in edges)
            {
                long c1, c2;
                Ends(e, out c1, out c2);
                corners.Add(c1);
                corners.Add(c2);
            }
            HashSet<long> positions = new HashSet<long>();
            Dictionary<long, int> deg = new Dictionary<long, int>();
            foreach (long corner in corners)
            {
                int cx = PX(corner);
                int cy = PY(corner);
                long last = 0;
                int count = 0;
                foreach (long around in Around(cx, cy))
                {
                    if (edges.Contains(around))
                    {
                        count++;
                        last = around;
                    }
                }
                // deg records every corner's edge count, because SidesFor needs it later for
                // midpoint boxes.
                deg[corner] = count;
                if (count >= 2)
                {
                    positions.Add(PK(cx * 16, cy * 16));
                }
                else if (count == 1)
                {
                    long c1, c2;
                    Ends(last, out c1, out c2);
                    // The sum of the end corners times 8 is their midpoint in sixteenths of a
                    // tile. Edge (1,2)-(2,2) gives (24,32). An isolated edge hits this line from
                    // both ends, and the set keeps a single box.
                    positions.Add(PK((PX(c1) + PX(c2)) * 8, (PY(c1) + PY(c2)) * 8));
                }
            }
            // Sorting by key (x first, then y for non-negative y) makes the box order independent
            // of hash-set iteration.
            List<long> sorted = new List<long>(positions);
            sorted.Sort();
            foreach (long pos in sorted)
            {
                int x = PX(pos);
                int y = PY(pos);
                int sides = SidesFor(pos, edges, deg);
                short graphic = 0;
                // Boxes on an axis-1 midpoint start facing EAST and all others NORTH before
                // PellenorRowPiece picks the piece.
                Direction dir = (x % 16 == 0 && y % 16 == 8) ? Direction.EAST : Direction.NORTH;
                VM.PellenorRowPiece(sides, ref graphic, ref dir);
                boxes.Add(new Box { X = x, Y = y, Sides = sides, Graphic = graphic, Dir = dir });
            }
            return boxes;
        }

        /// <summary>
        /// Packs a quarter-tile edge or point. Both coordinates are offset by 1024 so that values
        /// down to −1024 stay non-negative, and the axis sits in bit 0. Points are stored with axis
        /// 0. For example, QK(1,4,2) = (1028 &lt;&lt; 32) | (1026 &lt;&lt; 1) | 1.
        /// </summary>
        public static long QK(int axis, int qx, int qy)
        {
            return (((long)(uint)(qx + 1024)) << 32) | (((long)(uint)(qy + 1024)) << 1) | (long)axis;
        }
        public static int QA(long k) { return (int)(k & 1); }
        public static int QX(long k) { return (int)(k >> 32) - 1024; }
        public static int QY(long k) { return (int)((k >> 1) & 0x7FFFFFFF) - 1024; }

        /// <summary>
        /// Turns a side bit into a unit step. Bit 4 gives +x, 64 gives −x, 16 gives +y and 1 gives
        /// −y; any other value gives (0,0).
        /// </summary>
        private static void QDir(int bit, out int dx, out int dy)
        {
            dx = (bit == 64) ? -1 : (bit == 4) ? 1 : 0;
            dy = (bit == 16) ? 1 : (bit == 1) ? -1 : 0;
        }

        /// <summary>
        /// Gives the opposite side bit. Anything that is not 64, 4 or 1 is treated as 16 and
        /// returns 1.
        /// </summary>
        private static int QBack(int bit)
        {
            switch (bit)
            {
                case 64: return 4;
                case 4: return 64;
                case 1: return 16;
                default: return 1;
            }
        }

        /// <summary>
        /// Lays out plant pieces on a quarter-tile grid. Points where a line only passes straight
        /// through are dropped. The remaining end and junction points are linked into straight
        /// runs, each run is measured in tiles, and the space is shared out into end pieces,
        /// junction pieces and whole or trimmed straight pieces. Each Cuts entry holds a point
        /// offset from the piece centre in X/Y and a direction in Z/W. Output coordinates are in
        /// tiles.
        /// </summary>
        public static List<PlantItem> QuarterLayout(HashSet<long> qedges)
        {
            List<PlantItem> items = new List<PlantItem>();
            if (qedges == null || qedges.Count == 0) return items;
            Func<int, int, int, bool> has = (ax, hx, hy) => qedges.Contains(QK(ax, hx, hy));

            HashSet<long> points = new HashSet<long>();
            foreach (long q in qedges)
            {
                int x = QX(q);
                int y = QY(q);
                int axis = QA(q);
                points.Add(QK(0, x, y));
                points.Add(axis == 0 ? QK(0, x + 1, y) : QK(0, x, y + 1));
            }

            Func<long, int> sidesAt = pk =>
            {
                int px = QX(pk);
                int py = QY(pk);
                int s = 0;
                if (has(0, px, py)) s |= 4;
                if (has(0, px - 1, py)) s |= 64;
                if (has(1, px, py)) s |= 16;
                if (has(1, px, py - 1)) s |= 1;
                return s;
            };
            Func<int, char> kind = m =>
            {
                // 68 is 4|64 and 17 is 1|16, a point crossed straight through on one axis. A
                // single bit is an end. Anything else, including bends, is a junction.
                if (m == 68 || m == 17) return 'S';
                switch (m)
                {
                    case 1:
                    case 4:
                    case 16:
                    case 64:
                        return 'E';
                }
                return 'J';
            };

            Dictionary<long, int> nodes = new Dictionary<long, int>();
            foreach (long p in points)
            {
                int s = sidesAt(p);
                // Only ends and junctions become nodes. Straight-through points are walked over
                // when runs are traced.
                if (kind(s) != 'S') nodes[p] = s;
            }

            int[] bits = new int[] { 4, 64, 16, 1 };
            List<QRun> runs = new List<QRun>();
            foreach (KeyValuePair<long, int> node in nodes)
            {
                foreach (int bit in bits)
                {
                    if ((node.Value & bit) == 0) continue;
                    int dx, dy;
                    QDir(bit, out dx, out dy);
                    int x = QX(node.Key);
                    int y = QY(node.Key);
                    int steps = 0;
                    long end;
                    // Steps one quarter at a time until reaching another node. The 4000-step cap
                    // ends the walk if no node is found.
                    do
                    {
                        x += dx;
                        y += dy;
                        steps++;
                        end = QK(0, x, y);
                    } while (!nodes.ContainsKey(end) && steps <= 4000);
                    // Each run is found from both of its ends, so keeping only the walk from the
                    // smaller key records it once. L converts quarter steps to tiles: 6 steps give
                    // 1.5.
                    if (node.Key < end)
                        runs.Add(new QRun { P = node.Key, Q = end, D = bit, D2 = QBack(bit), L = steps / 4.0 });
                }
            }

            Dictionary<long, double> runLength = new Dictionary<long, double>();
            foreach (QRun run in runs)
            {
                // The key node*128 + bit identifies one arm of one node, so a junction can look up
                // the length of each arm. Side bits are below 128.
                runLength[run.P * 128L + run.D] = run.L;
                runLength[run.Q * 128L + run.D2] = run.L;
            }

            Dictionary<long, double> reach = new Dictionary<long, double>();
            foreach (KeyValuePair<long, int> node in nodes)
            {
                if (kind(node.Value) != 'J') continue;
                // A junction reaches at most half a tile along its arms, and less when any arm's
                // run is shorter than a tile. For example, arms of 0.5 and 3 tiles give 0.25.
                double r = 0.5;
                foreach (int bit in bits)
                {
                    if ((node.Value & bit) != 0) r = Math.Min(r, runLength[node.Key * 128L + bit] / 2.0);
                }
                reach[node.Key] = r;
            }

            Func<int, Direction, KeyValuePair<short, Direction>> piece = (sides, startDir) =>
            {
                short graphic = 0;
                Direction dir = startDir;
                VM.PellenorRowPiece(sides, ref graphic, ref dir);
                return new KeyValuePair<short, Direction>(graphic, dir);
            };

            foreach (KeyValuePair<long, int> node in nodes)
            {
                if (kind(node.Value) != 'J') continue;
                double r = reach[node.Key];
                List<Vector4> cuts = new List<Vector4>();
                // A junction reaching the full half tile needs no trimming. Otherwise each arm is
                // trimmed r tiles out from the centre, with the direction pointing back toward the
                // node.
                if (r < 0.499999)
                {
                    foreach (int bit in bits)
                    {
                        if ((node.Value & bit) == 0) continue;
                        int dx, dy;
                        QDir(bit, out dx, out dy);
                        cuts.Add(new Vector4((float)(r * dx), (float)(r * dy), -dx, -dy));
                    }
                }
                KeyValuePair<short, Direction> pc = piece(node.Value, Direction.NORTH);
                items.Add(new PlantItem { Graphic = pc.Key, Dir = pc.Value, X = (float)(QX(node.Key) / 4.0), Y = (float)(QY(node.Key) / 4.0), Cuts = cuts.ToArray() });
            }

            foreach (QRun run in runs)
            {
                int startSides = nodes[run.P];
                int endSides = nodes[run.Q];
                double? startReach = (kind(startSides) == 'J') ? reach[run.P] : (double?)null;
                double? endReach = (kind(endSides) == 'J') ? reach[run.Q] : (double?)null;
                double len = run.L;
                // Junction reaches are fixed, and the ends take what is left, up to one tile each.
                // A 3-tile run between two ends gives 1 and 1; a 1.5-tile run gives 0.75 each.
                // With one junction of reach 0.25 on a 1-tile run, the end takes 0.75.
                if (!startReach.HasValue && !endReach.HasValue)
                {
                    endReach = Math.Min(1.0, len / 2.0);
                    startReach = endReach;
                }
                else if (!startReach.HasValue)
                {
                    startReach = Math.Min(1.0, len - endReach.Value);
                }
                else if (!endReach.HasValue)
                {
                    endReach = Math.Min(1.0, len - startReach.Value);
                }
                int rdx, rdy;
                QDir(run.D, out rdx, out rdy);
                double ox = QX(run.P) / 4.0;
                double oy = QY(run.P) / 4.0;

                for (int side = 0; side < 2; side++)
                {
                    long at = (side == 0) ? run.P : run.Q;
                    int bit = (side == 0) ? run.D : run.D2;
                    double r = (side == 0) ? startReach.Value : endReach.Value;
                    int sides = (side == 0) ? startSides : endSides;
                    // Only end nodes get a piece here, because junction pieces were added in the
                    // loop above.
                    if (kind(sides) != 'E') continue;
                    int dx, dy;
                    QDir(bit, out dx, out dy);
                    List<Vector4> cuts = new List<Vector4>();
                    if (r < 0.999999)
                        cuts.Add(new Vector4((float)(r * dx - 0.5 * dx), (float)(r * dy - 0.5 * dy), -dx, -dy));
                    KeyValuePair<short, Direction> pc = piece(sides, Direction.NORTH);
                    items.Add(new PlantItem { Graphic = pc.Key, Dir = pc.Value, X = (float)(QX(at) / 4.0 + 0.5 * dx), Y = (float)(QY(at) / 4.0 + 0.5 * dy), Cuts = cuts.ToArray() });
                }

                double middle = len - startReach.Value - endReach.Value;
                if (middle > 1e-6)
                {
                    // Straight fill uses mask 68 for runs along x and 17 for runs along y.
                    KeyValuePair<short, Direction> straight = piece((rdx != 0) ? 68 : 17, Direction.NORTH);
                    double start = startReach.Value;
                    // The 1e-6 slack stops round-off from dropping a whole piece or producing a
                    // sliver remainder.
                    int whole = (int)Math.Floor(middle + 1e-6);
                    double rest = middle - whole;
                    for (int t = 0; t < whole; t++)
                    {
                        double along = start + t + 0.5;
                        items.Add(new PlantItem { Graphic = straight.Key, Dir = straight.Value, X = (float)(ox + along * rdx), Y = (float)(oy + along * rdy), Cuts = new Vector4[0] });
                    }
                    if (rest > 1e-6)
                    {
                        // The leftover piece ends flush at the far reach. Its cut falls where the
                        // whole pieces stop, so the overlap is trimmed. For example, start 1, len
                        // 4.25 and end reach 1 give pieces at 1.5 and 2.5, then one centred at
                        // 2.75 cut at +0.25, which is 3.0 along the run.
                        double stop = len - endReach.Value;
                        double along = stop - 0.5;
                        double cut = stop - rest - along;
                        items.Add(new PlantItem
                        {
                            Graphic = straight.Key,
                            Dir = straight.Value,
                            X = (float)(ox + along * rdx),
                            Y = (float)(oy + along * rdy),
                            Cuts = new Vector4[] { new Vector4((float)(cut * rdx), (float)(cut * rdy), rdx, rdy) }
                        });
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Collects the edges on one level whose segment carries exactly the given style, not just
        /// any plant style. It reads a flat per-floor wall array where index i is tile (i % width,
        /// i / width). An empty set comes back for null input or a level outside the array.
        /// </summary>
        public static HashSet<long> EdgesOf(WallTile[][] walls, int width, ushort style, int level)
        {
            HashSet<long> edges = new HashSet<long>();
            if (walls == null || level < 1 || level > walls.Length || walls[level - 1] == null) return edges;
            WallTile[] floor = walls[level - 1];
            for (int i = 0; i < floor.Length; i++)
            {
                WallTile wall = floor[i];
                // Tiles with no segments at all are skipped without checking styles.
                if (wall.Segments == 0) continue;
                int x = i % width;
                int y = i / width;
                if ((wall.Segments & WallSegments.TopRight) != 0 && wall.TopRightStyle == style) edges.Add(EK(x, y, 0));
                if ((wall.Segments & WallSegments.TopLeft) != 0 && wall.TopLeftStyle == style) edges.Add(EK(x, y, 1));
            }
            return edges;
        }

        /// <summary>
        /// Does the same as the array version but visits only the tile indices listed in WallsAt
        /// for that level, reading the architecture's live walls.
        /// </summary>
        public static HashSet<long> EdgesOf(VMArchitecture arch, ushort style, int level)
        {
            HashSet<long> edges = new HashSet<long>();
            if (arch == null || level < 1 || level > arch.Stories) return edges;
            foreach (int index in arch.WallsAt[level - 1])
            {
                int x = index % arch.Width;
                int y = index / arch.Width;
                WallTile wall = arch.Walls[level - 1][index];
                if ((wall.Segments & WallSegments.TopRight) != 0 && wall.TopRightStyle == style) edges.Add(EK(x, y, 0));
                if ((wall.Segments & WallSegments.TopLeft) != 0 && wall.TopLeftStyle == style) edges.Add(EK(x, y, 1));
            }
            return edges;
        }

        public static void LoadFix(VM vm)
        {
            try
            {
                // Nothing happens for TS1 lots or without an architecture, and only a server acts.
                // Any exception is logged and swallowed.
                if (vm == null || vm.TS1 || vm.Context?.Architecture == null) return;
                if (vm.IsServer)
                {
                    // Matching boxes are gathered into a list first, so deletion happens outside
                    // the enumeration of vm.Entities. Only base objects placed in the world are
                    // taken, and any box held in a container is skipped.
                    List<VMEntity> boxes = new List<VMEntity>();
                    foreach (VMEntity ent in vm.Entities)
                    {
                        if (IsBox(ent) && !ent.Dead && !ent.GhostImage
                            && ent.MultitileGroup?.BaseObject == ent && ent.Container == null
                            && ent.Position != LotTilePos.OUT_OF_WORLD)
                        {
                            boxes.Add(ent);
                        }
                    }

                    foreach (VMEntity box in boxes)
                    {
                        // Only boxes with a PersistID are refunded, at their multitile group's
                        // price. The refund goes to the object's owner, or to the lot owner when
                        // the object state gives none.
                        int price = (box.PersistID != 0u) ? box.MultitileGroup.Price : 0;
                        VMTSOObjectState state = box.PlatformState as VMTSOObjectState;
                        uint owner = (state != null) ? state.OwnerID : 0u;
                        if (owner == 0u)
                        {
                            VMTSOLotState lotState = vm.TSOState;
                            owner = (lotState != null) ? lotState.OwnerID : 0u;
                        }
                        box.Delete(true, vm.Context);
                        Console.WriteLine("pellenor-732: plant box taken away (plant rows are fences now) (" + box.ToString() + "), $" + price.ToString() + " back to " + owner.ToString());
                        if (vm.GlobalLink != null && price > 0 && owner != 0u)
                        {
                            // The transfer runs from uint.MaxValue to the owner and its result is
                            // ignored. It is skipped when there is no global link, no price or no
                            // owner.
                            vm.GlobalLink.PerformTransaction(vm, false, uint.MaxValue, owner, price,
                                (success, transferAmount, uid1, budget1, uid2, budget2) => { });
                        }
                    }

                    VMArchitecture arch = vm.Context.Architecture;
                    for (int level = 1; level <= arch.Stories; level++)
                    {
                        // Every edge of the plain Style is cleared on every level. Edges of the
                        // two box-linked styles are left in place.
                        foreach (long e in EdgesOf(arch, Style, level))
                        {
                            SetEdge(arch, e, level, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("pellenor-732 LoadFix: " + e.Message);
            }
        }

        /// <summary>
        /// One Layout result. X and Y are in sixteenths of a tile, Sides is the mask from SidesFor,
        /// and Graphic and Dir come from VM.PellenorRowPiece.
        /// </summary>
        public struct Box
        {
            public int X;
            public int Y;
            public int Sides;
            public short Graphic;
            public Direction Dir;
        }

        /// <summary>
        /// One QuarterLayout result, with its centre in tiles. Each Cuts entry is an offset from
        /// that centre in X/Y and a direction in Z/W. An empty array means the piece is untrimmed.
        /// </summary>
        public struct PlantItem
        {
            public short Graphic;
            public Direction Dir;
            public float X;
            public float Y;
            public Vector4[] Cuts;
        }

        /// <summary>
        /// A straight run between two quarter-grid nodes, with P holding the smaller key. D is the
        /// side bit leaving P, D2 is the opposite bit arriving at Q, and L is the length in tiles.
        /// </summary>
        private struct QRun
        {
            public long P;
            public long Q;
            public int D;
            public int D2;
            public double L;
        }
    }
}
