/*
 * Splits the coarse rooms of one floor along quarter-tile walls and writes the result back into
 * the room map and the room list. Split is the entry point. It tags every quarter cell with its
 * coarse room through OrigRoom, then flood-fills those tags into pieces, stopping wherever Cut
 * reports a wall. Every piece after the first of a room is appended to `rooms`. ApplySplit then
 * rewrites the map, bounds, area, adjacency (through Blocked), light groups (through Relink) and
 * obstacles. When nothing is split, only the quarter-tile lines from BuildLines are handed out, by
 * AddQuarterLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Content.Model;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Model.Routing;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Model
{
    /*
     * Pellenor: partition each coarse room by its quarter-tile wall topology and graft the
     * per-quarter-tile layout onto the engine.
     *
     * The quarter-tile cells of a coarse room are grouped into connected components,
     * stopping at quarter-tile walls, tile walls and diagonals. Each extra component
     * becomes a room of its own. The cell grid (VMRoomMap.PellenorQMap) carries the
     * quarter-tile rooms of tiles that hold more than two of them; the rooms then get
     * their bounds, a share of the source room's area, adjacency, light grouping, wall
     * and fence lines, and obstacles.
     */
    public static class PellenorQuarterRooms
    {
        /* whether the quarter-tile edge of `axis` at cell (qx,qy) holds a wall, with
           the style it is drawn in */
        private static bool QEdge(PellenorQWall[] q, int W, int H, int qx, int qy, int axis, out ushort style)
        {
            // The edge is found from the cell's tile (qx>>2, qy>>2) and from its position inside
            // that tile (the low two bits of each coordinate).
            style = 0;
            // Cells outside the lot on either side report no edge, so callers may probe one cell
            // past the border without any range check.
            if (qx < 0 || qy < 0) return false;
            int cx = qx >> 2, cy = qy >> 2;
            if (cx >= W || cy >= H) return false;
            // PellenorQuarterArch.EdgeBit gives the bit index. For axis 1 the two in-tile
            // coordinates are passed in swapped order.
            int edge = axis == 0 ? PellenorQuarterArch.EdgeBit(0, qy & 3, qx & 3) : PellenorQuarterArch.EdgeBit(1, qx & 3, qy & 3);
            var nib = q[cx + cy * W];
            if ((nib.Mask & (uint)(1 << edge)) == 0) return false;
            style = nib.StyleOf(edge);
            return true;
        }

        /// <summary>
        /// A solid wall is an edge drawn in style 1. BuildLines sends style 1 to the wall list and
        /// every other style to the fence list.
        /// </summary>
        private static bool Solid(PellenorQWall[] q, int W, int H, int qx, int qy, int axis)
        {
            ushort st;
            return QEdge(q, W, H, qx, qy, axis, out st) && st == 1;
        }

        /// <summary>
        /// Takes quarter-cell coordinates, not tile coordinates, and returns the coarse room that
        /// the cell's centre falls in.
        /// </summary>
        private static ushort OrigRoom(VMRoomMap m, WallTile[] walls, int cx, int cy)
        {
            int i = (cx >> 2) + (cy >> 2) * m.Width;
            uint packed = m.Map[i];
            // The packed word holds one room in the low 16 bits and a second room in bits 16 to
            // 30. Bit 31 is masked off here, and ApplySplit carries it over when it rewrites a
            // diagonal tile.
            ushort a = (ushort)packed, b = (ushort)((packed >> 16) & 0x7fff);
            if (a == b) return a;
            // Cell centres use 16 units per tile, so they run from 2 to 14. For example, in-tile
            // cell (3,0) has its centre at (14,2).
            int dx = (cx & 3) * 4 + 2, dy = (cy & 3) * 4 + 2;
            var ws = walls[i].Segments;
            // With a vertical diagonal, (14,2) gives 14-2 > 0, so the cell gets room a. With a
            // horizontal diagonal, 14+2 = 16 > 15, so it gets room b. A split tile with no
            // diagonal falls back to a.
            if ((ws & WallSegments.VerticalDiag) > 0) return dx - dy > 0 ? a : b;
            if ((ws & WallSegments.HorizontalDiag) > 0) return dx + dy > 15 ? b : a;
            return a;
        }

        public static void Split(VMRoomMap map, WallTile[] walls, List<VMRoom> rooms,
            int first, sbyte floor, VMContext context)
        {
            // Cleared before any early return, so a grid left by an earlier call never outlives a
            // floor that no longer needs one.
            map.PellenorQMap = null;
            var all = context?.Architecture?.PellenorQWalls;
            // Returns with nothing changed when there are no quarter-tile walls for this floor,
            // when the floor index is out of range, when `first` is past the room list, or when
            // the array is shorter than the map.
            if (all == null || floor < 0 || floor >= all.Length || first >= rooms.Count) return;
            var q = all[floor];
            int W = map.Width, H = map.Height;
            if (q == null || q.Length < W * H) return;

            bool anyQ = false, anyDiag = false;
            for (int i = 0; i < W * H; i++)
            {
                if (q[i].Mask == 0) continue;
                anyQ = true;
                for (int e = 0; e < 32 && !anyDiag; e++)
                    if ((q[i].Mask & (1 << e)) != 0 && q[i].StyleOf(e) == 1) anyDiag = true;
            }
            // A floor whose quarter-tile walls are all empty gets neither a split nor any
            // quarter-tile lines.
            if (!anyQ) return;
            bool partition = true;

            List<Vector2[]> qWall = null, qFence = null;
            // Wall and fence lines are built only when VM.UseWorld is set; otherwise both lists
            // stay null, and AddInBox ignores null lists.
            if (VM.UseWorld) BuildLines(q, W, H, out qWall, out qFence);

            int QW = W * 4, QH = H * 4, QN = QW * QH;
            bool parted = false;
            ushort[] cellRoom = null, newRoom = null;
            var affected = new HashSet<ushort>();
            var origOf = new Dictionary<ushort, ushort>();

            if (partition)
            {
            cellRoom = new ushort[QN];
            // Index i maps to quarter cell (i % QW, i / QW). QW is four cells per tile across.
            for (int i = 0; i < QN; i++) cellRoom[i] = OrigRoom(map, walls, i % QW, i / QW);

            // `parent` holds each cell's component label, with 0 meaning not yet visited.
            // comps[label] records the coarse room of that component, so labels start at 1 and
            // slot 0 is only a filler.
            var parent = new int[QN];
            var comps = new List<ushort>(); comps.Add(0);
            var stack = new Stack<int>();
            for (int s = 0; s < QN; s++)
            {
                // Cells of room 0 are never labelled, so they keep room 0 in newRoom.
                if (parent[s] != 0 || cellRoom[s] == 0) continue;
                int label = comps.Count;
                comps.Add(cellRoom[s]);
                parent[s] = label;
                stack.Push(s);
                while (stack.Count > 0)
                {
                    // Growth only joins cells of the same coarse room. Cut(x,y,…) tests the edge
                    // between x and x+1 (or y and y+1), which is why the west and north checks
                    // pass x-1 and y-1.
                    int id = stack.Pop();
                    int x = id % QW, y = id / QW;
                    ushort r = cellRoom[id];
                    // east
                    if (x + 1 < QW && parent[id + 1] == 0 && cellRoom[id + 1] == r && !Cut(walls, q, W, H, x, y, true))
                    { parent[id + 1] = label; stack.Push(id + 1); }
                    // west
                    if (x > 0 && parent[id - 1] == 0 && cellRoom[id - 1] == r && !Cut(walls, q, W, H, x - 1, y, true))
                    { parent[id - 1] = label; stack.Push(id - 1); }
                    // south
                    if (y + 1 < QH && parent[id + QW] == 0 && cellRoom[id + QW] == r && !Cut(walls, q, W, H, x, y, false))
                    { parent[id + QW] = label; stack.Push(id + QW); }
                    // north
                    if (y > 0 && parent[id - QW] == 0 && cellRoom[id - QW] == r && !Cut(walls, q, W, H, x, y - 1, false))
                    { parent[id - QW] = label; stack.Push(id - QW); }
                }
            }

            var newLabel = new ushort[comps.Count];
            var keptFirst = new HashSet<ushort>();
            for (int l = 1; l < comps.Count; l++)
            {
                ushort o = comps[l];
                // Because the scan runs in index order, the component holding a room's first cell
                // in row-major order keeps the room's id. Labels for unknown rooms also keep their
                // id, as do all labels once the list reaches 32767. That limit keeps ids within
                // the 15 bits of the second half of a packed tile.
                if (o >= rooms.Count || keptFirst.Add(o) || rooms.Count >= 32767) { newLabel[l] = o; continue; }
                var src = rooms[o];
                ushort id = (ushort)rooms.Count;
                // The new room copies its flags from the source and shares the source's WallObs
                // reference. Bounds and Area are only placeholders here, and ApplySplit recomputes
                // them. IsOutside is set again by Relink.
                rooms.Add(new VMRoom
                {
                    RoomID = id,
                    LightBaseRoom = src.LightBaseRoom,
                    Floor = src.Floor,
                    IsOutside = false,
                    IsPool = src.IsPool,
                    Unroutable = src.Unroutable,
                    AdjRooms = new HashSet<ushort>(),
                    WallObs = src.WallObs,
                    SupportRooms = new List<ushort>(),
                    Bounds = src.Bounds,
                    Area = src.Area
                });
                newLabel[l] = id;
                // Both the source room and its new piece are marked affected, and origOf maps each
                // new id back to its source, for the area split and the adjacency rebuild.
                affected.Add(o);
                affected.Add(id);
                origOf[id] = o;
                parted = true;
            }

            if (parted)
            {
                newRoom = new ushort[QN];
                // newRoom is the final per-cell room: the piece id for labelled cells, and room 0
                // elsewhere.
                for (int i = 0; i < QN; i++) newRoom[i] = parent[i] == 0 ? cellRoom[i] : newLabel[parent[i]];
            }
            }

            if (parted)
                ApplySplit(map, walls, q, rooms, first, floor, context, cellRoom, newRoom, affected, origOf, qWall, qFence);
            else if (VM.UseWorld) AddQuarterLines(rooms, first, qWall, qFence);
        }

        private static void ApplySplit(VMRoomMap map, WallTile[] walls, PellenorQWall[] q, List<VMRoom> rooms,
            int first, sbyte floor, VMContext context, ushort[] cellRoom, ushort[] newRoom,
            HashSet<ushort> affected, Dictionary<ushort, ushort> origOf,
            List<Vector2[]> qWall, List<Vector2[]> qFence)
        {
            // Expects cellRoom and newRoom from Split, with one entry per quarter cell.
            int W = map.Width, H = map.Height, QW = W * 4, QH = H * 4, QN = QW * QH;
            ushort[] tiles = null;
            var labels = new List<ushort>(16);
            var counts = new List<int>(16);
            for (int tj = 0; tj < H; tj++)
            for (int ti = 0; ti < W; ti++)
            {
                // b is the index of the tile's top-left quarter cell in the quarter grid.
                int b = ti * 4 + tj * 4 * QW;
                bool touched = false;
                for (int dj = 0; dj < 4 && !touched; dj++)
                for (int di = 0; di < 4; di++)
                    if (affected.Contains(cellRoom[b + di + dj * QW])) { touched = true; break; }
                // Tiles that held no cell of an affected room keep their map entry unchanged.
                if (!touched) continue;

                labels.Clear();
                counts.Clear();
                for (int dj = 0; dj < 4; dj++)
                for (int di = 0; di < 4; di++)
                {
                    // labels and counts form a small list of each distinct new room in the tile
                    // and how many of its 16 cells it holds.
                    ushort r = newRoom[b + di + dj * QW];
                    int k = labels.IndexOf(r);
                    if (k < 0) { labels.Add(r); counts.Add(1); }
                    else counts[k]++;
                }

                int c = ti + tj * W;
                uint packed = map.Map[c];
                ushort coarseTL = (ushort)packed, coarseBR = (ushort)((packed >> 16) & 0x7fff);
                if (labels.Count == 1)
                {
                    // A tile that lies wholly in one piece becomes a plain tile, with the same id
                    // in both halves.
                    map.Map[c] = (uint)labels[0] | ((uint)labels[0] << 16);
                    continue;
                }

                /* A diagonal tile whose two halves each stayed in one piece keeps its
                   halves, now pointing at those pieces. */
                if (coarseTL != coarseBR)
                {
                    // tlR and brR take the piece first seen on each side of the diagonal. A
                    // second, different piece on the same side drops the tile to the general case
                    // below.
                    ushort tlR = 0, brR = 0;
                    bool ok = true;
                    for (int dj = 0; dj < 4 && ok; dj++)
                    for (int di = 0; di < 4; di++)
                    {
                        int idx = b + di + dj * QW;
                        if (cellRoom[idx] == coarseTL)
                        {
                            if (tlR == 0) tlR = newRoom[idx];
                            else if (tlR != newRoom[idx]) { ok = false; break; }
                        }
                        else if (cellRoom[idx] == coarseBR)
                        {
                            if (brR == 0) brR = newRoom[idx];
                            else if (brR != newRoom[idx]) { ok = false; break; }
                        }
                    }
                    if (ok && tlR != 0 && brR != 0)
                    {
                        map.Map[c] = (uint)tlR | ((uint)brR << 16);
                        // Bit 31 of the old entry is carried into the new diagonal entry.
                        map.Map[c] |= packed & 0x80000000u;
                        continue;
                    }
                }

                /* Otherwise the tile's largest piece becomes its first half and the second
                   largest its second half; the tile's cells go into the quarter-tile map. */
                int top = 0;
                // Ties go to the lower room id, so the outcome does not depend on scan order.
                for (int k = 1; k < labels.Count; k++)
                    if (counts[k] > counts[top] || (counts[k] == counts[top] && labels[k] < labels[top])) top = k;
                // labels holds at least two rooms here, so sec always ends at a valid index.
                int sec = -1;
                for (int k = 0; k < labels.Count; k++)
                    if (k != top && (sec < 0 || counts[k] > counts[sec] || (counts[k] == counts[sec] && labels[k] < labels[sec]))) sec = k;

                // For example, a tile holding room 5 in 10 cells, room 7 in 4 and room 9 in 2 gets
                // 5 in its low half and 7 in its high half. Room 9 is recorded only in the quarter
                // grid.
                map.Map[c] = (uint)labels[top] | ((uint)labels[sec] << 16);
                // Allocated only when a tile needs it; if none does, PellenorQMap stays null.
                if (tiles == null) tiles = new ushort[QN];
                for (int dj = 0; dj < 4; dj++)
                for (int di = 0; di < 4; di++) tiles[b + di + dj * QW] = newRoom[b + di + dj * QW];
            }

            map.PellenorQMap = tiles;

            /* the tile bounds and cell counts */
            var minX = new Dictionary<ushort, int>();
            var minY = new Dictionary<ushort, int>();
            var maxX = new Dictionary<ushort, int>();
            var maxY = new Dictionary<ushort, int>();
            var cnt = new Dictionary<ushort, int>();
            // Bounds are in tiles: `i % QW >> 2` divides the quarter column by four, because %
            // binds before >>.
            for (int i = 0; i < QN; i++)
            {
                ushort r = newRoom[i];
                if (!affected.Contains(r)) continue;
                int qx = i % QW >> 2, qy = i / QW >> 2;
                cnt[r] = cnt.TryGetValue(r, out int n) ? n + 1 : 1;
                if (!minX.TryGetValue(r, out int v) || qx < v) minX[r] = qx;
                if (!minY.TryGetValue(r, out v) || qy < v) minY[r] = qy;
                if (!maxX.TryGetValue(r, out v) || qx > v) maxX[r] = qx;
                if (!maxY.TryGetValue(r, out v) || qy > v) maxY[r] = qy;
            }
            /* Each piece gets the source room's area in proportion to its cells, at
               least one. */
            var originalCnt = new Dictionary<ushort, int>();
            // originalCnt sums the cells of a source room and of all pieces split from it, keyed
            // by the source id.
            foreach (ushort r in affected)
            {
                if (!origOf.TryGetValue(r, out ushort o)) o = r;
                originalCnt[o] = (originalCnt.TryGetValue(o, out int c) ? c : 0) + (cnt.TryGetValue(r, out int n) ? n : 0);
            }
            var originalArea = new Dictionary<ushort, int>();
            // The source areas are read before the loop below overwrites rooms[r].Area, since that
            // loop also rewrites the source rooms.
            foreach (ushort r in affected)
                if (!origOf.TryGetValue(r, out _)) originalArea[r] = rooms[r].Area;
            foreach (ushort r in affected)
            {
                var rv = rooms[r];
                if (!origOf.TryGetValue(r, out ushort o)) o = r;
                cnt.TryGetValue(r, out int n);
                if (n > 0) rv.Bounds = new Rectangle(minX[r], minY[r], maxX[r] - minX[r] + 1, maxY[r] - minY[r] + 1);
                int totalCells = originalCnt[o];
                int state = originalArea.TryGetValue(o, out int s) ? s : 0;
                // For example, an area of 40 over 128 cells gives 30 to a piece of 96 cells and 10
                // to a piece of 32. Math.Round rounds halves to even, and a piece never drops
                // below 1.
                rv.Area = (ushort)Math.Max(1, totalCells > 0 ? (int)Math.Round(state * (double)n / totalCells) : 1);
                rooms[r] = rv;
            }

            /* adjacency from the new grid, across walkable edges */
            var links = new HashSet<long>();
            // Each right and down neighbour pair is tested once. Only pairs touching an affected
            // room count.
            for (int i = 0; i < QN; i++)
            {
                int qx = i % QW, qy = i / QW;
                ushort a = newRoom[i];
                if (qx + 1 < QW)
                {
                    ushort b = newRoom[i + 1];
                    // Blocked counts only solid walls, while Cut counts fences too. Pieces parted
                    // by a fence therefore stay adjacent, and Relink later gives them one light
                    // base.
                    if (a != b && (affected.Contains(a) || affected.Contains(b)) && !Blocked(walls, q, W, H, qx, qy, true))
                        links.Add(Pair(a, b));
                }
                if (qy + 1 < QH)
                {
                    ushort b = newRoom[i + QW];
                    if (a != b && (affected.Contains(a) || affected.Contains(b)) && !Blocked(walls, q, W, H, qx, qy, false))
                        links.Add(Pair(a, b));
                }
            }
            /* forget the old links of what was split, then wire its pieces back together */
            for (int r = first; r < rooms.Count; r++)
            {
                // Rooms from `first` on are rebuilt: affected rooms start empty, and the others
                // drop every link to an affected room before the collected links are added back.
                var rv = rooms[r];
                if (affected.Contains((ushort)r)) rv.AdjRooms = new HashSet<ushort>();
                else if (rv.AdjRooms != null) rv.AdjRooms.RemoveWhere(x => affected.Contains(x));
                else rv.AdjRooms = new HashSet<ushort>();
                rooms[r] = rv;
            }
            foreach (long l in links)
            {
                // Pair stores the lower id in the high bits. Links to rooms below `first`, such as
                // room 0 when first is above 0, are dropped.
                ushort a = (ushort)(l >> 16), b = (ushort)(l & 0xffff);
                if (a >= first && b >= first && a < rooms.Count && b < rooms.Count)
                { rooms[a].AdjRooms.Add(b); rooms[b].AdjRooms.Add(a); }
            }

            // Relink must run after adjacency is rebuilt, because its outside test and its light
            // groups both walk AdjRooms.
            Relink(rooms, first, qWall, qFence);

            /* quarter cells inside a doorway stay passable */
            var doors = context?.PellenorQuarterDoors((sbyte)(floor + 1));
            // Takes quarter-cell coordinates and compares them in 4-unit steps. d[0] == 0 picks x
            // as the coordinate along the door.
            Func<int, int, bool> doorOn = (cx, cy) =>
            {
                if (doors == null) return false;
                int x = cx * 4, y = cy * 4;
                foreach (var d in doors)
                {
                    int v = d[0] == 0 ? x : y, t = d[0] == 0 ? y : x;
                    // The cell's 4-unit span must lie inside [d[2], d[3]] along the door and
                    // within 16 units of d[1] across it. For example, with d = {0,64,32,48}, x may
                    // be 32 to 44 and y 48 to 76.
                    if (v >= d[2] && v + 4 <= d[3] && t >= d[1] - 16 && t + 4 <= d[1] + 16) return true;
                }
                return false;
            };

            /* quarter-tile layouts: the room's own obstacles, plus every quarter cell of
               the tiles it shares that belongs to another room */
            foreach (ushort r in affected)
            {
                var rv = rooms[r];
                var seg = map.GenerateRoomObs(r, (sbyte)(floor + 1), rv.Bounds, context);
                if (tiles != null)
                {
                    // The scan covers the room's bounds plus one tile on each side, clamped to the
                    // lot.
                    int i0 = Math.Max(0, rv.Bounds.X - 1), j0 = Math.Max(0, rv.Bounds.Y - 1);
                    int i1 = Math.Min(W, rv.Bounds.Right + 1), j1 = Math.Min(H, rv.Bounds.Bottom + 1);
                    for (int tj = j0; tj < j1; tj++)
                    for (int ti = i0; ti < i1; ti++)
                    {
                        int b = ti * 4 + tj * 4 * QW;
                        // A zero first cell is taken to mean the tile has no entry in the quarter
                        // grid.
                        if (tiles[b] == 0 || !map.PellenorTileHas(ti, tj, r)) continue;
                        for (int dj = 0; dj < 4; dj++)
                        for (int di = 0; di < 4; di++)
                        {
                            if (tiles[b + di + dj * QW] == r) continue;
                            if (doorOn((ti * 4 + di), (tj * 4 + dj))) continue;
                            // Each quarter cell of another room becomes a 4×4 obstacle, in the
                            // same 16-units-per-tile space as the lines.
                            seg.Add(new VMObstacle((ti * 4 + di) * 4, (tj * 4 + dj) * 4,
                                (ti * 4 + di) * 4 + 4, (tj * 4 + dj) * 4 + 4));
                        }
                    }
                    map.OptimizeObstacles(seg);
                }
                rv.RoomObs = seg;
                // The routing set joins the room's wall obstacles (an empty list when null) with
                // the layout obstacles built above.
                rv.RoutingObstacles = VMObstacleSet.RoughBalanced((rv.WallObs ?? new List<VMObstacle>()).Concat(seg).ToList());
                rooms[r] = rv;
            }
        }

        /// <summary>
        /// Orders the pair so (a,b) and (b,a) give the same key. For example, Pair(9,4) =
        /// 4&lt;&lt;16 | 9.
        /// </summary>
        private static long Pair(ushort a, ushort b) { return a < b ? (long)a << 16 | b : (long)b << 16 | a; }

        // whether a wall separates the cell from its east (right) or south neighbour
        private static bool Cut(WallTile[] walls, PellenorQWall[] q, int W, int H, int cx, int cy, bool right)
        {
            // Counts any quarter edge, whatever its style, plus tile walls and diagonals. Split
            // uses it to decide where pieces end.
            if (right)
            {
                ushort s;
                if (QEdge(q, W, H, cx + 1, cy, 1, out s)) return true;
                // `cx + 1 & 3` parses as (cx+1) & 3. A nonzero value means both cells share a
                // tile, so only a diagonal can part them.
                if ((cx + 1 & 3) != 0) return SlantCut(walls, W, cx, cy, cx + 1, cy);
                int tx = (cx + 1) >> 2;
                // Stepping past the lot edge counts as a wall.
                if (tx >= W) return true;
                // On a tile border, the east tile's TopLeft segment is the wall between the cells.
                // For the south step, the TopRight segment of the tile below plays that role.
                return (walls[tx + (cy >> 2) * W].Segments & WallSegments.TopLeft) != 0;
            }
            else
            {
                ushort s;
                if (QEdge(q, W, H, cx, cy + 1, 0, out s)) return true;
                if ((cy + 1 & 3) != 0) return SlantCut(walls, W, cx, cy, cx, cy + 1);
                int ty = (cy + 1) >> 2;
                if (ty >= H) return true;
                return (walls[(cx >> 2) + ty * W].Segments & WallSegments.TopRight) != 0;
            }
        }

        /* whether a diagonal in the cell's tile puts the two cells on opposite sides */
        private static bool SlantCut(WallTile[] walls, int W, int cx, int cy, int dx, int dy)
        {
            // Assumes both cells lie in the tile of (cx,cy). Cut and Blocked call it only for
            // steps inside one tile.
            var ws = walls[(cx >> 2) + (cy >> 2) * W].Segments;
            if ((ws & (WallSegments.VerticalDiag | WallSegments.HorizontalDiag)) == 0) return false;
            // seen/other is the centre of the first cell and left/right the centre of the second,
            // both in the tile's 16-unit space.
            int seen = (cx & 3) * 4 + 2, other = (cy & 3) * 4 + 2;
            int left = (dx & 3) * 4 + 2, right = (dy & 3) * 4 + 2;
            // For example, cells (1,1) and (2,1) have centres (6,6) and (10,6). Against a vertical
            // diagonal, 0 > 0 is false and 4 > 0 is true, so the diagonal parts them. The
            // horizontal test compares each centre's sum against 15.
            if ((ws & WallSegments.VerticalDiag) > 0) return (seen - other > 0) != (left - right > 0);
            return (seen + other > 15) != (left + right > 15);
        }

        /* whether a solid wall stops the walk from the cell to its east (right) or
           south neighbour */
        private static bool Blocked(WallTile[] walls, PellenorQWall[] q, int W, int H, int cx, int cy, bool right)
        {
            // Same steps as Cut, except that each wall must be style 1 to block.
            int ti = cx >> 2, tj = cy >> 2;
            if (right)
            {
                if (Solid(q, W, H, cx + 1, cy, 1)) return true;
                if ((cx + 1 & 3) == 0)
                {
                    int t = (cx + 1) >> 2;
                    if (t >= W) return true;
                    var o = walls[t + tj * W];
                    // A border step ends here. Steps inside a tile fall through to the diagonal
                    // test below.
                    return (o.Segments & WallSegments.TopLeft) != 0 && o.TopLeftStyle == 1;
                }
            }
            else
            {
                if (Solid(q, W, H, cx, cy + 1, 0)) return true;
                if ((cy + 1 & 3) == 0)
                {
                    int t = (cy + 1) >> 2;
                    if (t >= H) return true;
                    var o = walls[ti + t * W];
                    return (o.Segments & WallSegments.TopRight) != 0 && o.TopRightStyle == 1;
                }
            }
            // The diagonal's style is read from TopRightStyle.
            var tile = walls[ti + tj * W];
            return (tile.Segments & WallSegments.AnyDiag) != 0 && tile.TopRightStyle == 1
                && SlantCut(walls, W, cx, cy, right ? cx + 1 : cx, right ? cy : cy + 1);
        }

        private static void Relink(List<VMRoom> rooms, int first, List<Vector2[]> qWall, List<Vector2[]> qFence)
        {
            // Regroups rooms from `first` on into light groups, one per connected set in AdjRooms,
            // and sets each room's IsOutside.
            int n = rooms.Count;
            // Light bases and line lists are copied out first, because the loop below overwrites
            // them room by room.
            var basesL = new ushort[n];
            var wallL = new Dictionary<ushort, List<Vector2[]>>();
            var fenceL = new Dictionary<ushort, List<Vector2[]>>();
            for (int r = first; r < n; r++)
            {
                var rv = rooms[r];
                basesL[r] = rv.LightBaseRoom;
                if (rv.WallLines != null) wallL[(ushort)r] = rv.WallLines;
                if (rv.FenceLines != null) fenceL[(ushort)r] = rv.FenceLines;
            }

            var reach = new bool[n];
            var q = new Queue<int>();
            // Every room reachable from room `first` through adjacency is marked outside, and
            // every other room inside.
            reach[first] = true;
            q.Enqueue(first);
            while (q.Count > 0)
            {
                int r = q.Dequeue();
                foreach (var a in rooms[r].AdjRooms)
                    if (a >= first && a < n && !reach[a]) { reach[a] = true; q.Enqueue(a); }
            }

            var seen = new bool[n];
            for (int start = first; start < n; start++)
            {
                // start rises, so the first room reached in each group is its lowest index, and
                // that room becomes the group's light base.
                if (seen[start]) continue;
                var comp = new List<int>();
                seen[start] = true;
                q.Enqueue(start);
                while (q.Count > 0)
                {
                    int r = q.Dequeue();
                    comp.Add(r);
                    foreach (var a in rooms[r].AdjRooms)
                        if (a >= first && a < n && !seen[a]) { seen[a] = true; q.Enqueue(a); }
                }

                ushort bestBase = (ushort)start;

                List<Vector2[]> allWall = null, allFence = null;
                if (VM.UseWorld)
                {
                    allWall = new List<Vector2[]>(); allFence = new List<Vector2[]>();
                    var bases = new HashSet<ushort>();
                    Rectangle box = rooms[comp[0]].Bounds;
                    // The group's lines are the old lines of every former light base among its
                    // members, plus the quarter-tile lines inside the union of their bounds.
                    foreach (int rr in comp) { bases.Add(basesL[rr]); box = Rectangle.Union(box, rooms[rr].Bounds); }
                    foreach (ushort b in bases)
                    {
                        if (wallL.TryGetValue(b, out var w)) allWall.AddRange(w);
                        if (fenceL.TryGetValue(b, out var f)) allFence.AddRange(f);
                    }
                    AddInBox(allWall, qWall, box);
                    AddInBox(allFence, qFence, box);
                }

                var support = new List<ushort>();
                foreach (int rr in comp)
                {
                    var rv = rooms[rr];
                    rv.IsOutside = reach[rr];
                    rv.LightBaseRoom = bestBase;
                    // The base holds the shared support list, and every member, the base included,
                    // is added to it. The other members get empty lists and no lines.
                    rv.SupportRooms = rr == bestBase ? support : new List<ushort>();
                    rv.WallLines = rr == bestBase ? allWall : null;
                    rv.FenceLines = rr == bestBase ? allFence : null;
                    rooms[rr] = rv;
                    support.Add((ushort)rr);
                }
            }
        }

        private static void AddInBox(List<Vector2[]> to, List<Vector2[]> lines, Rectangle tiles)
        {
            // Adds every line whose bounding box overlaps the tile rectangle grown by one tile on
            // each side. Lines are added by reference.
            if (to == null || lines == null) return;
            // For example, Bounds (2,3,4,2) gives x from 16 to 112 and y from 32 to 96.
            float minx = (tiles.X - 1) * 16, miny = (tiles.Y - 1) * 16;
            float maxx = (tiles.Right + 1) * 16, maxy = (tiles.Bottom + 1) * 16;
            foreach (var l in lines)
            {
                float lx0 = Math.Min(l[0].X, l[1].X), lx1 = Math.Max(l[0].X, l[1].X);
                float ly0 = Math.Min(l[0].Y, l[1].Y), ly1 = Math.Max(l[0].Y, l[1].Y);
                if (lx1 < minx || lx0 > maxx || ly1 < miny || ly0 > maxy) continue;
                to.Add(l);
            }
        }

        /* when nothing was split, each light base room takes the quarter-tile lines
           inside the box of itself and the rooms it supports */
        private static void AddQuarterLines(List<VMRoom> rooms, int first, List<Vector2[]> qWall, List<Vector2[]> qFence)
        {
            // Leaves the light grouping as it is and only appends lines.
            for (int r = first; r < rooms.Count; r++)
            {
                var rv = rooms[r];
                // Only a light base room, one whose LightBaseRoom is its own index, receives
                // lines.
                if (rv.LightBaseRoom != r) continue;
                Rectangle box = rv.Bounds;
                if (rv.SupportRooms != null)
                    foreach (ushort s in rv.SupportRooms)
                        if (s < rooms.Count) box = Rectangle.Union(box, rooms[s].Bounds);
                // Lines are appended to any existing lists.
                if (rv.WallLines == null) rv.WallLines = new List<Vector2[]>();
                if (rv.FenceLines == null) rv.FenceLines = new List<Vector2[]>();
                AddInBox(rv.WallLines, qWall, box);
                AddInBox(rv.FenceLines, qFence, box);
                rooms[r] = rv;
            }
        }

        /* the lot's quarter-tile wall plan as lines, straight runs of one kind combined;
           solid walls and fences go to separate lists */
        private static void BuildLines(PellenorQWall[] q, int W, int H, out List<Vector2[]> wall, out List<Vector2[]> fence)
        {
            // Coordinates use 4 units per quarter cell, so 16 units per tile, matching AddInBox.
            wall = new List<Vector2[]>();
            fence = new List<Vector2[]>();
            int QW = W * 4, QH = H * 4;
            for (int axis = 0; axis < 2; axis++)
            {
                int lines = axis == 0 ? QH : QW, span = axis == 0 ? QW : QH;
                for (int l = 0; l < lines; l++)
                {
                    int run = -1; int kind = 0;
                    // k runs one step past the span. That step reads as open = 0 and closes any
                    // run still open at the end of the row or column.
                    for (int k = 0; k <= span; k++)
                    {
                        ushort s = 0;
                        // open is 0 for no edge, 1 for a solid wall and 2 for any other style.
                        int open = k < span && (axis == 0 ? QEdge(q, W, H, k, l, 0, out s) : QEdge(q, W, H, l, k, 1, out s)) ? (s == 1 ? 1 : 2) : 0;
                        // For example, row 2 with style-1 edges at k = 3 to 5 and a style-2 edge
                        // at 6 gives a wall from (12,8) to (24,8) and a fence from (24,8) to
                        // (28,8).
                        if (run >= 0 && open != kind)
                        {
                            Vector2[] line = axis == 0
                                ? new[] { new Vector2(run * 4, l * 4), new Vector2(k * 4, l * 4) }
                                : new[] { new Vector2(l * 4, run * 4), new Vector2(l * 4, k * 4) };
                            (kind == 1 ? wall : fence).Add(line);
                            run = -1;
                        }
                        // A new run starts at the current edge right after the previous run is
                        // closed, so two kinds that touch share an end point.
                        if (open != 0 && run < 0) { run = k; kind = open; }
                    }
                }
            }
        }
    }
}
