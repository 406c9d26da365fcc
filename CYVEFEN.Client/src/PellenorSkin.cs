/*
 * Paints UI skin textures (status dots, pills, panels, four-state buttons, sliders and rounded
 * photos) by evaluating signed-distance shapes into straight-alpha Vector4 buffers. Make then
 * converts each buffer to a premultiplied Color texture and caches it under a string key. Twin
 * pairs a logical-size texture with a builder that repaints it at the DPI scale and keeps the
 * result in the texture's Tag, and Rescale rebuilds every pair when the scale changes. MakeV and
 * PaintScaled set the shared paint-frame fields around a paint callback and restore them
 * afterwards, so Box and Line treat their coordinates as logical units and draw into a larger
 * buffer. CutOut removes a flat edge background from a texture with a flood fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CYVEFEN.Common;
using CYVEFEN.Client.UI.Controls;

namespace CYVEFEN.Client.UI.Panels
{
    // The skin primitive. Holds vector art at a fixed logical frame and re-rasterizes
    // it at the window's real pixel scale, so every curve stays mathematically
    // perfect at any resolution or DPI instead of upscaling a baked texture.
    public static class PellenorSkin
    {
        /// <summary>
        /// Set while a hi-res builder runs, so that any Twin call made inside the builder returns
        /// its texture without registering it.
        /// </summary>
        private static bool InTwin;
        /// <summary>
        /// True only between the save and restore inside MakeV or PaintScaled; Box, Line and Sheet
        /// then ignore their passed buffer size and scale their inputs.
        /// </summary>
        private static bool PaintFrameOn;
        /// <summary>
        /// Real pixel size of the buffer being painted while the paint frame is on.
        /// </summary>
        private static int PaintBufferWidth;
        private static int PaintBufferHeight;

        // Scale the current paint should arrive at: the window's own DPI factor.
        public static float PaintScale
        {
            // The value is 1 unless sharp UI is enabled and the DPI factor is plausible.
            get
            {
                if (PellenorLive.F("ui.sharp", 1f) <= 0f) return 1f; // Sharp UI off -> authored scale
                float s = CYVEFENEnvironment.DPIScaleFactor;
                // NaN fails both range comparisons, so it needs its own check; any factor outside
                // 0.25 to 4 also falls back to 1.
                if (s < 0.25f || s > 4f || float.IsNaN(s)) return 1f;
                return s;
            }
        }

        /// <summary>
        /// Scales a logical length to whole pixels and never returns less than 1; for example,
        /// Px(8, 1.25) = 10 and Px(0.2, 1) = 1.
        /// </summary>
        public static int Px(float v, float f)
        { return Math.Max(1, (int)Math.Round(v * f)); }

        /// <summary>
        /// Textures from Make, keyed by the caller's key string.
        /// </summary>
        private static Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Scale used by the last Rescale; -1 means Rescale has not run yet.
        /// </summary>
        private static float TwinScale = -1;
        /// <summary>
        /// Weak keys let a registered builder live only as long as its texture.
        /// </summary>
        private static ConditionalWeakTable<Texture2D, Func<float, Texture2D>> TwinOf = new ConditionalWeakTable<Texture2D, Func<float, Texture2D>>();
        /// <summary>
        /// Enumerable list of registered textures for Rescale; the table above has no enumeration.
        /// </summary>
        private static List<WeakReference> TwinList = new List<WeakReference>();
        /// <summary>
        /// Ratios of real buffer pixels to logical units while the paint frame is on; 1 otherwise.
        /// </summary>
        private static float PaintFrameX = 1f;
        private static float PaintFrameY = 1f;
        /// <summary>
        /// Maps each source texture to its cut-out result, or to null when none was produced.
        /// </summary>
        private static Dictionary<Texture2D, Texture2D> CutDone = new Dictionary<Texture2D, Texture2D>();
        /// <summary>
        /// Starts at -1, so the first CutOut call clears the cache unless the version is also -1.
        /// </summary>
        private static int CutSeen = -1;

        /// <summary>
        /// Registers the builder once per texture and builds the twin at the current scale; the
        /// returned texture is always the one passed in.
        /// </summary>
        public static Texture2D Twin(Texture2D plain, Func<float, Texture2D> hi)
        {
            // A nested call from inside a running builder is ignored here.
            if (plain == null || hi == null || InTwin) return plain;
            Func<float, Texture2D> existing;
            if (TwinOf.TryGetValue(plain, out existing)) return plain;
            TwinOf.Add(plain, hi);
            TwinList.Add(new WeakReference(plain));
            // Dead weak references are pruned only after the list grows past 4000 entries.
            if (TwinList.Count > 4000) TwinList.RemoveAll(w => !w.IsAlive);
            SetTwin(plain, hi, PaintScale);
            return plain;
        }

        /// <summary>
        /// Stores the scaled texture in plain.Tag, or clears Tag when the scale is 1 or no usable
        /// twin comes back.
        /// </summary>
        private static void SetTwin(Texture2D plain, Func<float, Texture2D> hi, float scale)
        {
            if (plain.IsDisposed) return;
            if (Math.Abs(scale - 1f) < 0.001f)
            {
                // At scale 1 the logical texture is drawn as is, so only an existing texture twin
                // is dropped; any other Tag value is left alone.
                if (plain.Tag is Texture2D) plain.Tag = null;
                return;
            }
            InTwin = true;
            try
            {
                var built = hi(scale);
                // A builder that returns null, a disposed texture or the plain texture itself
                // leaves no twin.
                plain.Tag = (built != null && built != plain && !built.IsDisposed) ? built : null;
            }
            catch (Exception)
            {
                // A throwing builder leaves the texture without a twin instead of breaking the
                // caller.
                plain.Tag = null;
            }
            finally
            {
                InTwin = false;
            }
        }

        public static void Rescale()
        {
            float scale = PaintScale;
            // Changes under 0.001 are ignored, so repeated calls at a steady scale do nothing.
            if (Math.Abs(scale - TwinScale) < 0.001f) return;
            bool first = TwinScale < 0f;
            TwinScale = scale;
            // On the first call at scale 1 every twin is already absent, because Twin built each
            // one at PaintScale.
            if (first && Math.Abs(scale - 1f) < 0.001f) return;
            TwinList.RemoveAll(w => !w.IsAlive);
            foreach (var entry in TwinList.ToArray())
            {
                var tex = entry.Target as Texture2D;
                Func<float, Texture2D> hi;
                if (tex != null && TwinOf.TryGetValue(tex, out hi)) SetTwin(tex, hi, scale);
            }
        }

        /// <summary>
        /// Inside a paint frame the requested size is ignored and the buffer matches the real
        /// scaled buffer.
        /// </summary>
        public static Vector4[] Sheet(int w, int h)
        {
            if (!PaintFrameOn) return new Vector4[w * h];
            return new Vector4[PaintBufferWidth * PaintBufferHeight];
        }

        /// <summary>
        /// Runs paint with the paint frame set to the scaled size and returns what paint returns. W
        /// and H are whole multiples of the cell count; for example, w=100, cellsX=4 and f=1.2 give
        /// 30 px per cell, so W=120.
        /// </summary>
        public static Vector4[] PaintScaled(int w, int h, float f, int cellsX, int cellsY, Func<Vector4[]> paint, out int W, out int H)
        {
            cellsX = Math.Max(1, cellsX);
            cellsY = Math.Max(1, cellsY);
            W = Px((float)w / cellsX, f) * cellsX;
            H = Px((float)h / cellsY, f) * cellsY;
            // The previous frame is saved so that nested calls unwind back to the outer frame.
            bool oldOn = PaintFrameOn;
            float oldX = PaintFrameX;
            float oldY = PaintFrameY;
            int oldW = PaintBufferWidth;
            int oldH = PaintBufferHeight;
            PaintFrameOn = true;
            PaintFrameX = (float)W / w;
            PaintFrameY = (float)H / h;
            PaintBufferWidth = W;
            PaintBufferHeight = H;
            try
            {
                return paint();
            }
            finally
            {
                PaintFrameOn = oldOn;
                PaintFrameX = oldX;
                PaintFrameY = oldY;
                PaintBufferWidth = oldW;
                PaintBufferHeight = oldH;
            }
        }

        /// <summary>
        /// Like Make, but the twin reruns the same logical-unit paint callback in a larger buffer.
        /// The paint frame makes each Box and Line call scale itself, so the callback needs no
        /// scale argument.
        /// </summary>
        public static Texture2D MakeV(string key, int w, int h, Action<Vector4[]> paint, int cells = 1)
        {
            return Twin(Make(key, w, h, paint), f =>
            {
                int cellCount = Math.Max(1, cells);
                // Rounds per cell so that each cell of a strip is a whole number of pixels; for
                // example, w=80, cells=4 and f=1.5 give 30 px per cell and W=120.
                int W = Px((float)w / cellCount, f) * cellCount;
                int H = Px(h, f);
                // The key gets the real size appended, so every scale caches separately.
                return Make(key + "@" + W + "x" + H, W, H, buf =>
                {
                    bool oldOn = PaintFrameOn;
                    float oldX = PaintFrameX;
                    float oldY = PaintFrameY;
                    int oldW = PaintBufferWidth;
                    int oldH = PaintBufferHeight;
                    PaintFrameOn = true;
                    PaintFrameX = (float)W / w;
                    PaintFrameY = (float)H / h;
                    PaintBufferWidth = W;
                    PaintBufferHeight = H;
                    try
                    {
                        paint(buf);
                    }
                    finally
                    {
                        PaintFrameOn = oldOn;
                        PaintFrameX = oldX;
                        PaintFrameY = oldY;
                        PaintBufferWidth = oldW;
                        PaintBufferHeight = oldH;
                    }
                });
            });
        }

        public static Texture2D OnlineDot(int size = 8)
        {
            // The colour's hex key goes into the cache key, so a changed setting yields a new
            // texture instead of the stale one.
            var col = Col("online.col", "5BD08A");
            return MakeV("onlinedot/" + size + K(col), size, size, buf =>
            {
                Box(buf, size, size, 0f, 0f, size, size, size / 2f, col);
            }, 1);
        }

        public static Texture2D StatusDot(int size, bool away)
        {
            var col = away ? Col("afk.col", "E8B339") : Col("online.col", "5BD08A");
            var ring = Col("theme.col.body", "161B24");
            float r = size / 2f;
            // The away flag is appended as its bool text, which keeps the two states apart in the
            // cache.
            return MakeV("statusdot/" + size + away + K(col) + K(ring), size, size, buf =>
            {
                // The ring is a 1.5-unit border drawn inside the circle's edge.
                Box(buf, size, size, 0f, 0f, size, size, r, r, r, r, col, ring, 1.5f);
            }, 1);
        }

        public static Texture2D AwayDot(int size = 8)
        {
            var col = Col("afk.col", "E8B339");
            return MakeV("awaydot/" + size + K(col), size, size, buf =>
            {
                Box(buf, size, size, 0f, 0f, size, size, size / 2f, col);
            }, 1);
        }

        public static Texture2D Pill(string name, int w, int h)
        {
            // The builder calls Pill again at pixel size; InTwin stops that inner Twin from
            // registering the hi-res texture itself.
            return Twin(Make(name + w + "x" + h, w, h, buf =>
            {
                Box(buf, w, h, 0f, 0f, w, h, h / 2f, new Vector4(1f, 1f, 1f, 1f));
            }), f => Pill(name, Px(w, f), Px(h, f)));
        }

        /// <summary>
        /// Reads a hex colour setting; text that is not exactly six hex digits after trimming and
        /// removing '#' falls back to def. For example, "FF8000" gives (1, 0.502, 0, alpha). Alpha
        /// is clamped to 0..1.
        /// </summary>
        public static Vector4 Col(string key, string def, float alpha = 1f)
        {
            string hex = (PellenorLive.S(key, def) ?? def).Trim().TrimStart('#');
            uint value;
            // If def also fails to parse, TryParse leaves value at 0, which gives black.
            if (hex.Length != 6 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                uint.TryParse(def, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return new Vector4(((value >> 16) & 255u) / 255f, ((value >> 8) & 255u) / 255f, (value & 255u) / 255f,
                Math.Max(0f, Math.Min(1f, alpha)));
        }

        public static Vector4 ChatAccent()
        {
            // A missing tint, zero, a negative value or NaN all select the fixed chat accent
            // rather than the shared accent.
            if (!(PellenorLive.F("chat.tint", 1f) > 0f)) return Col("chat.col.accent", "4F8CFF");
            return PellenorUI.Col("accent", 1f);
        }

        /// <summary>
        /// Drops the alpha channel entirely.
        /// </summary>
        public static Color Solid(Vector4 c)
        {
            return new Color(c.X, c.Y, c.Z, 1f);
        }

        public static Vector4 Fade(Vector4 c, float alpha)
        {
            return new Vector4(c.X, c.Y, c.Z, Math.Max(0f, Math.Min(1f, alpha)));
        }

        // Signed distance to a rounded box with per-corner radii.
        private static float Dist(float px, float py, float w, float h, float tl, float tr, float br, float bl)
        {
            // Coordinates are relative to the box centre, with y growing downward, so negative dx
            // and dy pick the top-left radius.
            float dx = px - w / 2f;
            float dy = py - h / 2f;
            float radius = dx < 0f ? (dy < 0f ? tl : bl) : (dy < 0f ? tr : br);
            float qx = Math.Abs(dx) - (w / 2f - radius);
            float qy = Math.Abs(dy) - (h / 2f - radius);
            float ox = Math.Max(qx, 0f);
            float oy = Math.Max(qy, 0f);
            // The result is negative inside and positive outside. For example, in a 10x10 box with
            // radius 0, the pixel centre (0.5, 0.5) gives qx = qy = -0.5 and a distance of -0.5.
            return (float)Math.Sqrt(ox * ox + oy * oy) + Math.Min(Math.Max(qx, qy), 0f) - radius;
        }

        /// <summary>
        /// Straight-alpha source-over blend of col at the given coverage into buf[i]; the stored
        /// colour stays unpremultiplied.
        /// </summary>
        private static void Over(Vector4[] buf, int i, Vector4 col, float cover)
        {
            float srcA = col.W * cover;
            if (srcA <= 0f) return;
            var dst = buf[i];
            float outA = srcA + dst.W * (1f - srcA);
            if (outA <= 0f)
            {
                buf[i] = Vector4.Zero;
                return;
            }
            // Colour is weighted by each side's effective alpha and divided by the combined alpha
            // to keep it straight.
            buf[i] = new Vector4(
                (col.X * srcA + dst.X * dst.W * (1f - srcA)) / outA,
                (col.Y * srcA + dst.Y * dst.W * (1f - srcA)) / outA,
                (col.Z * srcA + dst.Z * dst.W * (1f - srcA)) / outA,
                outA);
        }

        /// <summary>
        /// Fills a rounded rectangle with an optional inside border, antialiased over about one
        /// pixel. The bw and bh arguments only matter outside a paint frame.
        /// </summary>
        public static void Box(Vector4[] buf, int bw, int bh, float x, float y, float w, float h, float tl, float tr, float br, float bl, Vector4 fill, Vector4 border, float borderWidth = 1f)
        {
            if (PaintFrameOn)
            {
                float minScale = Math.Min(PaintFrameX, PaintFrameY);
                x *= PaintFrameX;
                w *= PaintFrameX;
                y *= PaintFrameY;
                h *= PaintFrameY;
                // Radii use the smaller axis ratio, so corners stay circular when the two axes
                // scale differently.
                tl *= minScale;
                tr *= minScale;
                br *= minScale;
                bl *= minScale;
                // A border that exists never thins below one real pixel.
                if (borderWidth > 0f) borderWidth = Math.Max(1f, borderWidth * minScale);
                bw = PaintBufferWidth;
                bh = PaintBufferHeight;
            }
            // The loop is clipped to the buffer, so shapes may extend past its edges.
            int x0 = Math.Max(0, (int)Math.Floor(x));
            int y0 = Math.Max(0, (int)Math.Floor(y));
            int x1 = Math.Min(bw, (int)Math.Ceiling(x + w));
            int y1 = Math.Min(bh, (int)Math.Ceiling(y + h));
            for (int py = y0; py < y1; py++)
            {
                for (int px = x0; px < x1; px++)
                {
                    float dist = Dist(px + 0.5f - x, py + 0.5f - y, w, h, tl, tr, br, bl);
                    // A pixel centre exactly on the edge gets half coverage; one full pixel inside
                    // gets full coverage.
                    float cover = Math.Min(1f, Math.Max(0f, 0.5f - dist));
                    if (cover <= 0f) continue;
                    var col = fill;
                    if (borderWidth > 0f && border.W > 0f)
                    {
                        // This is the coverage of the shape shrunk by the border width, relative
                        // to the outer coverage. With width 1, dist -0.5 gives inner 0 (all
                        // border) and dist -2 gives inner 1 (all fill).
                        float inner = Math.Min(1f, Math.Max(0f, 0.5f - (dist + borderWidth))) / cover;
                        col = fill * inner + border * (1f - inner);
                    }
                    Over(buf, px + py * bw, col, cover);
                }
            }
        }

        public static void Box(Vector4[] buf, int bw, int bh, float x, float y, float w, float h, float r, Vector4 fill)
        {
            Box(buf, bw, bh, x, y, w, h, r, r, r, r, fill, Vector4.Zero, 0f);
        }

        /// <summary>
        /// Draws an antialiased capsule of the given thickness between two points; it becomes a
        /// round dot when the points coincide.
        /// </summary>
        public static void Line(Vector4[] buf, int bw, int bh, float ax, float ay, float bx, float by, float thick, Vector4 col)
        {
            if (PaintFrameOn)
            {
                ax *= PaintFrameX;
                bx *= PaintFrameX;
                ay *= PaintFrameY;
                by *= PaintFrameY;
                thick = Math.Max(1f, thick * Math.Min(PaintFrameX, PaintFrameY));
                bw = PaintBufferWidth;
                bh = PaintBufferHeight;
            }
            // The extra pixel of padding leaves room for the antialiased fringe.
            float pad = thick / 2f + 1f;
            int x0 = Math.Max(0, (int)Math.Floor(Math.Min(ax, bx) - pad));
            int y0 = Math.Max(0, (int)Math.Floor(Math.Min(ay, by) - pad));
            int x1 = Math.Min(bw, (int)Math.Ceiling(Math.Max(ax, bx) + pad));
            int y1 = Math.Min(bh, (int)Math.Ceiling(Math.Max(ay, by) + pad));
            float dx = bx - ax;
            float dy = by - ay;
            float lenSq = dx * dx + dy * dy;
            for (int py = y0; py < y1; py++)
            {
                for (int px = x0; px < x1; px++)
                {
                    float rx = px + 0.5f - ax;
                    float ry = py + 0.5f - ay;
                    // Projects the pixel onto the segment and clamps it to the ends, which rounds
                    // the caps.
                    float t = lenSq <= 0f ? 0f : Math.Max(0f, Math.Min(1f, (rx * dx + ry * dy) / lenSq));
                    float ex = rx - dx * t;
                    float ey = ry - dy * t;
                    float dist = (float)Math.Sqrt(ex * ex + ey * ey) - thick / 2f;
                    Over(buf, px + py * bw, col, Math.Min(1f, Math.Max(0f, 0.5f - dist)));
                }
            }
        }

        /// <summary>
        /// Returns the cached texture for key when it is still alive; otherwise it paints a new w*h
        /// straight-alpha buffer and uploads it. The key must change whenever the painted content
        /// would.
        /// </summary>
        public static Texture2D Make(string key, int w, int h, Action<Vector4[]> paint)
        {
            Texture2D tex;
            if (Cache.TryGetValue(key, out tex) && tex != null && !tex.IsDisposed) return tex;
            // Past 1500 entries the whole cache is emptied rather than evicted one entry at a
            // time.
            if (Cache.Count > 1500) Cache.Clear();
            var buf = new Vector4[w * h];
            paint(buf);
            var data = new Color[w * h];
            for (int i = 0; i < buf.Length; i++)
            {
                var v = buf[i];
                // Straight alpha becomes premultiplied, which SpriteBatch's default alpha blending
                // expects.
                data[i] = new Color(v.X * v.W, v.Y * v.W, v.Z * v.W, v.W);
            }
            tex = new Texture2D(GameFacade.GraphicsDevice, w, h);
            tex.SetData(data);
            Cache[key] = tex;
            return tex;
        }

        public static string Key(Vector4 c)
        {
            return K(c);
        }

        /// <summary>
        /// Builds eight lowercase hex digits, RGBA, with truncation; for example, (1, 0.5, 0, 1)
        /// gives "ff7f00ff".
        /// </summary>
        private static string K(Vector4 c)
        {
            return ((int)(c.X * 255f)).ToString("x2") + ((int)(c.Y * 255f)).ToString("x2")
                + ((int)(c.Z * 255f)).ToString("x2") + ((int)(c.W * 255f)).ToString("x2");
        }

        public static int PanelMargin(float radius)
        {
            // Room for the largest corner plus two pixels; for example, radius 6.5 gives 9.
            return (int)Math.Ceiling(radius) + 2;
        }

        /// <summary>
        /// Builds a square nine-slice source: a corner margin on every side around a 4-pixel centre
        /// that stretches. For example, radius 8 gives margin 10 and a 24-pixel square.
        /// </summary>
        public static Texture2D Panel(float tl, float tr, float br, float bl, Vector4 fill, Vector4 border, float borderWidth = 1f)
        {
            int margin = PanelMargin(Math.Max(Math.Max(tl, tr), Math.Max(br, bl)));
            int s = margin * 2 + 4;
            return Twin(Make("panel/" + tl + "/" + tr + "/" + br + "/" + bl + "/" + K(fill) + K(border) + borderWidth, s, s, buf =>
            {
                Box(buf, s, s, 0f, 0f, s, s, tl, tr, br, bl, fill, border, borderWidth);
            }), f =>
            {
                int S = Px(s, f);
                // This twin scales its radii and border directly instead of through the paint
                // frame; a present border stays at least one pixel wide.
                float bw = borderWidth > 0f ? Math.Max(1f, borderWidth * f) : 0f;
                return Make("panel@" + f + "/" + tl + "/" + tr + "/" + br + "/" + bl + "/" + K(fill) + K(border) + borderWidth, S, S, buf =>
                {
                    Box(buf, S, S, 0f, 0f, S, S, tl * f, tr * f, br * f, bl * f, fill, border, bw);
                });
            });
        }

        /// <summary>
        /// Crops src to fill w x h while keeping its aspect, then rounds the corners with radius r.
        /// It returns src unchanged when src is unusable or either side is under 2.
        /// </summary>
        public static Texture2D Photo(string key, Texture2D src, int w, int h, float r)
        {
            if (src == null || src.IsDisposed || w < 2 || h < 2) return src;
            int sw = src.Width;
            int sh = src.Height;
            var px = new Color[sw * sh];
            src.GetData(px);
            return Make("photo/" + key + "/" + sw + "x" + sh + "/" + w + "x" + h + "/" + r, w, h, buf =>
            {
                // A white rounded box is painted first only to get the corner alpha mask; its
                // colour is replaced below.
                Box(buf, w, h, 0f, 0f, w, h, r, new Vector4(1f, 1f, 1f, 1f));
                // Cover fit: the larger ratio fills both sides and the overflow is centred. For
                // example, a 200x100 source into 50x50 gives scale 0.5, offX 50 and offY 0.
                float scale = Math.Max((float)w / sw, (float)h / sh);
                float offX = (sw - w / scale) / 2f;
                float offY = (sh - h / scale) / 2f;
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        float alpha = buf[y * w + x].W;
                        if (alpha <= 0f) continue;
                        float fx0 = offX + x / scale;
                        float fy0 = offY + y / scale;
                        float fx1 = offX + (x + 1) / scale;
                        float fy1 = offY + (y + 1) / scale;
                        int sx0 = Math.Max(0, (int)fx0);
                        int sy0 = Math.Max(0, (int)fy0);
                        // Every destination pixel averages at least one source texel, even when
                        // shrinking is slight or the image is enlarged.
                        int sx1 = Math.Min(sw, Math.Max(sx0 + 1, (int)Math.Ceiling(fx1)));
                        int sy1 = Math.Min(sh, Math.Max(sy0 + 1, (int)Math.Ceiling(fy1)));
                        float red = 0f;
                        float green = 0f;
                        float blue = 0f;
                        int count = 0;
                        for (int sy = sy0; sy < sy1; sy++)
                        {
                            for (int sx = sx0; sx < sx1; sx++)
                            {
                                var c = px[sy * sw + sx];
                                red += c.R;
                                green += c.G;
                                blue += c.B;
                                count++;
                            }
                        }
                        if (count == 0)
                            buf[y * w + x] = Vector4.Zero;
                        else
                            buf[y * w + x] = new Vector4(red / count / 255f, green / count / 255f, blue / count / 255f, alpha);
                    }
                }
            });
        }

        // Removes a flat background colour touching the edges by flood fill.
        public static Texture2D CutOut(Texture2D src, int tol)
        {
            if (src == null || src.IsDisposed) return src;
            // A change in the live settings version, or more than 3000 entries, disposes all
            // earlier results and starts over.
            if (CutSeen != PellenorLive.Version || CutDone.Count > 3000)
            {
                CutSeen = PellenorLive.Version;
                foreach (var old in CutDone.Values)
                {
                    if (old != null && !old.IsDisposed) old.Dispose();
                }
                CutDone.Clear();
            }
            Texture2D done;
            if (CutDone.TryGetValue(src, out done))
            {
                // A stored null means an earlier attempt gave nothing, so the source is returned
                // without trying again.
                if (done == null || done.IsDisposed) return src;
                return done;
            }
            Texture2D result = null;
            try
            {
                int w = src.Width;
                int h = src.Height;
                // Only images from 8x8 up to 262144 pixels are processed; others are cached as
                // null.
                if (w >= 8 && h >= 8 && w * h <= 262144)
                {
                    var px = new Color[w * h];
                    src.GetData(px);
                    var topLeft = px[0];
                    var topRight = px[w - 1];
                    var bottomLeft = px[(h - 1) * w];
                    var bottomRight = px[h * w - 1];
                    Func<Color, Color, int> diff = (a, b) =>
                        Math.Max(Math.Abs(a.R - b.R), Math.Max(Math.Abs(a.G - b.G), Math.Abs(a.B - b.B)));
                    // A background is assumed only when the top-left corner is mostly opaque and
                    // the other three corners are within 13 per channel of it.
                    if (topLeft.A > 200 && diff(topLeft, topRight) < 14 && diff(topLeft, bottomLeft) < 14 && diff(topLeft, bottomRight) < 14)
                    {
                        var bg = topLeft;
                        var gone = new bool[w * h];
                        var stack = new Stack<int>();
                        // Marks and queues a pixel within tol of the background that is not yet
                        // marked; out-of-range coordinates are ignored.
                        Action<int, int> visit = (x, y) =>
                        {
                            if (x < 0 || y < 0 || x >= w || y >= h) return;
                            int i = y * w + x;
                            if (gone[i] || diff(px[i], bg) > tol) return;
                            gone[i] = true;
                            stack.Push(i);
                        };
                        // Seeds come from every border pixel, so only background connected to an
                        // edge is removed, and enclosed areas of the same colour remain.
                        for (int x = 0; x < w; x++)
                        {
                            visit(x, 0);
                            visit(x, h - 1);
                        }
                        for (int y = 0; y < h; y++)
                        {
                            visit(0, y);
                            visit(w - 1, y);
                        }
                        // An explicit stack with 4-neighbour spread avoids recursion depth limits
                        // on large regions.
                        while (stack.Count > 0)
                        {
                            int i = stack.Pop();
                            int x = i % w;
                            int y = i / w;
                            visit(x + 1, y);
                            visit(x - 1, y);
                            visit(x, y + 1);
                            visit(x, y - 1);
                        }
                        var outPx = new Color[w * h];
                        for (int y = 0; y < h; y++)
                        {
                            for (int x = 0; x < w; x++)
                            {
                                int i = y * w + x;
                                // Removed pixels stay default, which is transparent.
                                if (gone[i]) continue;
                                var c = px[i];
                                bool edge = (x > 0 && gone[i - 1])
                                    || (x < w - 1 && gone[i + 1])
                                    || (y > 0 && gone[i - w])
                                    || (y < h - 1 && gone[i + w]);
                                // Kept pixels next to removed ones and still close to the
                                // background are halved in every channel, alpha included, which
                                // softens the fringe.
                                float keep = edge && diff(c, bg) < tol * 2 ? 0.5f : 1f;
                                outPx[i] = new Color((byte)(c.R * keep), (byte)(c.G * keep), (byte)(c.B * keep), (byte)(c.A * keep));
                            }
                        }
                        result = new Texture2D(src.GraphicsDevice, w, h);
                        result.SetData(outPx);
                    }
                }
            }
            catch (Exception)
            {
                result = null;
            }
            CutDone[src] = result;
            return result ?? src;
        }

        /// <summary>
        /// Sets up img as a nine-slice with margins matching the corner radius. Its size is kept at
        /// least 2*margin+1 so that opposite corners never overlap.
        /// </summary>
        public static void Apply(UIImage img, Texture2D tex, float radius, float w, float h)
        {
            int margin = PanelMargin(radius);
            img.Texture = tex;
            img.With9Slice(margin, margin, margin, margin);
            img.SetSize(Math.Max(w, margin * 2 + 1), Math.Max(h, margin * 2 + 1));
        }

        /// <summary>
        /// Builds a horizontal strip of four fw-wide state cells; fill and border need at least
        /// four entries. The glyph callback gets the buffer, the strip width, the cell's x offset
        /// and the state index.
        /// </summary>
        public static Texture2D Button(string name, int fw, int fh, float radius, Vector4[] fill, Vector4[] border, Action<Vector4[], int, int, int> glyph = null)
        {
            string key = "btn/" + name + "/" + fw + "/" + fh + "/" + radius;
            for (int i = 0; i < 4; i++) key = key + K(fill[i]) + K(border[i]);
            // Passing 4 as the cell count keeps each cell a whole number of pixels in the hi-res
            // twin.
            return MakeV(key, fw * 4, fh, buf =>
            {
                for (int i = 0; i < 4; i++)
                {
                    // A border is drawn, one unit wide, only when that state's border colour has
                    // alpha.
                    Box(buf, fw * 4, fh, i * fw, 0f, fw, fh, radius, radius, radius, radius, fill[i], border[i], border[i].W > 0f ? 1f : 0f);
                    if (glyph != null) glyph(buf, fw * 4, i * fw, i);
                }
            }, 4);
        }

        /// <summary>
        /// Builds a strip four handles tall: the track fills the top three handle lengths and the
        /// thumb the last, both centred horizontally.
        /// </summary>
        public static Texture2D SliderV(int w, int handle, float bar, Vector4 track, Vector4 thumb)
        {
            // The builder passes pixel-scaled arguments back into SliderV, and the scaled bar
            // width is part of the key.
            return Twin(Make("sv/" + w + "/" + handle + "/" + bar + K(track) + K(thumb), w, handle * 4, buf =>
            {
                float x = (w - bar) / 2f;
                Box(buf, w, handle * 4, x, 0f, bar, handle * 3, bar / 2f, track);
                Box(buf, w, handle * 4, x, handle * 3, bar, handle, bar / 2f, thumb);
            }), f => SliderV(Px(w, f), Px(handle, f), bar * f, track, thumb));
        }

        public static Texture2D SliderH(int h, float bar, Vector4 track, Vector4 thumb, Vector4 thumbEdge)
        {
            // Unless slider tinting is enabled, the thumb edge uses the thumb colour, so no
            // separate edge shows.
            if (PellenorLive.F("slider.tint", 0f) <= 0f) thumbEdge = thumb;
            return Twin(Make("sh/" + h + "/" + bar + K(track) + K(thumb) + K(thumbEdge), h * 4, h, buf =>
            {
                // The track runs across the first three h-wide cells, centred vertically.
                Box(buf, h * 4, h, 0f, (h - bar) / 2f, h * 3, bar, bar / 2f, track);
                float r = (h - 2) / 2f;
                // The thumb is a circle inset one pixel inside the fourth cell, with a one-pixel
                // edge.
                Box(buf, h * 4, h, h * 3 + 1, 1f, h - 2, h - 2, r, r, r, r, thumb, thumbEdge, 1f);
            }), f => SliderH(Px(h, f), bar * f, track, thumb, thumbEdge));
        }
    }
}
