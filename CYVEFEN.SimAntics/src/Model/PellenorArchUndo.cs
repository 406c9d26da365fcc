/*
 * Records each player's architecture commits as reversible steps and replays them on undo or redo.
 * Take copies the walls, floors, quarter floors and walls, heights and grass before a commit, and
 * Record hands that copy to Diff, which lists every cell that differs afterwards and stamps the
 * list with a hash signature. A stored step is found by its signature in the player's History,
 * turned into a RESTORE command plus one record per change by Build and Encode, and rebuilt by
 * Decode, which rejects it if the recomputed signature differs. Matches and Valid are meant to run
 * before Apply writes the values, and Moved then shifts the step to the opposite stack.
 */
using CYVEFEN.LotView.Model;
using System;
using System.Collections.Generic;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// Undo/redo for architecture edits, kept per player.
    /// A commit is recorded as one step: the difference between a snapshot taken
    /// before it (Take) and the lot after it (Diff). Steps travel as architecture
    /// commands (Encode/Decode) and are checked (Matches, Valid) before they are applied.
    /// </summary>
    public static class PellenorArchUndo
    {
        /// <summary>
        /// Selects which fields of a Change hold its values: Wall uses WFrom/WTo, QWall uses
        /// QFrom/QTo, and the other four use the integer From/To. The numeric values are hashed by
        /// SigOf, so renumbering them changes every signature.
        /// </summary>
        public enum Part : byte { Wall = 0, Floor = 1, Height = 2, Grass = 3, QFloor = 4, QWall = 5 }

        /// <summary>
        /// The seven WallTile fields an undo step stores and compares: segments, four patterns and
        /// two styles.
        /// </summary>
        public struct Wall
        {
            public WallSegments Seg;
            public ushort TLP, TRP, BLP, BRP;
            public ushort TLS, TRS;

            /// <summary>
            /// Copies only the seven tracked fields; anything else on the tile takes no part in
            /// Diff or Same.
            /// </summary>
            public static Wall Of(WallTile t)
            {
                return new Wall { Seg = t.Segments,
                    TLP = t.TopLeftPattern, TRP = t.TopRightPattern,
                    BLP = t.BottomLeftPattern, BRP = t.BottomRightPattern,
                    TLS = t.TopLeftStyle, TRS = t.TopRightStyle };
            }

            /// <summary>
            /// Compares all seven fields, so a change to a single pattern or style is enough to
            /// count the tile as changed.
            /// </summary>
            public bool Same(Wall o) { return Seg == o.Seg && TLP == o.TLP && TRP == o.TRP && BLP == o.BLP && BRP == o.BRP && TLS == o.TLS && TRS == o.TRS; }

            /// <summary>
            /// Writes the seven fields onto the tile passed in and returns it. Other fields keep
            /// the values of that tile, which is why Apply and Valid pass the tile currently on the
            /// lot.
            /// </summary>
            public WallTile Into(WallTile t)
            {
                t.Segments = Seg;
                t.TopLeftPattern = TLP; t.TopRightPattern = TRP;
                t.BottomLeftPattern = BLP; t.BottomRightPattern = BRP;
                t.TopLeftStyle = TLS; t.TopRightStyle = TRS;
                return t;
            }
        }

        /// <summary>
        /// One changed cell with its value before and after the commit. Off is a flat index; with a
        /// width of 64, Off 130 is x 2, y 2.
        /// </summary>
        public class Change
        {
            public Part P;
            public sbyte Level;   // 1-based; 1 for the terrain parts
            public ushort Off;    // y * width + x
            public Wall WFrom, WTo;
            public int From, To;   // floor pattern, height, grass byte or quarter floor id
            public PellenorQWall QFrom, QTo;   // QWall only
        }

        /// <summary>
        /// One commit's changes in the order Diff found them: by story walls, floors, quarter
        /// floors and quarter walls, then heights, then grass.
        /// </summary>
        public class Step
        {
            public int Sig;          // change set and order only, not the client call
            /// <summary>
            /// Set by Record. Encode sends it negated for an undo and positive for a redo; SigOf
            /// does not hash it.
            /// </summary>
            public int Cost;
            /// <summary>
            /// True when any wall, floor, quarter wall or quarter floor changed, and false for
            /// terrain-only steps.
            /// </summary>
            public bool Walls;
            public List<Change> Changes = new List<Change>();
        }

        /// <summary>redo holds what undo removed; cleared when a new edit arrives</summary>
        public class History
        {
            /// <summary>
            /// Undo stack, newest last; Undone is the redo stack. Each is capped at MaxSteps, with
            /// the oldest steps dropped first.
            /// </summary>
            public List<Step> Done = new List<Step>();
            public List<Step> Undone = new List<Step>();
        }

        /// <summary>
        /// Copies of the lot's arrays at one moment. QF and QW stay null when the lot has no
        /// quarter floors.
        /// </summary>
        public class Snap
        {
            public WallTile[][] Walls;
            public FloorTile[][] Floors;
            public short[] H;
            public byte[] G;
            public ushort[][] QF;
            public PellenorQWall[][] QW;
        }

        /// <summary>a commit with more changes than this is not kept for undo</summary>
        public const int MaxChanges = 6000;

        /// <summary>
        /// Depth of each stack. Record and Moved remove from index 0 until the count is back to 60.
        /// </summary>
        public const int MaxSteps = 60;

        /// <summary>
        /// Must be called before the commit runs, and its result passed to Record afterwards; Diff
        /// compares this copy with the live lot.
        /// </summary>
        public static Snap Take(VMArchitecture a)
        {
            // Each story's array is cloned, so later edits to the lot's arrays do not reach the
            // snapshot's arrays.
            var s = new Snap { Walls = new WallTile[a.Stories][], Floors = new FloorTile[a.Stories][] };
            for (int n = 0; n < a.Stories; n++)
            {
                s.Walls[n] = (WallTile[])a.Walls[n].Clone();
                s.Floors[n] = (FloorTile[])a.Floors[n].Clone();
            }
            // Quarter walls are copied only together with quarter floors, keyed on the floors
            // being present.
            if (a.PellenorQFloors != null)
            {
                s.QF = new ushort[a.Stories][];
                s.QW = new PellenorQWall[a.Stories][];
                for (int n = 0; n < a.Stories; n++)
                {
                    s.QF[n] = (ushort[])a.PellenorQFloors[n].Clone();
                    s.QW[n] = (PellenorQWall[])a.PellenorQWalls[n].Clone();
                }
            }
            // Terrain arrays are per lot, not per story, so they are copied once.
            s.H = (short[])a.Terrain.Heights.Clone();
            s.G = (byte[])a.Terrain.GrassState.Clone();
            return s;
        }

        /// <summary>what a commit changed: walls, floors, quarter floors and walls, heights and grass.</summary>
        public static Step Diff(Snap s, VMArchitecture a)
        {
            // Walks the stories the lot has now, so Take must be used on the same lot without a
            // story count change in between.
            var step = new Step();
            for (int n = 0; n < a.Stories; n++)
            {
                var w0 = s.Walls[n]; var w1 = a.Walls[n];
                var f0 = s.Floors[n]; var f1 = a.Floors[n];
                // Only indices present in both arrays are compared; cells beyond the shorter one
                // are not recorded.
                int c = Math.Min(w0.Length, w1.Length);
                for (int i = 0; i < c; i++)
                {
                    // Level is stored 1-based, so story index 0 becomes Level 1.
                    var a0 = Wall.Of(w0[i]); var a1 = Wall.Of(w1[i]);
                    if (!a0.Same(a1)) step.Changes.Add(new Change { P = Part.Wall, Level = (sbyte)(n + 1), Off = (ushort)i, WFrom = a0, WTo = a1 });
                }
                c = Math.Min(f0.Length, f1.Length);
                for (int i = 0; i < c; i++)
                {
                    if (f0[i].Pattern != f1[i].Pattern) step.Changes.Add(new Change { P = Part.Floor, Level = (sbyte)(n + 1), Off = (ushort)i, From = f0[i].Pattern, To = f1[i].Pattern });
                }
                if (s.QF != null && a.PellenorQFloors != null)
                {
                    var f0q = s.QF[n]; var f1q = a.PellenorQFloors[n];
                    for (int i = 0; i < Math.Min(f0q.Length, f1q.Length); i++)
                    {
                        if (f0q[i] != f1q[i]) step.Changes.Add(new Change { P = Part.QFloor, Level = (sbyte)(n + 1), Off = (ushort)i, From = f0q[i], To = f1q[i] });
                    }
                    var w0q = s.QW[n]; var w1q = a.PellenorQWalls[n];
                    for (int i = 0; i < Math.Min(w0q.Length, w1q.Length); i++)
                    {
                        if (!w0q[i].Same(w1q[i])) step.Changes.Add(new Change { P = Part.QWall, Level = (sbyte)(n + 1), Off = (ushort)i, QFrom = w0q[i], QTo = w1q[i] });
                    }
                }
            }
            var h = a.Terrain.Heights;
            var g = a.Terrain.GrassState;
            for (int i = 0; i < Math.Min(h.Length, s.H.Length); i++)
            {
                if (h[i] != s.H[i]) step.Changes.Add(new Change { P = Part.Height, Level = 1, Off = (ushort)i, From = s.H[i], To = h[i] });
            }
            for (int i = 0; i < Math.Min(g.Length, s.G.Length); i++)
            {
                if (g[i] != s.G[i]) step.Changes.Add(new Change { P = Part.Grass, Level = 1, Off = (ushort)i, From = s.G[i], To = g[i] });
            }
            // Flags the step as a structural one as soon as the first wall, floor or quarter
            // change is seen.
            foreach (var x in step.Changes) if (x.P == Part.Wall || x.P == Part.Floor || x.P == Part.QWall || x.P == Part.QFloor) { step.Walls = true; break; }
            // The signature is taken last, after all changes are in place, because it covers the
            // count and order of Changes.
            step.Sig = SigOf(step);
            return step;
        }

        /// <summary>
        /// Hashes a step's changes into a positive odd int that serves as its id in the stacks and
        /// as a check on decoded packages. Cost and caller are not part of it, so the same change
        /// set always gets the same id.
        /// </summary>
        public static int SigOf(Step st)
        {
            unchecked
            {
                // FNV-1a: each value is fed as four bytes, lowest first, XORed into the hash and
                // multiplied by the FNV prime. unchecked lets the multiply wrap.
                uint h = 2166136261;
                Action<int> put = (v) =>
                {
                    for (int i = 0; i < 4; i++) { h ^= (byte)(v >> (i * 8)); h *= 16777619; }
                };
                // Hashing the count first means dropping a trailing change alters the result, even
                // when the rest matches.
                put(st.Changes.Count);
                foreach (var c in st.Changes)
                {
                    put((int)c.P); put(c.Level); put((int)c.Off);
                    if (c.P == Part.Wall)
                    {
                        foreach (var w in new[] { c.WFrom, c.WTo })
                        {
                            put((int)w.Seg);
                            // Two 16-bit fields go into one int, the same packing PutWall uses;
                            // TLP 3 and TRP 7 give 3 | 7 << 16 = 458755.
                            put(w.TLP | (w.TRP << 16)); put(w.BLP | (w.BRP << 16));
                            put(w.TLS | (w.TRS << 16));
                        }
                    }
                    else if (c.P == Part.QWall)
                    {
                        foreach (var w in new[] { c.QFrom, c.QTo })
                        {
                            put((int)w.Mask);
                            put(w.Pattern | (w.Style << 16));
                            if (w.Side != null)
                            {
                                for (int i = 0; i < PellenorQWall.SideLength; i++)
                                {
                                    // Only non-zero side entries are hashed, with index and value
                                    // combined, so a null Side and an all-zero Side give the same
                                    // hash, matching how Same treats them.
                                    if (w.SideAt(i) != 0) put(i | (w.SideAt(i) << 8));
                                }
                            }
                        }
                    }
                    else { put(c.From); put(c.To); }
                }
                // Clearing the top bit keeps the value non-negative and OR 1 makes it odd, so it
                // is never 0. A hash of 0x80000000 becomes 1.
                return (int)(h & 0x7fffffff) | 1;
            }
        }

        /// <summary>does the lot hold the state a step leaves it in? (redo/undo sanity)</summary>
        public static bool Matches(VMArchitecture a, Step st, bool back)
        {
            // back true checks the lot is in the step's end state, ready for undo; back false
            // checks its start state, ready for redo. Each change must match, and a level or
            // offset outside the lot counts as a mismatch.
            foreach (var c in st.Changes)
            {
                // Level is 1-based; terrain parts carry Level 1 and ignore n.
                int n = c.Level - 1;
                switch (c.P)
                {
                    case Part.Wall:
                        if (n < 0 || n >= a.Stories || c.Off >= a.Walls[n].Length) return false;
                        if (!Wall.Of(a.Walls[n][c.Off]).Same(back ? c.WTo : c.WFrom)) return false;
                        break;
                    case Part.Floor:
                        if (n < 0 || n >= a.Stories || c.Off >= a.Floors[n].Length) return false;
                        if (a.Floors[n][c.Off].Pattern != (back ? c.To : c.From)) return false;
                        break;
                    case Part.Height:
                        // Heights and grass are per lot, so only the offset is range-checked.
                        if (c.Off >= a.Terrain.Heights.Length || a.Terrain.Heights[c.Off] != (back ? c.To : c.From)) return false;
                        break;
                    case Part.Grass:
                        if (c.Off >= a.Terrain.GrassState.Length || a.Terrain.GrassState[c.Off] != (back ? c.To : c.From)) return false;
                        break;
                    case Part.QFloor:
                        if (a.PellenorQFloors == null || n < 0 || n >= a.Stories || c.Off >= a.PellenorQFloors[n].Length) return false;
                        if (a.PellenorQFloors[n][c.Off] != (back ? c.To : c.From)) return false;
                        break;
                    case Part.QWall:
                        if (a.PellenorQWalls == null || n < 0 || n >= a.Stories || c.Off >= a.PellenorQWalls[n].Length) return false;
                        if (!a.PellenorQWalls[n][c.Off].Same(back ? c.QTo : c.QFrom)) return false;
                        break;
                }
            }
            return true;
        }

        /// <summary>are the changes a step would apply valid where they would land?
        /// Walls go through the wall placement rules, floors through theirs,
        /// terrain through the slope rules.</summary>
        public static bool Valid(VMArchitecture a, Step st, bool back)
        {
            // Runs the lot's own placement checks on the values the step would write. Unlike
            // Matches it does not range-check level or offset, so Matches should come first.
            var ctx = a.Context;
            int w = a.Width;
            bool walls = false;
            // Only whole walls count here: quarter walls and floors in the step do not lift the
            // support rule for upper floors.
            foreach (var c in st.Changes) if (c.P == Part.Wall) { walls = true; break; }
            Dictionary<int, int> heights = null;
            foreach (var c in st.Changes)
            {
                // Turns the flat offset back into tile x and y with the architecture width; width
                // 64 and Off 130 give 2, 2.
                short x = (short)(c.Off % w);
                short y = (short)(c.Off / w);
                LotTilePos pos = LotTilePos.FromBigTile(x, y, c.Level);
                switch (c.P)
                {
                    case Part.Wall:
                        var o = a.Walls[c.Level - 1][c.Off];
                        var v = back ? c.WFrom : c.WTo;
                        // A wall segment that is set now, absent in the target and marked occupied
                        // blocks the step. For example Segments 0b0110 with target 0b0100 and
                        // OccupiedWalls 0b0010 leaves 0b0010, which is not zero.
                        if (((int)o.Segments & ~(int)v.Seg & (int)o.OccupiedWalls) != 0) return false;
                        // The placement check is skipped when the segments do not change or when
                        // clipping is disabled. Otherwise it tests the target values laid onto the
                        // live tile.
                        if (v.Seg != o.Segments && !a.DisableClip && !ctx.CheckWallValid(pos, v.Into(o))) return false;
                        break;
                    case Part.Floor:
                        ushort p = (ushort)(back ? c.From : c.To);
                        if (!a.DisableClip && !ctx.CheckFloorValid(pos, new FloorTile { Pattern = p })) return false;
                        // a floor laid on an empty upper tile needs support below it, unless walls come with the step
                        if (!walls && !a.DisableClip && p > 0 && c.Level > 1 && a.Floors[c.Level - 1][c.Off].Pattern == 0
                            && a.Supported != null && a.Supported[c.Level - 2] != null && !a.Supported[c.Level - 2][c.Off]) return false;
                        break;
                    case Part.Height:
                        // Heights are collected first and checked together below, so neighbouring
                        // corners changed by the same step are seen at their new values.
                        if (heights == null) heights = new Dictionary<int, int>();
                        heights[c.Off] = back ? c.From : c.To;
                        break;
                }
            }
            // slope check for every cell whose corner heights the step changes
            if (heights != null && !a.DisableClip)
            {
                // Checks each cell around a changed corner once, reading the new heights where the
                // step sets them and the lot's heights elsewhere.
                var tr = a.Terrain;
                var done = new HashSet<int>();
                Func<int, int, int> hgt = (sx, sy) =>
                {
                    // The modulo keeps indices inside the terrain grid; at x = Width - 1 the
                    // right-hand corner read by x + 1 wraps to column 0.
                    sx = ((sx % tr.Width) + tr.Width) % tr.Width;
                    sy = ((sy % tr.Height) + tr.Height) % tr.Height;
                    int i = sy * tr.Width + sx, v;
                    return heights.TryGetValue(i, out v) ? v : tr.Heights[i];
                };
                foreach (int off in heights.Keys)
                {
                    int cx = off % tr.Width, cy = off / tr.Width;
                    // the four cells that share this height corner
                    for (int dxy = 0; dxy < 4; dxy++)
                    {
                        // dxy 0 to 3 give the cells at (cx, cy), (cx-1, cy), (cx-1, cy-1) and (cx,
                        // cy-1), the four cells having this corner.
                        int x = cx - (dxy == 1 || dxy == 2 ? 1 : 0), y = cy - (dxy < 2 ? 0 : 1);
                        // Cells off the grid are skipped, and done.Add returns false for a cell
                        // already checked through another corner.
                        if (x < 0 || y < 0 || x >= tr.Width || y >= tr.Height || !done.Add(y * tr.Width + x)) continue;
                        int t0 = hgt(x, y), t1 = hgt(x + 1, y), t2 = hgt(x + 1, y + 1), t3 = hgt(x, y + 1);
                        // A cell whose four corners are level needs no slope check.
                        if (t0 == t1 && t0 == t2 && t0 == t3) continue;
                        // A sloped cell must pass the slope check on every story, not only the
                        // ground.
                        for (sbyte sl = 1; sl <= a.Stories; sl++)
                        {
                            if (!ctx.CheckSlopeValid(LotTilePos.FromBigTile((short)x, (short)y, sl))) return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>applies a step to the lot: its end state, or its start state when back is set.</summary>
        public static void Apply(VMArchitecture a, Step st, bool back)
        {
            // Writes each change through the architecture's setters, taking From values when back
            // is set and To values otherwise. It checks nothing, so Matches and Valid belong
            // before it.
            int w = a.Width;
            var recost = new HashSet<int>();
            foreach (var c in st.Changes)
            {
                short x = (short)(c.Off % w);
                short y = (short)(c.Off / w);
                switch (c.P)
                {
                    case Part.Wall:
                        // The stored wall fields are laid onto the live tile, so fields the step
                        // does not hold keep their current values.
                        a.SetWall(x, y, c.Level, (back ? c.WFrom : c.WTo).Into(a.Walls[c.Level - 1][c.Off]));
                        break;
                    case Part.Floor:
                        a.SetFloor(x, y, c.Level, new FloorTile { Pattern = (ushort)(back ? c.From : c.To) }, true);
                        break;
                    case Part.Height:
                        a.SetTerrainHeight(x, y, (short)(back ? c.From : c.To));
                        // Objects are collected for re-placement only in real mode with the world
                        // in use.
                        if (a.RealMode && VM.UseWorld)
                        {
                            // A height sits at a cell corner, so the cells at the same offset, one
                            // left, one up and one up-left all touch it. At the top or left edge
                            // these offsets can go below 0.
                            recost.Add(c.Off); recost.Add(c.Off - 1); recost.Add(c.Off - w); recost.Add(c.Off - w - 1);
                        }
                        break;
                    case Part.Grass:
                        a.SetTerrainGrass(x, y, (byte)(back ? c.From : c.To));
                        break;
                    case Part.QFloor:
                        a.PellenorQFloors[c.Level - 1][c.Off] = (ushort)(back ? c.From : c.To);
                        // The flag passed to PellenorQChanged is false after a quarter floor write
                        // and true after a quarter wall write.
                        a.PellenorQChanged(false);
                        break;
                    case Part.QWall:
                        a.PellenorQWalls[c.Level - 1][c.Off] = back ? c.QFrom : c.QTo;
                        a.PellenorQChanged(true);
                        break;
                }
            }
            // a height change leaves the objects on the tiles beside it to be placed again
            foreach (int off in recost)
            {
                // Negative offsets come from corners on the top or left edge and have no cell.
                if (off < 0) continue;
                for (sbyte lvl = 1; lvl <= a.Stories; lvl++)
                {
                    var objs = a.Context.ObjectQueries.GetObjectsAt(LotTilePos.FromBigTile((short)(off % w), (short)(off / w), lvl));
                    // Setting Position to itself re-runs its setter for each object on the cell.
                    // ToArray takes a copy first, so the query result is not iterated while the
                    // setter runs.
                    if (objs != null) foreach (var e in objs.ToArray()) e.Position = e.Position;
                }
            }
        }

        /// <summary>
        /// Packs a wall into one command: offset in x, segments in y, patterns two per int in x2
        /// and y2, styles in pattern and style. GetWall reverses the packing exactly.
        /// </summary>
        static void PutWall(List<VMArchitectureCommand> l, VMArchitectureCommandType t, Change c, Wall wv)
        {
            l.Add(new VMArchitectureCommand
            {
                Type = t, x = c.Off, level = c.Level,
                y = (int)wv.Seg, x2 = wv.TLP | (wv.TRP << 16), y2 = wv.BLP | (wv.BRP << 16),
                pattern = wv.TLS, style = wv.TRS
            });
        }

        /// <summary>
        /// The casts to ushort keep the low 16 bits and the shifts recover the high ones, so 458755
        /// gives TLP 3 and TRP 7.
        /// </summary>
        static Wall GetWall(VMArchitectureCommand m)
        {
            return new Wall
            {
                Seg = (WallSegments)m.y,
                TLP = (ushort)m.x2, TRP = (ushort)(m.x2 >> 16), BLP = (ushort)m.y2, BRP = (ushort)(m.y2 >> 16),
                TLS = m.pattern, TRS = m.style
            };
        }

        /// <summary>the step as a package: the RESTORE command, then its records</summary>
        public static List<VMArchitectureCommand> Encode(Step st, bool redo, uint caller)
        {
            // The header carries the signature in x, 1 in y for redo and 0 for undo, and the cost
            // in x2. Decode expects to be pointed at this header.
            var l = new List<VMArchitectureCommand>();
            l.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_RESTORE, CallerUID = caller,
                x = st.Sig, y = redo ? 1 : 0, level = 1, x2 = redo ? st.Cost : -st.Cost });
            foreach (var c in st.Changes)
            {
                switch (c.P)
                {
                    case Part.Wall:
                        PutWall(l, VMArchitectureCommandType.PELLENOR_WALL_WAS, c, c.WFrom);
                        PutWall(l, VMArchitectureCommandType.PELLENOR_WALL, c, c.WTo);
                        break;
                    case Part.Floor:
                        l.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_FLOOR,
                            x = c.Off, level = c.Level, pattern = (ushort)c.From, style = (ushort)c.To });
                        break;
                    case Part.Height:
                        // The height is cast through short and then ushort so negative values
                        // survive: -5 travels as 65531 and Decode's short cast returns -5.
                        l.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_HEIGHT,
                            x = c.Off, level = 1, pattern = (ushort)(short)c.From, style = (ushort)(short)c.To });
                        break;
                    case Part.Grass:
                        l.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_GRASS,
                            x = c.Off, level = 1, pattern = (ushort)c.From, style = (ushort)c.To });
                        break;
                    case Part.QFloor:
                        l.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_QFLOOR_U,
                            x = c.Off, level = c.Level, pattern = (ushort)c.From, style = (ushort)c.To });
                        break;
                    case Part.QWall:
                        l.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_QWALL_U,
                            x = c.Off, level = c.Level, y = (int)c.QFrom.Mask, x2 = (int)c.QTo.Mask,
                            y2 = c.QFrom.Pattern | (c.QFrom.Style << 16), pattern = c.QTo.Pattern, style = c.QTo.Style });
                        // one row for each side value set in either state
                        for (int i = 0; i < PellenorQWall.SideLength; i++)
                        {
                            // Side entries that are zero in both states are not sent; Decode
                            // leaves them at zero.
                            if (c.QFrom.SideAt(i) == 0 && c.QTo.SideAt(i) == 0) continue;
                            l.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_QSIDE_U,
                                x = c.Off, level = c.Level, y = i, x2 = c.QFrom.SideAt(i), y2 = c.QTo.SideAt(i) });
                        }
                        break;
                }
            }
            // The caller id is written onto every command, records included, and each one is
            // stored back into the list.
            for (int i = 0; i < l.Count; i++)
            {
                var cmd = l[i]; cmd.CallerUID = caller; l[i] = cmd;
            }
            return l;
        }

        /// <summary>
        /// Rebuilds a step from the commands that follow the RESTORE header at index i. It stops at
        /// the first command that is not a record, and end is set to that index. Null means the
        /// records were malformed or the signature failed.
        /// </summary>
        public static Step Decode(List<VMArchitectureCommand> l, int i, out int end)
        {
            // Only the signature is read from the header; Cost stays 0 and the undo or redo flag
            // is not used here.
            var st = new Step { Sig = l[i].x };
            int n = i + 1;
            for (; n < l.Count; n++)
            {
                var c = l[n];
                if (c.Type == VMArchitectureCommandType.PELLENOR_WALL_WAS)
                {
                    // Each wall needs its earlier state immediately followed by its later state; a
                    // lone or unpaired earlier state ends decoding with null.
                    if (n + 1 >= l.Count || l[n + 1].Type != VMArchitectureCommandType.PELLENOR_WALL) { end = n; return null; }
                    st.Changes.Add(new Change { P = Part.Wall, Level = c.level, Off = (ushort)c.x, WFrom = GetWall(c), WTo = GetWall(l[n + 1]) });
                    n++;
                }
                else if (c.Type == VMArchitectureCommandType.PELLENOR_FLOOR)
                    st.Changes.Add(new Change { P = Part.Floor, Level = c.level, Off = (ushort)c.x, From = c.pattern, To = c.style });
                else if (c.Type == VMArchitectureCommandType.PELLENOR_HEIGHT)
                    st.Changes.Add(new Change { P = Part.Height, Level = 1, Off = (ushort)c.x, From = (short)c.pattern, To = (short)c.style });
                else if (c.Type == VMArchitectureCommandType.PELLENOR_GRASS)
                    st.Changes.Add(new Change { P = Part.Grass, Level = 1, Off = (ushort)c.x, From = c.pattern, To = c.style });
                else if (c.Type == VMArchitectureCommandType.PELLENOR_QFLOOR_U)
                    st.Changes.Add(new Change { P = Part.QFloor, Level = c.level, Off = (ushort)c.x, From = c.pattern, To = c.style });
                else if (c.Type == VMArchitectureCommandType.PELLENOR_QWALL_U)
                    st.Changes.Add(new Change { P = Part.QWall, Level = c.level, Off = (ushort)c.x,
                        QFrom = new PellenorQWall { Mask = (uint)c.y, Pattern = (ushort)c.y2, Style = (ushort)(c.y2 >> 16) },
                        QTo = new PellenorQWall { Mask = (uint)c.x2, Pattern = c.pattern, Style = c.style } });
                else if (c.Type == VMArchitectureCommandType.PELLENOR_QSIDE_U)
                {
                    // A side record must follow the quarter wall it belongs to, at the same level
                    // and offset, and its index must be inside SideLength.
                    int mi = st.Changes.Count - 1;
                    if (mi < 0 || st.Changes[mi].P != Part.QWall || st.Changes[mi].Off != (ushort)c.x
                        || st.Changes[mi].Level != c.level || c.y < 0 || c.y >= PellenorQWall.SideLength)
                    { end = n; return null; }
                    var ch = st.Changes[mi];
                    // WithSide returns a new array each time, so side entries build up one record
                    // at a time on the change's own copies.
                    if (c.x2 != 0) ch.QFrom.Side = PellenorQWall.WithSide(ch.QFrom.Side, c.y, (ushort)c.x2);
                    if (c.y2 != 0) ch.QTo.Side = PellenorQWall.WithSide(ch.QTo.Side, c.y, (ushort)c.y2);
                    st.Changes[mi] = ch;
                }
                else break;
            }
            // end also marks where the caller resumes reading when the step is rejected below.
            end = n;
            if (SigOf(st) != st.Sig) return null;   // records lost or altered on the way: not applied
            return st;
        }

        /// <summary>the command types that carry undo/redo steps.</summary>
        public static bool IsPellenor(VMArchitectureCommandType t)
        {
            // Relies on the enum order: every type from PELLENOR_RESTORE to PELLENOR_WALL_WAS
            // falls in this range, plus the three separately numbered quarter types.
            return (t >= VMArchitectureCommandType.PELLENOR_RESTORE && t <= VMArchitectureCommandType.PELLENOR_WALL_WAS)
                || t == VMArchitectureCommandType.PELLENOR_QFLOOR_U || t == VMArchitectureCommandType.PELLENOR_QWALL_U
                || t == VMArchitectureCommandType.PELLENOR_QSIDE_U;
        }

        /// <summary>
        /// Creates an empty history the first time a player id is seen, so it always returns one.
        /// </summary>
        public static History For(VMArchitecture a, uint uid)
        {
            History h;
            if (!a.PellenorHistory.TryGetValue(uid, out h)) { h = new History(); a.PellenorHistory[uid] = h; }
            return h;
        }

        static int IndexOf(List<Step> l, int sig)
        {
            // Searches newest first, so if two steps share a signature the most recent one is
            // used.
            for (int i = l.Count - 1; i >= 0; i--) if (l[i].Sig == sig) return i;
            return -1;
        }

        /// <summary>is there a step with this id in the requested stack?</summary>
        public static bool Has(VMArchitecture a, uint uid, int sig, bool redo)
        {
            History h;
            // Unlike For, this never adds a history for an unknown player.
            return a.PellenorHistory.TryGetValue(uid, out h) && IndexOf(redo ? h.Undone : h.Done, sig) >= 0;
        }

        /// <summary>a commit by this player has changed the lot; records it as an undo step</summary>
        public static void Record(VMArchitecture a, uint uid, Snap before, int cost)
        {
            // Player id 0 or a missing snapshot records nothing.
            if (before == null || uid == 0) return;
            var st = Diff(before, a);
            // A commit that changed nothing leaves both stacks as they were.
            if (st.Changes.Count == 0) return;
            var h = For(a, uid);
            // A real change always empties the redo stack, even when the step itself is then too
            // large to keep.
            h.Undone.Clear();
            if (st.Changes.Count > MaxChanges) return;   // too large to keep; the redo stack is still cleared
            st.Cost = cost;
            h.Done.Add(st);
            while (h.Done.Count > MaxSteps) h.Done.RemoveAt(0);
        }

        /// <summary>
        /// Returns null when the player has no history or the signature is not on the chosen stack;
        /// redo picks the redo stack.
        /// </summary>
        public static List<VMArchitectureCommand> Build(VMArchitecture a, uint uid, int sig, bool redo)
        {
            History h;
            if (!a.PellenorHistory.TryGetValue(uid, out h)) return null;
            var l = redo ? h.Undone : h.Done;
            int i = IndexOf(l, sig);
            // The package uses the player id as its caller and carries the step's own cost and
            // signature.
            return i < 0 ? null : Encode(l[i], redo, uid);
        }

        /// <summary>the step has been applied: it moves to the other stack</summary>
        public static void Moved(VMArchitecture a, uint uid, int sig, bool redo)
        {
            // Finds the step on the stack it came from: the redo stack for a redo, the undo stack
            // for an undo.
            var h = For(a, uid);
            var from = redo ? h.Undone : h.Done;
            var to = redo ? h.Done : h.Undone;
            int i = IndexOf(from, sig);
            if (i < 0) return;
            // Everything from this step up to the top of its stack is removed; the step goes onto
            // the other stack and any newer steps are discarded.
            var st = from[i];
            // steps after this one on the same stack are dropped
            from.RemoveRange(i, from.Count - i);
            // Appending keeps the moved step newest on its new stack, ready to be reversed next.
            to.Add(st);
            while (to.Count > MaxSteps) to.RemoveAt(0);
        }
    }

    /// <summary>
    /// A quarter wall: Mask has a bit per triangle, 0-31, with a pattern and style
    /// for the whole wall. Side holds per-bit overrides: the pattern of each face
    /// at bit * 2 + face, then the style of each bit at 64 + bit. A stored 0 falls
    /// back to the wall's own value; other values are stored plus one.
    /// </summary>
    public struct PellenorQWall
    {
        /// <summary>a pattern per face for each of the 32 bits, then a style per bit</summary>
        public const int SideLength = 96;

        /// <summary>
        /// Bit b set means triangle b of the tile is walled; there are 32 triangles.
        /// </summary>
        public uint Mask;
        public ushort Pattern;
        public ushort Style;
        /// <summary>
        /// Null means no overrides, the same as an array of all zeros; SideAt reads either as 0.
        /// </summary>
        public ushort[] Side;

        public ushort SideAt(int i)
        {
            // Out-of-range indices and a null array both read as 0, the default.
            return Side != null && i >= 0 && i < Side.Length ? Side[i] : (ushort)0;
        }

        /// <summary>pattern of one bit on one face; a stored 0 is the wall's own pattern</summary>
        public ushort PatternOf(int bit, int side)
        {
            // Face 0 or 1 of bit 3 reads index 6 or 7. A stored 5 gives pattern 4, and 0 gives the
            // wall's Pattern.
            ushort v = SideAt(bit * 2 + side);
            return v == 0 ? Pattern : (ushort)(v - 1);
        }

        /// <summary>style of one bit; a stored 0 is the wall's own style</summary>
        public ushort StyleOf(int bit)
        {
            // Styles start at index 64, so bit 3 reads index 67.
            ushort v = SideAt(64 + bit);
            return v == 0 ? Style : (ushort)(v - 1);
        }

        public bool Same(PellenorQWall o)
        {
            if (Mask != o.Mask || Pattern != o.Pattern || Style != o.Style) return false;
            // Two null arrays match without a loop. Otherwise every index is compared through
            // SideAt, so null equals all zeros.
            if (Side == null && o.Side == null) return true;
            for (int i = 0; i < SideLength; i++) if (SideAt(i) != o.SideAt(i)) return false;
            return true;
        }

        static ushort[] Copy(ushort[] side)
        {
            // Always SideLength long: shorter input is padded with zeros and longer input is cut.
            var s = new ushort[SideLength];
            if (side != null) System.Array.Copy(side, s, System.Math.Min(side.Length, SideLength));
            return s;
        }

        /// <summary>the side array with one value set; null once all of it is the default</summary>
        public static ushort[] WithSide(ushort[] side, int i, ushort v)
        {
            // Works on a copy, so the array passed in is never changed.
            var s = Copy(side);
            s[i] = v;
            // Returns null when every entry is zero, so a wall with no overrides keeps Side null.
            foreach (var x in s) if (x != 0) return s;
            return null;
        }

        /// <summary>the side array with the overrides of these bits cleared; null once all of it is the default</summary>
        public static ushort[] WithoutEdges(ushort[] side, uint bits)
        {
            // A null array has nothing to clear and stays null.
            if (side == null) return null;
            var s = Copy(side);
            for (var b = 0; b < 32; b++)
            {
                // For each set bit, clears its two face patterns and its style, so those triangles
                // fall back to the wall's own values.
                if ((bits & (1U << b)) == 0) continue;
                s[b * 2] = 0; s[b * 2 + 1] = 0; s[64 + b] = 0;
            }
            foreach (var x in s) if (x != 0) return s;
            return null;
        }
    }
}
