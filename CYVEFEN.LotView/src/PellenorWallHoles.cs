/*
 * Makes alpha-mask textures for wall pieces whose openings must be cut or filled, by comparing
 * each piece's per-pixel alpha with the alpha of its plain counterpart: pixels solid in the plain
 * piece but clear in the own piece form the hole. Build cuts holes out of a cell by running
 * Compose over one or more Hole parts. WindowFill slides a window or door bitmap over the hole,
 * scores each placement, and turns the best one into closed, glass and open pixels through several
 * cleanup passes; JointFit, PartPlace and ForcedScore are its fitting helpers. Both builders share
 * one string-keyed texture cache, the Made counter and alpha arrays cached on each SPRFrame.
 * Tuning values are static fields read on every call, and the last results are reported through
 * LastJoint and LastFit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Files.Formats.IFF.Chunks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.LotView.Components
{
    /// <summary>
    /// Open walls and windows/doors. A wall section's piece is a single
    /// tile bitmap, so the opening that cuts it can't simply be masked.
    /// Instead, the plain variant (the same piece drawn with NO opening)
    /// says, pixel by pixel, what was hole and what was real paint. The
    /// hole is then cut back out of the cell, but only where this cell has
    /// a piece there, so the wall beside the door (or beside the open wall)
    /// is left alone and the piece lines up.
    /// </summary>
    public static class PellenorWallHoles
    {
        /// <summary>
        /// Master switch checked by Build only; WindowFill does not read it.
        /// </summary>
        public static bool Enabled = true;
        public static bool BackShapes = true;
        /// <summary>
        /// Counts textures created by Build and WindowFill; cache hits and null results do not add
        /// to it.
        /// </summary>
        public static int Made;
        /// <summary>
        /// Shared by Build and WindowFill. A stored null means the key already failed or had
        /// nothing to change, so it is returned without retrying. The whole dictionary is cleared
        /// once it holds more than 600 keys, just before a new texture is made.
        /// </summary>
        static Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();
        /// <summary>
        /// WindowFill textures holding at least one tinted-glass pixel, whose colour sits in RGB
        /// under alpha 0.
        /// </summary>
        public static HashSet<Texture2D> TintMasks = new HashSet<Texture2D>();
        /// <summary>
        /// When off, every window pixel laid into a hole closes it, and none becomes glass.
        /// </summary>
        public static bool GlassOn = true;
        /// <summary>
        /// Scales tinted glass RGB, clamped at 255; at 1.5 a channel of 100 becomes 150 and one of
        /// 200 becomes 255.
        /// </summary>
        public static float GlassBoost = 1.5f;
        /// <summary>
        /// Allows the depth-plane shift in WindowFill, which also needs a depth buffer covering the
        /// whole window.
        /// </summary>
        public static bool Reproject = true;
        /// <summary>
        /// Number of bottom hole rows per column that WindowFill forces closed; 0 disables it.
        /// </summary>
        public static int BaseRows = 0;
        /// <summary>
        /// Side of the open square that WindowFill's sliver pass looks for; 0 or 1 disables it.
        /// </summary>
        public static int SliverSize = 0;
        /// <summary>
        /// Text summary of the latest JointFit that reached placement, ending in REJECTED when a
        /// part covered too little of its hole.
        /// </summary>
        public static string LastJoint = "";
        /// <summary>
        /// Fraction of the hole's pixel count that a door glass run must exceed to count as a pane,
        /// with a floor of 150 pixels.
        /// </summary>
        public static float PanelFrac = 0.08f;
        public static int RightEdge = 0;
        /// <summary>
        /// In door mode, lets glass runs close when they touch an accepted pane or while the frame
        /// flag is set, and turns on the extra air-closing passes.
        /// </summary>
        public static bool DoorBits = true;
        /// <summary>
        /// Written by WindowFill: x offset, y offset, mirrored flag (1 or 0), and the covered share
        /// of the hole in thousandths. It is zeroed when a fitOnly call finds no usable alphas or
        /// hole.
        /// </summary>
        public static int[] LastFit = new int[4];

        /// <summary>One window/door opening.</summary>
        public class Hole
        {
            /// <summary>This part's own piece; when null, everything solid in
            /// the plain counterpart counts as hole.</summary>
            public SPRFrame Shape;
            /// <summary>This part's plain counterpart — where its hole is.</summary>
            public SPRFrame Plain;
            /// <summary>Where its piece sits relative to the cell: column offset,
            /// and how far up its top is.</summary>
            public int Dx;
            /// <summary>
            /// Up is added to the cell's row, so cell row y reads row y + Up of this part's pieces.
            /// </summary>
            public int Up;
            // ── filled in by Build ──
            public byte[] A;
            public byte[] P;
            public int W;
            public int H;
            public int PW;
            public int PH;
        }

        /// <summary>
        /// Shifts each column vertically by its x: output row y of column x reads source row y - 32
        /// + x. Column 0 moves down 32 rows, column 32 stays put and column 64 moves up 32. Source
        /// rows out of range leave 0.
        /// </summary>
        public static byte[] ShearRight(byte[] src, int w, int h)
        {
            if (src == null) return null;
            var outA = new byte[w * h];
            for (var x = 0; x < w; x++)
                for (var y = 0; y < h; y++)
                {
                    var sy = y - 32 + x;
                    if (sy >= 0 && sy < h) outA[y * w + x] = src[sy * w + x];
                }
            return outA;
        }

        /// <summary>
        /// Same shear with a source of hs rows and a result of hd rows, so the sheared picture can
        /// be cropped or padded; at x 10, y 0 it reads source row -22, which leaves 0.
        /// </summary>
        public static byte[] ShearRight(byte[] src, int w, int hs, int hd)
        {
            if (src == null) return null;
            var outA = new byte[w * hd];
            for (var x = 0; x < w; x++)
                for (var y = 0; y < hd; y++)
                {
                    var sy = y - 32 + x;
                    if (sy >= 0 && sy < hs) outA[y * w + x] = src[sy * w + x];
                }
            return outA;
        }

        /// <summary>
        /// Copies the alpha channel of a frame's texture into a Width*Height byte array and stores
        /// it on the frame, so later calls skip the GPU read. Only the top-left frame-sized area of
        /// a larger texture is copied, and cells beyond the texture stay 0. Returns null without
        /// storing anything for a missing or non-Color texture, an empty frame or an exception.
        /// </summary>
        static byte[] Alpha(SPRFrame f, Texture2D tex)
        {
            // A stored array is returned whatever texture is passed.
            if (f.PellenorAlpha != null) return f.PellenorAlpha;
            try
            {
                if (tex == null || tex.Format != SurfaceFormat.Color || f.Width <= 0 || f.Height <= 0) return null;
                var data = new Color[tex.Width * tex.Height];
                tex.GetData(data);
                var a = new byte[f.Width * f.Height];
                for (var y = 0; y < f.Height && y < tex.Height; y++)
                    for (var x = 0; x < f.Width && x < tex.Width; x++)
                        a[y * f.Width + x] = data[y * tex.Width + x].A;
                f.PellenorAlpha = a;
                return a;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Public entry to the same cached alpha read, taking the texture from the frame.
        /// </summary>
        public static byte[] AlphaOf(SPRFrame f, GraphicsDevice gd)
        {
            return Alpha(f, f.GetTexture(gd));
        }

        /// <summary>
        /// Builds the cut alpha for one cell: oa is the own alpha (w by h) and pa the plain alpha
        /// (pw by ph). With fill, a pixel clear in the own piece takes the plain alpha where that
        /// is solid, closing seam gaps. Any pixel that ends up solid is zeroed where some hole part
        /// has its hole: solid in its plain piece and, if it has a shape, clear there. Returns null
        /// when no pixel changed.
        /// </summary>
        public static byte[] Compose(byte[] oa, int w, int h, byte[] pa, int pw, int ph, bool fill, List<Hole> holes)
        {
            var outA = new byte[w * h];
            var changed = false;
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                {
                    var v = oa[y * w + x];
                    var o = v;
                    if (fill && v < 128 && x < pw && y < ph && pa[y * pw + x] >= 128)
                    {
                        // hole by the seam: fill it from the plain variant
                        o = pa[y * pw + x];
                    }
                    // Only solid results can be cut; values below 128 pass through.
                    if (o >= 128)
                    {
                        foreach (var hole in holes)
                        {
                            // Cell (x, y) maps to part (x - Dx, y + Up); with Dx 10 and Up 40,
                            // cell (15, 5) reads part (5, 45). Positions outside either the shape
                            // bounds or the plain bounds are skipped for that part.
                            var px = x - hole.Dx;
                            var py = y + hole.Up;
                            if (px < 0 || py < 0 || px >= hole.W || py >= hole.H || px >= hole.PW || py >= hole.PH) continue;
                            // The first part with a hole here zeroes the pixel, and later parts
                            // are not checked.
                            if (hole.P[py * hole.PW + px] >= 128 && (hole.A == null || hole.A[py * hole.W + px] < 128))
                            {
                                o = 0;
                                break;
                            }
                        }
                    }
                    if (o != v) changed = true;
                    outA[y * w + x] = o;
                }
            return changed ? outA : null;
        }

        /// <summary>
        /// Returns the cut mask for a cell, cached under key. It is null when disabled, when input
        /// is missing, when alphas are unreadable, when nothing gets cut, or after an exception.
        /// The method first reads each part's alphas into its Hole, then runs Compose and writes
        /// each result value v as (v, v, v, v) into a texture the size of the own texture. Every
        /// outcome is stored under key, so one key returns its first result even if later calls
        /// pass other holes.
        /// </summary>
        public static Texture2D Build(GraphicsDevice gd, string key, SPRFrame own, SPRFrame plain, bool fill, List<Hole> holes)
        {
            if (!Enabled || own == null || plain == null || gd == null || holes == null || holes.Count == 0) return null;
            Texture2D tex;
            if (Cache.TryGetValue(key, out tex))
            {
                // A cached null is returned as it is; a disposed texture is dropped and rebuilt.
                if (tex == null || !tex.IsDisposed) return tex;
                Cache.Remove(key);
            }
            try
            {
                var ta = own.GetTexture(gd);
                var oa = Alpha(own, ta);
                var pa = Alpha(plain, plain.GetTexture(gd));
                int w = own.Width, h = own.Height;
                int pw = plain.Width, ph = plain.Height;
                // The plain piece may differ in size from the own piece, since Compose
                // bounds-checks with pw and ph.
                var ok = ta != null && oa != null && pa != null && w > 0 && h > 0 && oa.Length >= w * h && pa.Length >= pw * ph;
                if (ok)
                {
                    foreach (var hole in holes)
                    {
                        hole.P = Alpha(hole.Plain, hole.Plain.GetTexture(gd));
                        hole.PW = hole.Plain.Width;
                        hole.PH = hole.Plain.Height;
                        if (hole.Shape == null)
                        {
                            hole.A = null;
                            hole.W = hole.PW;
                            hole.H = hole.PH;
                        }
                        else
                        {
                            hole.A = Alpha(hole.Shape, hole.Shape.GetTexture(gd));
                            hole.W = hole.Shape.Width;
                            hole.H = hole.Shape.Height;
                        }
                        // A part with a shape needs both alphas, while a part without one needs
                        // only the plain alpha. One bad part cancels the whole cut.
                        if ((hole.Shape != null && (hole.A == null || hole.A.Length < hole.W * hole.H)) || hole.P == null || hole.P.Length < hole.PW * hole.PH)
                        {
                            ok = false;
                            break;
                        }
                    }
                }
                if (!ok) tex = null;
                else
                {
                    // The texture can be larger than the frame; pixels beyond the w by h area keep
                    // the default transparent colour.
                    int tw = ta.Width, th = ta.Height;
                    var alpha = Compose(oa, w, h, pa, pw, ph, fill, holes);
                    if (alpha == null) tex = null;
                    else
                    {
                        var data = new Color[tw * th];
                        for (int y = 0; y < h && y < th; y++)
                            for (int x = 0; x < w && x < tw; x++)
                            {
                                var v = alpha[y * w + x];
                                data[y * tw + x] = new Color(v, v, v, v);
                            }
                        if (Cache.Count > 600) Cache.Clear();
                        tex = new Texture2D(gd, tw, th, false, SurfaceFormat.Color);
                        tex.SetData(data);
                        tex.Tag = new CYVEFEN.Common.Rendering.TextureInfo(tex, w, h);
                        Made++;
                    }
                }
            }
            catch (Exception)
            { tex = null; }
            // Nulls are cached too, so a failing key is not retried until the cache is cleared.
            Cache[key] = tex;
            return tex;
        }

        /// <summary>A wall part's glass: its hole and silhouette, turned into
        /// pixel sets to place, fit and score their match.</summary>
        class FitData
        {
            /// <summary>
            /// Hole marks frame pixels solid in the plain piece and clear in the own piece. Solid
            /// marks window pixels with alpha 128 or more. Sil fills each window row from its first
            /// to its last solid pixel, so see-through gaps inside a row are silhouette but not
            /// solid.
            /// </summary>
            public bool[] Hole, Sil, Solid;
            public byte[] Pa;
            /// <summary>
            /// Hx0 and Hy0 are the smallest hole x and the smallest hole y, taken separately: the
            /// top-left of the hole's bounding box. Prep starts them at W and H.
            /// </summary>
            public int W, H, Ww, Wh, Hn, Hx0, Hy0; // frame W/H; window W/H; hole count; hole's top-left
        }

        /// <summary>
        /// Builds one part's FitData. Returns null when either alpha is missing or the plain size
        /// differs from the own size. Win must hold at least Ww*Wh colours.
        /// </summary>
        static FitData Prep(GraphicsDevice gd, FitPart p)
        {
            var ta = p.Own.GetTexture(gd);
            var a = Alpha(p.Own, ta);
            var pa = Alpha(p.Plain, p.Plain.GetTexture(gd));
            int w = p.Own.Width, h = p.Own.Height;
            if (a == null || pa == null || p.Plain.Width != w || p.Plain.Height != h) return null;
            var d = new FitData { W = w, H = h, Ww = p.Ww, Wh = p.Wh, Pa = pa,
                Hole = new bool[w * h], Sil = new bool[p.Ww * p.Wh], Solid = new bool[p.Ww * p.Wh], Hx0 = w, Hy0 = h };
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (pa[y * w + x] >= 128 && a[y * w + x] < 128) { d.Hole[y * w + x] = true; d.Hn++; if (x < d.Hx0) d.Hx0 = x; if (y < d.Hy0) d.Hy0 = y; }
            for (int wy = 0; wy < p.Wh; wy++)
            {
                int l = -1, r = -1;
                for (int wx = 0; wx < p.Ww; wx++)
                    if (p.Win[wy * p.Ww + wx].A >= 128) { d.Solid[wy * p.Ww + wx] = true; if (l < 0) l = wx; r = wx; }
                if (l >= 0) for (int wx = l; wx <= r; wx++) d.Sil[wy * p.Ww + wx] = true;
            }
            return d;
        }

        /// <summary>How well a window placed at (dx, dy) fits: one per hole
        /// pixel under its silhouette, minus four per painted wall pixel that
        /// would show through its see-through parts.</summary>
        static int Score(FitData d, int dx, int dy, bool m)
        {
            // When m is set, the window is mirrored by reading column Ww-1-wx, so dx and dy always
            // place the unflipped bounding box. Window pixels off the frame add nothing. A
            // placement covering 300 hole pixels with 10 gap pixels over painted wall scores 300 -
            // 40 = 260.
            int score = 0;
            for (int wy = 0; wy < d.Wh; wy++)
            {
                int y = wy + dy;
                if (y < 0 || y >= d.H) continue;
                for (int wx = 0; wx < d.Ww; wx++)
                {
                    int x = wx + dx;
                    if (x < 0 || x >= d.W) continue;
                    int wi = wy * d.Ww + (m ? d.Ww - 1 - wx : wx);
                    if (!d.Sil[wi]) continue;
                    if (d.Hole[y * d.W + x]) score++;
                    else if (!d.Solid[wi] && d.Pa[y * d.W + x] >= 128) score -= 4;
                }
            }
            return score;
        }

        /// <summary>A wall part to fit jointly: its own and plain pieces, its
        /// window bitmap and size, its offset from the shared centre and
        /// whether it is drawn mirrored.</summary>
        public class FitPart
        {
            public SPRFrame Own, Plain;
            public Color[] Win;
            public int Ww, Wh;
            /// <summary>
            /// Offset from the shared centre; PartPlace shows how it combines with the side.
            /// </summary>
            public int Ax, Ay;
            /// <summary>
            /// On side 0 the part is mirrored exactly when Flip is set; side 1 inverts that.
            /// </summary>
            public bool Flip;
        }

        /// <summary>
        /// Finds one shared centre and side for several parts' windows so that they line up, and
        /// returns {centre x, centre y, side}. The largest window is first placed alone on its own
        /// part, and the centre and side that reproduce that spot are derived from it. Centres
        /// around it are then searched on both sides, summing each part's Score at its PartPlace
        /// position. Returns null if a part can't be prepared, if any hole has 20 pixels or fewer,
        /// or if the winner leaves a part scoring under 60% of its hole size.
        /// </summary>
        public static int[] JointFit(GraphicsDevice gd, List<FitPart> parts)
        {
            var data = new List<FitData>(Enumerable.Select(parts, p => Prep(gd, p)));
            if (Enumerable.Any(data, d => d == null || d.Hn <= 20)) return null;
            // anchor: the widest one — its silhouette pins everything
            int anchor = 0;
            // The anchor is the part with the largest window area Ww*Wh; on a tie the earlier part
            // stays.
            for (int i = 1; i < parts.Count; i++)
                if (parts[i].Ww * parts[i].Wh > parts[anchor].Ww * parts[anchor].Wh) anchor = i;
            var p0 = parts[anchor];
            var d0 = data[anchor];
            int af = int.MinValue, abx = 0, aby = 0;
            bool ambm = false;
            // the anchor alone, both ways round, around the hole's top-left corner
            for (int pass = 0; pass < 2; pass++)
            {
                // Top-left of the anchor silhouette in this pass's orientation, smallest x and
                // smallest y taken separately; an empty silhouette skips the pass.
                int l = d0.Ww, t = d0.Wh;
                for (int y = 0; y < d0.Wh; y++)
                    for (int x = 0; x < d0.Ww; x++)
                        if (d0.Sil[y * d0.Ww + (pass == 1 ? d0.Ww - 1 - x : x)]) { if (x < l) l = x; if (y < t) t = y; }
                if (l >= d0.Ww) continue;
                // Tries 33 by 33 offsets within 16 pixels of the one that puts the silhouette
                // corner on the hole corner; hole corner (40, 20) and silhouette corner (3, 2)
                // centre the search on (37, 18). Only a strictly higher score wins, so ties keep
                // the earlier offset and the unmirrored pass.
                for (int dy = d0.Hy0 - t - 16; dy <= d0.Hy0 - t + 16; dy++)
                    for (int dx = d0.Hx0 - l - 16; dx <= d0.Hx0 - l + 16; dx++)
                    {
                        int sc = Score(d0, dx, dy, pass == 1);
                        if (sc > af) { af = sc; abx = dx; aby = dy; ambm = pass == 1; }
                    }
            }
            // Picks the side on which PartPlace mirrors the anchor the way the alone fit did, then
            // solves PartPlace's formula for the centre that puts the anchor back at (abx, aby).
            // With abx 30, Ax 5 and Ww 40, the centre x is 25 on side 0 and 75 on side 1.
            int side = ambm == p0.Flip ? 0 : 1;
            int px = side == 1 ? abx + p0.Ax + p0.Ww : abx - p0.Ax;
            int py = aby - p0.Ay;
            // refine: every part placed around a shared centre on either side,
            // the best sum of their fits wins
            int best = int.MinValue, bx = px, by = py;
            int bside = side;
            for (int s = 0; s < 2; s++)
            {
                // Each side starts from the centre that gives the anchor its alone x, and then
                // tries the 17 by 17 centres within 8 pixels of it. On the other side the anchor
                // is drawn with the opposite mirroring.
                int s0 = s == side ? px : (s == 1 ? abx + p0.Ax + p0.Ww : abx - p0.Ax);
                for (int dy = py - 8; dy <= py + 8; dy++)
                    for (int dx = s0 - 8; dx <= s0 + 8; dx++)
                    {
                        int sum = 0;
                        for (int i = 0; i < parts.Count; i++)
                        {
                            int[] pl = PartPlace(parts[i], dx, dy, s);
                            sum += Score(data[i], pl[0], pl[1], pl[2] == 1);
                        }
                        // Ties keep the first centre tried, starting on side 0.
                        if (sum > best) { best = sum; bx = dx; by = dy; bside = s; }
                    }
            }
            var so = new System.Text.StringBuilder();
            // The log holds the centre, side and summed score, the anchor's alone result, and then
            // each part's size, offset, flip, placement and score out of its hole pixel count.
            so.Append("joint c=" + bx + "," + by + " r=" + bside + " sum=" + best + " (alone " + abx + "," + aby + "," + (ambm ? 1 : 0) + ")");
            for (int i = 0; i < parts.Count; i++)
            {
                int[] pl = PartPlace(parts[i], bx, by, bside);
                so.Append(" | part" + i + " " + parts[i].Ww + "x" + parts[i].Wh + " a=" + parts[i].Ax + "," + parts[i].Ay + " f=" + (parts[i].Flip ? 1 : 0) + " at " + pl[0] + "," + pl[1] + "," + pl[2] + " cover " + Score(data[i], pl[0], pl[1], pl[2] == 1) + "/" + data[i].Hn);
            }
            bool bad = false;
            for (int i = 0; i < parts.Count; i++)
            {
                int[] pl = PartPlace(parts[i], bx, by, bside);
                // The score counts hole pixels minus penalties, so a 500-pixel hole needs a score
                // of at least 300.
                if (Score(data[i], pl[0], pl[1], pl[2] == 1) < data[i].Hn * 0.6f) bad = true;
            }
            LastJoint = so.ToString() + (bad ? " REJECTED" : "");
            if (bad) return null;
            return new int[] { bx, by, bside };
        }

        /// <summary>Where a part's window goes for the shared centre (cx, cy)
        /// on side r: its offset, and whether it is drawn mirrored.</summary>
        public static int[] PartPlace(FitPart p, int cx, int cy, int r)
        {
            // Side 0 puts the window's left edge at cx + Ax. Side 1 mirrors that about the centre,
            // putting the right edge at cx - Ax, so with cx 100, Ax 10 and Ww 40 the left edge is
            // at 110 or at 50. The y offset is cy + Ay on both sides. The third value is 1 when
            // the window is drawn mirrored: as Flip on side 0, and the opposite on side 1.
            return new int[] { r == 1 ? cx - p.Ax - p.Ww : cx + p.Ax, cy + p.Ay,
                (r == 1) == p.Flip ? 0 : 1 };
        }

        /// <summary>
        /// Scores a window placed at offset (0, 0), mirrored if m, and reports the hole's pixel
        /// count through holeSize. Returns int.MinValue for missing alphas, a size mismatch or an
        /// exception. A given ownShape replaces the own frame: its alpha is read into a plain-sized
        /// buffer, cropped or zero-padded to fit. With shear and no ownShape, both alphas go
        /// through ShearRight before the hole is found.
        /// </summary>
        public static int ForcedScore(GraphicsDevice gd, SPRFrame own, SPRFrame plain, Texture2D ownShape, Color[] win, int ww, int wh, bool m, out int holeSize, bool shear = false)
        {
            holeSize = 0;
            try
            {
                byte[] a0, pp;
                int ownW, ownH;
                if (ownShape != null) { ownW = plain.Width; ownH = plain.Height; var d0 = new Color[ownShape.Width * ownShape.Height]; ownShape.GetData(d0); a0 = new byte[ownW * ownH]; for (int yy = 0; yy < ownH && yy < ownShape.Height; yy++) for (int xx = 0; xx < ownW && xx < ownShape.Width; xx++) a0[yy * ownW + xx] = d0[yy * ownShape.Width + xx].A; }
                else { a0 = Alpha(own, own.GetTexture(gd)); ownW = own.Width; ownH = own.Height; }
                pp = Alpha(plain, plain.GetTexture(gd));
                // With ownShape this size check always passes, because its buffer takes the plain
                // size.
                if (a0 == null || pp == null || plain.Width != ownW || plain.Height != ownH) return int.MinValue;
                if (shear && ownShape == null) { a0 = ShearRight(a0, ownW, ownH); pp = ShearRight(pp, ownW, ownH); }
                // Built like Prep, but without the hole corner, which a fixed placement does not
                // use.
                var d = new FitData { W = ownW, H = ownH, Ww = ww, Wh = wh, Pa = pp, Hole = new bool[ownW*ownH], Sil = new bool[ww*wh], Solid = new bool[ww*wh] };
                for (int i = 0; i < ownW * ownH; i++)
                    if (pp[i] >= 128 && a0[i] < 128) { d.Hole[i] = true; d.Hn++; }
                for (int wy = 0; wy < wh; wy++)
                {
                    int l = -1, r = -1;
                    for (int wx = 0; wx < ww; wx++)
                        if (win[wy*ww+wx].A >= 128) { d.Solid[wy*ww+wx] = true; if (l < 0) l = wx; r = wx; }
                    if (l >= 0) for (int wx = l; wx <= r; wx++) d.Sil[wy*ww+wx] = true;
                }
                holeSize = d.Hn;
                return Score(d, 0, 0, m);
            }
            catch (Exception) { return int.MinValue; }
        }

        /// <summary>
        /// Returns a mask texture in which a piece's hole is refilled from a window or door bitmap
        /// win (ww by wh), cached under key unless fitOnly is set. The hole is found from own or
        /// ownShape against plain, and the window is placed by search or by force. The placement
        /// goes into LastFit, and one covering 70% of the hole or less is rejected. Covered window
        /// pixels become closed wall or tinted glass, and optional passes (depth shift, edge
        /// closing, door panes, base rows, slivers) adjust them before the texture is written.
        /// </summary>
        public static Texture2D WindowFill(GraphicsDevice gd, string key, SPRFrame own, SPRFrame plain, Color[] win, int ww, int wh, byte[] zb = null, Texture2D ownShape = null, int[] force = null, bool fitOnly = false, bool door = false, int edgeClose = 0, bool shear = false)
        {
            if (gd == null || (own == null && ownShape == null) || plain == null || win == null || ww <= 0 || wh <= 0) return null;
            Texture2D tex;
            // fitOnly neither reads nor writes the cache, so it always recomputes LastFit.
            if (!fitOnly && Cache.TryGetValue(key, out tex))
            {
                if (tex == null || !tex.IsDisposed) return tex;
                Cache.Remove(key);
            }
            tex = null;
            try
            {
                Texture2D ta; byte[] a;
                int w, h;
                // ownShape supplies both the alpha and the output texture size; a larger shape is
                // cropped to the plain size and a smaller one is padded with 0.
                if (ownShape != null) { ta = ownShape; w = plain.Width; h = plain.Height; var d0 = new Color[ownShape.Width * ownShape.Height]; ownShape.GetData(d0); a = new byte[w * h]; for (int yy = 0; yy < h && yy < ownShape.Height; yy++) for (int xx = 0; xx < w && xx < ownShape.Width; xx++) a[yy * w + xx] = d0[yy * ownShape.Width + xx].A; }
                else { ta = own.GetTexture(gd); a = Alpha(own, ta); w = own.Width; h = own.Height; }
                var pa = Alpha(plain, plain.GetTexture(gd));
                // Shearing applies to frame alphas only, never to ownShape, and moves both arrays
                // together so the hole stays consistent.
                if (shear && ownShape == null && a != null && pa != null) { a = ShearRight(a, w, h); pa = ShearRight(pa, plain.Width, plain.Height); }
                // A failure here zeroes LastFit in fitOnly mode, and otherwise caches null under
                // key.
                if (ta == null || a == null || pa == null || w <= 0 || h <= 0 || plain.Width != w || plain.Height != h) { if (fitOnly) Array.Clear(LastFit, 0, LastFit.Length); else Cache[key] = null; return null; }
                var hole = new bool[w * h];
                int l2 = w, t2 = h, holeSize = 0;
                for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (pa[y * w + x] >= 128 && a[y * w + x] < 128)
                    {
                        hole[y * w + x] = true; holeSize++;
                        if (x < l2) l2 = x;
                        if (y < t2) t2 = y;
                    }
                }
                // A hole of 20 pixels or fewer is treated as no opening.
                if (holeSize <= 20) { if (fitOnly) Array.Clear(LastFit, 0, LastFit.Length); else Cache[key] = null; return null; }
                // the window's own silhouette, per row: solid pixels, and the
                // span from its left to its right solid pixel
                var sil = new bool[ww * wh];
                var solid = new bool[ww * wh];
                for (int wy = 0; wy < wh; wy++)
                {
                    int wl = -1, wr = -1;
                    for (int wx = 0; wx < ww; wx++)
                        if (win[wy * ww + wx].A >= (door ? 24 : 128)) { solid[wy * ww + wx] = true; if (wl < 0) wl = wx; wr = wx; }
                    if (wl >= 0) for (int wx = wl; wx <= wr; wx++) sil[wy * ww + wx] = true;
                }
                int best = int.MinValue, bdx = 0, bdy = 0, bhole = 0;
                bool bm = false;
                // The window both plain and mirrored, around the hole's
                // top-left corner: the one that fits decides.
                for (int pass = 0; pass < 2 && force == null; pass++)
                {
                    // Corner of the silhouette in this pass's orientation. A window with no solid
                    // pixels skips the search and leaves nothing covered, so it is rejected below.
                    int wl2 = ww, wt2 = wh;
                    for (int wy = 0; wy < wh; wy++)
                        for (int wx = 0; wx < ww; wx++)
                            if (sil[wy * ww + (pass == 1 ? ww - 1 - wx : wx)])
                            {
                                if (wx < wl2) wl2 = wx;
                                if (wy < wt2) wt2 = wy;
                            }
                    if (wl2 >= ww) continue;
                    for (int dy = t2 - wt2 - 16; dy <= t2 - wt2 + 16; dy++)
                    for (int dx = l2 - wl2 - 16; dx <= l2 - wl2 + 16; dx++)
                    {
                        // Scores the same way as Score, and also counts covered hole pixels. The
                        // highest score wins, not the highest coverage, and ties keep the earlier
                        // offset.
                        int score = 0, covered = 0;
                        for (int wy = 0; wy < wh; wy++)
                        {
                            int y = wy + dy;
                            if (y < 0 || y >= h) continue;
                            for (int wx = 0; wx < ww; wx++)
                            {
                                int x = wx + dx;
                                if (x < 0 || x >= w) continue;
                                int wi = wy * ww + (pass == 1 ? ww - 1 - wx : wx);
                                if (!sil[wi]) continue;
                                if (hole[y * w + x]) { score++; covered++; }
                                else if (!solid[wi] && pa[y * w + x] >= 128) score -= 4;
                            }
                        }
                        if (score > best) { best = score; bdx = dx; bdy = dy; bm = pass == 1; bhole = covered; }
                    }
                }
                // A forced {x, y, mirrored} placement skips the search and counts as covering the
                // whole hole, so it always passes the 70% test.
                if (force != null) { bdx = force[0]; bdy = force[1]; bm = force[2] == 1; bhole = holeSize; }
                LastFit[0] = bdx; LastFit[1] = bdy; LastFit[2] = bm ? 1 : 0;
                // 450 covered out of 600 hole pixels gives 750.
                LastFit[3] = (int)(1000L * bhole / Math.Max(1, holeSize));
                if (fitOnly) return null;
                // a window that covers no more than 70% of the hole doesn't belong here
                if (bhole <= holeSize * 0.7f) { Cache[key] = null; return null; }
                // Gathers colours of opaque window pixels that lie over non-hole pixels of the
                // piece, where the wall already shows the window.
                var winset = new HashSet<int>();
                // Quantises each channel to 3 bits, giving 512 buckets; (255, 128, 0) maps to
                // (7<<6)|(4<<3)|0 = 480.
                int Key(Color c) { return ((c.R >> 5) << 6) | ((c.G >> 5) << 3) | (c.B >> 5); }
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        if (!hole[y * w + x])
                        {
                            int wy = y - bdy, wx = x - bdx;
                            if (wy < 0 || wy >= wh || wx < 0 || wx >= ww) continue;
                            var c = win[wy * ww + (bm ? ww - 1 - wx : wx)];
                            if (c.A >= 128) winset.Add(Key(c));
                        }
                bool tinted = false;
                int tw = ta.Width, th = ta.Height;
                // Per pixel, tgt is 0 for open, 1 for closed, 2 for tinted glass, and 3 for a door
                // pane accepted during the pane passes. col holds the glass colours.
                var tgt = new byte[w * h];
                var col = new Color[w * h];
                // Zoom through the window: a plane a*x + b*y + c = depth is
                // fitted to the window's depth over the wall's solid pixels,
                // and each window pixel is slid along one direction by how far
                // its depth lies off that plane.
                bool zoom = Reproject && zb != null && zb.Length >= ww * wh;
                double pa0 = 0, pb0 = 0, pc0 = 0;
                float zdx = 0, zdy = 0, zden = 0;
                if (zoom)
                {
                    // Normal-equation sums for a least-squares plane z = a*x + b*y + c over
                    // non-hole pixels under opaque window pixels, in frame coordinates.
                    double a11 = 0, a12 = 0, a13 = 0, a22 = 0, a23 = 0, n = 0;
                    double b11 = 0, b12 = 0, b13 = 0;
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                        {
                            if (hole[y * w + x]) continue;
                            int wy = y - bdy, wx = x - bdx;
                            if (wy < 0 || wy >= wh || wx < 0 || wx >= ww) continue;
                            int z0 = wy * ww + (bm ? ww - 1 - wx : wx);
                            if (win[z0].A < 128) continue;
                            double z = zb[z0];
                            a11 += (double)x * x; a12 += (double)x * y; a13 += x;
                            a22 += (double)y * y; a23 += y; n++;
                            b11 += (double)x * z; b12 += (double)y * z; b13 += z;
                        }
                    // Determinant of the symmetric 3 by 3 system; Cramer's rule then gives a, b
                    // and c. With 30 samples or fewer, or a near-zero determinant, zoom is turned
                    // off.
                    double det = a11 * (a22 * n - a23 * a23) - a12 * (a12 * n - a23 * a13) + a13 * (a12 * a23 - a22 * a13);
                    if (n > 30 && Math.Abs(det) > 1e-6)
                    {
                        pa0 = (b11 * (a22 * n - a23 * a23) - a12 * (b12 * n - a23 * b13) + a13 * (b12 * a23 - a22 * b13)) / det;
                        pb0 = (a11 * (b12 * n - b13 * a23) - b11 * (a12 * n - a23 * a13) + a13 * (a12 * b13 - b12 * a13)) / det;
                        pc0 = (a11 * (a22 * b13 - a23 * b12) - a12 * (a12 * b13 - b12 * a13) + b11 * (a12 * a23 - a22 * a13)) / det;
                        // the zoom's direction: which side of the target
                        // starts higher, read off the plain piece's edges
                        int found1 = -1, found2 = -1;
                        // First solid row of the plain piece near its left edge (column 2) and
                        // near its right edge (column w-3).
                        for (int y = 0; y < h && (found1 < 0 || found2 < 0); y++)
                        {
                            if (found1 < 0 && pa[y * w + Math.Min(2, w - 1)] >= 128) found1 = y;
                            if (found2 < 0 && pa[y * w + Math.Max(0, w - 3)] >= 128) found2 = y;
                        }
                        // If the left edge starts lower, the slide direction is (-64, -32);
                        // otherwise it is (-64, 32).
                        float g = found1 > found2 ? -32f : 32f;
                        zdx = -64f;
                        zdy = g;
                        // The b terms cancel, so this equals 128 times the plane's x slope; a
                        // slope of 0.05 gives 6.4. Below a magnitude of 1, meaning a slope under
                        // 1/128, zoom is dropped.
                        zden = (float)(pa0 * 64 + pb0 * g - (pa0 * zdx + pb0 * zdy));
                        if (Math.Abs(zden) < 1) zoom = false;
                    }
                    else zoom = false;
                }
                // lay the window's solid pixels into the hole: colours the wall
                // around doesn't share become tinted glass, the rest close it
                for (int wy = 0; wy < wh; wy++)
                for (int wx = 0; wx < ww; wx++)
                {
                    // Only solid window pixels landing on hole pixels are laid in.
                    int wi = wy * ww + (bm ? ww - 1 - wx : wx);
                    if (!solid[wi]) continue;
                    int x = wx + bdx;
                    int y = wy + bdy;
                    if (x < 0 || y < 0 || x >= w || y >= h) continue;
                    if (!hole[y * w + x]) continue;
                    if (zoom)
                    {
                        // t is the pixel's depth offset from the plane divided by zden, clamped to
                        // ±0.5, so a pixel moves at most 32 columns and 16 rows. Depth 6.4 above
                        // the plane with zden 12.8 gives t = -0.5, which moves the pixel 32
                        // columns right.
                        float t = -(float)(zb[wi] - (pa0 * x + pb0 * y + pc0)) / zden;
                        if (Math.Abs(t) > 0.5f) t = Math.Sign(t) * 0.5f;
                        x = (int)Math.Round((double)(x + t * zdx));
                        y = (int)Math.Round((double)(y + t * zdy));
                        // Shifted pixels landing off the frame or outside the hole are dropped.
                        if (x < 0 || y < 0 || x >= w || y >= h || !hole[y * w + x]) continue;
                    }
                    var c = win[wi];
                    // A colour whose bucket is absent from winset becomes glass, and the first
                    // glass colour at a pixel is kept. A closing pixel overwrites glass, and glass
                    // never overwrites a closed pixel.
                    if (GlassOn && winset.Count > 0 && !winset.Contains(Key(c)))
                    {
                        if (tgt[y * w + x] == 0)
                        {
                            tgt[y * w + x] = 2;
                            col[y * w + x] = new Color(Math.Min(255, (int)(c.R * GlassBoost)), Math.Min(255, (int)(c.G * GlassBoost)), Math.Min(255, (int)(c.B * GlassBoost)), 255);
                        }
                    }
                    else tgt[y * w + x] = 1;
                }
                // Open and glass hole pixels within edgeClose pixels, in a square, of any non-hole
                // pixel close. Writing to a copy keeps new closures from spreading.
                if (edgeClose > 0)
                {
                    var c2 = (byte[])tgt.Clone();
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                        {
                            int i = y * w + x;
                            if (!hole[i] || tgt[i] == 1) continue;
                            bool near = false;
                            for (int dyc = -edgeClose; dyc <= edgeClose && !near; dyc++)
                            for (int dxc = -edgeClose; dxc <= edgeClose; dxc++)
                            {
                                int xx = x + dxc, yy = y + dyc;
                                if (xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
                                if (!hole[yy * w + xx]) { near = true; break; }
                            }
                            if (near) c2[i] = 1;
                        }
                    tgt = c2;
                }
                // doors: glass runs that are big enough (or touch an already
                // accepted pane) become closed panes, not frame ribs
                if (PanelFrac > 0 && door)
                {
                    // With a 4000-pixel hole and PanelFrac 0.08, paneMin is 320; any hole under
                    // 1875 pixels gets the floor of 150.
                    int wnd2 = 0;
                    for (int i = 0; i < w * h; i++) if (hole[i]) wnd2++;
                    int paneMin = Math.Max(150, (int)(wnd2 * PanelFrac));
                    // With hasFrame true and DoorBits on, every glass run that is not a rib is
                    // accepted.
                    bool hasFrame = true;
                    var seen2 = new Stack<int>();
                    var run2 = new List<int>();
                    // Up to eight passes. Accepted runs are marked 3 and stop being seeds, so a
                    // later pass can accept runs touching them through touchLit. The loop stops
                    // once a pass accepts nothing.
                    for (int pass = 0; pass < 8; pass++)
                    {
                        bool any2 = false;
                        bool[] seenB = new bool[w * h];
                        for (int seed = 0; seed < w * h; seed++)
                        {
                            if (seenB[seed] || tgt[seed] != 2) continue;
                            // 4-connected flood fill over glass pixels; each pixel with three or
                            // more open hole neighbours counts as touching air.
                            run2.Clear(); seen2.Push(seed); seenB[seed] = true;
                            int touch = 0; bool touchLit = false;
                            while (seen2.Count > 0)
                            {
                                int r = seen2.Pop(); run2.Add(r);
                                int rx = r % w, ry = r / w;
                                int nb = 0;
                                for (int dir = 0; dir < 4; dir++)
                                {
                                    int tx = rx + (dir == 0 ? 1 : dir == 1 ? -1 : 0), ty = ry + (dir == 2 ? 1 : dir == 3 ? -1 : 0);
                                    if (tx < 0 || ty < 0 || tx >= w || ty >= h) continue;
                                    int t = ty * w + tx;
                                    if (hole[t] && tgt[t] == 0) nb++;
                                    if (tgt[t] == 3) touchLit = true;
                                    if (!seenB[t] && tgt[t] == 2) { seenB[t] = true; seen2.Push(t); }
                                }
                                if (nb >= 3) touch++;
                            }
                            // A run where at least a quarter of the pixels touch air stays glass;
                            // 40 touching pixels in a 160-pixel run is enough.
                            if (touch > 0 && touch * 4 >= run2.Count) continue; // a frame's rib
                            // && binds before ||: the run is accepted if it is larger than
                            // paneMin, or if DoorBits holds along with touchLit or hasFrame.
                            if (run2.Count > paneMin || DoorBits && (touchLit || hasFrame))
                            {
                                foreach (int r in run2) tgt[r] = 3; any2 = true;
                            }
                        }
                        if (!any2) break;
                    }
                    // Accepted panes become closed pixels.
                    for (int i = 0; i < w * h; i++) if (tgt[i] == 3) tgt[i] = 1;
                    // air near the wall closes, small air islands close, and an
                    // air pixel pinned by a closed pixel behind a straight air
                    // run closes too
                    if (DoorBits && hasFrame)
                    {
                        // Air is a hole pixel still at 0; glass does not count as air.
                        Func<int, bool> air = i => hole[i] && tgt[i] == 0;
                        var c3 = (byte[])tgt.Clone();
                        for (int y = 0; y < h; y++)
                            for (int x = 0; x < w; x++)
                            {
                                int i0 = y * w + x;
                                if (!air(i0)) continue;
                                // First pass: air within 2 pixels (a 5 by 5 square) of a non-hole
                                // pixel closes.
                                for (int dyc = -2; dyc <= 2 && c3[i0] == 0; dyc++)
                                for (int dxc = -2; dxc <= 2; dxc++)
                                {
                                    int xx = x + dxc, yy = y + dyc;
                                    if (xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
                                    if (!hole[yy * w + xx]) { c3[i0] = 1; break; }
                                }
                            }
                        tgt = c3;
                        var seen2b = new bool[w * h];
                        for (int seed = 0; seed < w * h; seed++)
                        {
                            // Second pass: 8-connected air islands of at most 3 pixels close.
                            if (seen2b[seed] || !air(seed)) continue;
                            run2.Clear(); seen2.Push(seed); seen2b[seed] = true;
                            while (seen2.Count > 0)
                            {
                                int r = seen2.Pop(); run2.Add(r);
                                int rx = r % w, ry = r / w;
                                for (int dyc = -1; dyc <= 1; dyc++)
                                    for (int dxc = -1; dxc <= 1; dxc++)
                                    {
                                        int tx = rx + dxc, ty = ry + dyc;
                                        if (tx < 0 || ty < 0 || tx >= w || ty >= h) continue;
                                        int t = ty * w + tx;
                                        if (!seen2b[t] && air(t)) { seen2b[t] = true; seen2.Push(t); }
                                    }
                            }
                            if (run2.Count <= 3) foreach (int r in run2) tgt[r] = 1;
                        }
                        var c4 = (byte[])tgt.Clone();
                        // Third pass: an air pixel closes when, in one of four directions, the
                        // pixel before it is a closed hole pixel, the one before that is air, and
                        // the three after it are air. Horizontal checks must stay in one row, so
                        // they never wrap.
                        for (int y = 1; y < h - 1; y++)
                            for (int x = 1; x < w - 1; x++)
                            {
                                int i0 = y * w + x;
                                if (!air(i0)) continue;
                                foreach (int dir in new[] { 1, -1, w, -w })
                                {
                                    int ahead = i0 - dir, below = i0 - 2 * dir, inner = i0 + dir, far = i0 + 2 * dir, far2 = i0 + 3 * dir;
                                    if (below < 0 || below >= w * h || far2 < 0 || far2 >= w * h) continue;
                                    if (dir == 1 || dir == -1) { int rr = i0 / w; if (below / w != rr || far2 / w != rr) continue; }
                                    if (hole[ahead] && tgt[ahead] == 1 && air(below) && air(inner) && air(far) && air(far2)) { c4[i0] = 1; break; }
                                }
                            }
                        tgt = c4;
                    }
                }
                // when zoomed: a hole pixel mostly surrounded by closed pixels
                // closes, a closed pixel with at most one closed neighbour opens
                if (zoom)
                {
                    // Reads tgt and writes a copy, leaving frame border pixels as they are. With 5
                    // or more closed neighbours out of 8, an open or glass pixel closes; a closed
                    // pixel with one closed neighbour becomes open air, never glass.
                    var c2 = (byte[])tgt.Clone();
                    for (int y = 1; y < h - 1; y++)
                        for (int x = 1; x < w - 1; x++)
                        {
                            if (!hole[y * w + x]) continue;
                            int n = 0;
                            for (int dy = -1; dy <= 1; dy++)
                                for (int dx = -1; dx <= 1; dx++)
                                    if ((dx != 0 || dy != 0) && tgt[(y + dy) * w + x + dx] == 1) n++;
                            if (tgt[y * w + x] != 1 && n >= 5) c2[y * w + x] = 1;
                            else if (tgt[y * w + x] == 1 && n <= 1) c2[y * w + x] = 0;
                        }
                    tgt = c2;
                }
                // the hole's bottom BaseRows rows in each column close
                if (BaseRows > 0)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // Finds each column's lowest hole pixel. With BaseRows 3 and a bottom at
                        // row 50, hole pixels in rows 50, 49 and 48 close, and non-hole rows in
                        // that range are skipped.
                        int bottom = -1;
                        for (int y = h - 1; y >= 0; y--)
                            if (hole[y * w + x]) { bottom = y; break; }
                        if (bottom < 0) continue;
                        for (int y = bottom; y > bottom - BaseRows && y >= 0; y--)
                        {
                            int i = y * w + x;
                            if (!hole[i] || tgt[i] == 1) continue;
                            tgt[i] = 1;
                        }
                    }
                }
                // sliver rescue: open hole pixels that no SliverSize square of
                // open pixels covers read solid
                if (SliverSize > 1)
                {
                    // Glass counts as open here. Squares must lie fully inside the frame, so with
                    // SliverSize 3, any open run only 2 pixels wide closes entirely.
                    int r = SliverSize;
                    Func<int, bool> inMask = i => hole[i] && !(tgt[i] == 1);
                    var hit = new bool[w * h];
                    for (int y = 0; y + r <= h; y++)
                        for (int x = 0; x + r <= w; x++)
                        {
                            bool all = true;
                            for (int yy = 0; yy < r && all; yy++)
                                for (int xx = 0; xx < r && all; xx++)
                                    if (!inMask((y + yy) * w + x + xx)) all = false;
                            if (all) hit[y * w + x] = true;
                        }
                    var covered = new bool[w * h];
                    for (int y = 0; y + r <= h; y++)
                        for (int x = 0; x + r <= w; x++)
                        {
                            if (!hit[y * w + x]) continue;
                            for (int yy = 0; yy < r; yy++)
                                for (int xx = 0; xx < r; xx++)
                                    covered[(y + yy) * w + x + xx] = true;
                        }
                    for (int i = 0; i < w * h; i++)
                        if (hole[i] && tgt[i] != 1 && !covered[i]) tgt[i] = 1;
                }
                // Non-hole pixels keep the own alpha in white, and closed hole pixels become
                // opaque white. Glass keeps its colour under alpha 0 and marks the texture tinted.
                // Open hole pixels keep their own alpha, which is below 128. Texture area beyond
                // the frame stays transparent.
                var tgtOut = new Color[tw * th];
                for (int y = 0; y < h && y < th; y++)
                for (int x = 0; x < w && x < tw; x++)
                {
                    byte v = a[y * w + x];
                    if (hole[y * w + x])
                    {
                        byte val = tgt[y * w + x];
                        if (val == 1) v = 255;
                        else if (val == 2)
                        {
                            tinted = true;
                            var gc = col[y * w + x];
                            tgtOut[y * tw + x] = new Color((int)gc.R, (int)gc.G, (int)gc.B, 0);
                            continue;
                        }
                    }
                    tgtOut[y * tw + x] = new Color(255, 255, 255, (int)v);
                }
                if (Cache.Count > 600) Cache.Clear();
                tex = new Texture2D(gd, tw, th, false, SurfaceFormat.Color);
                tex.SetData(tgtOut);
                tex.Tag = new CYVEFEN.Common.Rendering.TextureInfo(tex, w, h);
                if (tinted) TintMasks.Add(tex);
                Made++;
            }
            catch (Exception)
            { tex = null; }
            // Caches the texture, or null after an exception, under key.
            Cache[key] = tex;
            return tex;
        }
    }
}
