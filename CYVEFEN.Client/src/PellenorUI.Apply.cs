/*
 * Builds the text styles and four-frame button textures used by the panel UI, and applies layout
 * attributes from a placed line to a live element. ButtonTexture draws four w-wide frames side by
 * side in one w*4-by-h buffer, optionally stamping an icon mask into each frame. It hands
 * PellenorSkin a rebuild callback that re-runs itself at a scale factor. Apply is called per
 * placement with a snapshot from Remember as the baseline, and runs one-time work only while
 * pl.Cur does not yet refer to the element. AwayTick keeps the avatar's away bit in line with
 * input idleness, and BeforeDraw runs a Tick when any live panel has Applied == -1 and then parks
 * hidden elements at Away.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Ninject;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.DataService;
using CYVEFEN.Common.Rendering.Framework.Model;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// Clones the default button style so the shared default is not changed. The font size
        /// comes from the line's "font" attribute (default 9), and the colour comes from its
        /// "color" attribute, falling back to the "text" colour.
        /// </summary>
        static TextStyle ButtonStyle(Line l)
        {
            var style = TextStyle.DefaultButton.Clone();
            style.Size = (int)l.F("font", 9f);
            style.Shadow = false;
            style.Color = PellenorSkin.Solid(Colour(l.A("color", null), "text", 1f));
            style.SelectedColor = Color.White;
            style.HighlightedColor = Color.White;
            style.DisabledColor = PellenorSkin.Solid(Colour("dim", "dim", 1f));
            return style;
        }

        /// <summary>
        /// Same recipe as ButtonStyle, but the size is passed in and the rest colour is always
        /// "text".
        /// </summary>
        internal static TextStyle TabTextStyle(int size)
        {
            var style = TextStyle.DefaultButton.Clone();
            style.Size = size;
            style.Shadow = false;
            style.Color = PellenorSkin.Solid(Colour("text", "text", 1f));
            style.SelectedColor = Color.White;
            style.HighlightedColor = Color.White;
            style.DisabledColor = PellenorSkin.Solid(Colour("dim", "dim", 1f));
            return style;
        }

        // Button states as images: same bevel pixels, four fills
        internal static Microsoft.Xna.Framework.Graphics.Texture2D PlateTexture(int h, float r)
        {
            // State 1 fills with accent at 30% alpha and is the only state given an edge (the
            // accent); state 3 is the fill faded to 45%, and the other edges are transparent.
            var fill = Colour("button", "button", 1f);
            var acc = Colour("accent", "accent", 1f);
            var clear = Vector4.Zero;
            return PellenorSkin.Button("ui/plate", 30, h, r,
                new[] { fill, PellenorSkin.Fade(acc, 0.30f), Colour("button.over", "button.over", 1f), PellenorSkin.Fade(fill, 0.45f) },
                new[] { clear, acc, clear, clear });
        }

        /// <summary>
        /// Frames are laid out left to right as states 0 to 3. When a non-disposed icon is given,
        /// its glyph mask is taken only from the leftmost quarter of its width; a fileMask given
        /// with its own size replaces that mask.
        /// </summary>
        static Microsoft.Xna.Framework.Graphics.Texture2D ButtonTexture(
            int w, int h, float r, Microsoft.Xna.Framework.Graphics.Texture2D icon,
            float iconScale, string name, float[] fileMask = null, int fileW = 0, int fileH = 0,
            float iconSize = 18f, bool flat = false, float selA = 0.38f, float overA = 0.18f,
            string swatch = null, bool tone = false, float iconLeft = -1f,
            float toneEdge = 0.35f, float toneEdgeA = 0.90f, string toneCol = null, float iconDy = 0f,
            bool iconSel = false)
        {
            var btn = Colour("button", "button", 1f);
            var acc = Colour("accent", "accent", 1f);
            var over = Colour("button.over", "button.over", 1f);
            var edge = Colour("button.edge", "button.edge", 1f);
            var text = Colour("text", "text", 1f);
            var dim = Colour("dim", "dim", 1f);
            float[] mask = null;
            int mw = 0, mh = 0;
            // A width of at least 4 guarantees the quarter-width mask is at least one pixel wide.
            if (icon != null && !icon.IsDisposed && icon.Width >= 4)
            {
                try
                {
                    mw = icon.Width / 4; mh = icon.Height;
                    var px = new Color[icon.Width * icon.Height];
                    icon.GetData(px);
                    mask = new float[mw * mh];
                    for (int y = 0; y < mh; y++)
                        for (int x = 0; x < mw; x++)
                        {
                            // Rows are read with the full icon width as stride, because the mask
                            // covers only the first quarter of each row.
                            var c = px[x + y * icon.Width];
                            if (c.A == 0) continue;
                            float a = c.A / 255f;
                            // Divides by alpha to undo premultiplication before measuring
                            // brightness and colourfulness.
                            float rr = (c.R / 255f) / a, gg = (c.G / 255f) / a, bb = (c.B / 255f) / a;
                            float mx = Math.Max(rr, Math.Max(gg, bb)), mn = Math.Min(rr, Math.Min(gg, bb));
                            // The mask keeps bright, near-grey pixels: luma 0.30 or less gives 0
                            // and 0.75 gives 1, while chroma 0.10 or less keeps full weight and
                            // 0.35 or more gives 0. Opaque white gives 1, pure red gives 0 (luma
                            // 0.299), and opaque mid-grey 0.5 gives about 0.44.
                            float chroma = mx > 0f ? (mx - mn) / mx : 0f;
                            float luma = 0.299f * rr + 0.587f * gg + 0.114f * bb;
                            float lum = Math.Max(0f, Math.Min(1f, (luma - 0.30f) / 0.45f));
                            float chr = 1f - Math.Max(0f, Math.Min(1f, (chroma - 0.10f) / 0.25f));
                            mask[x + y * mw] = lum * chr * a;
                        }
                }
                catch (Exception) { mask = null; }
            }
            if (fileMask != null)
            {
                mask = fileMask; mw = fileW; mh = fileH;
                // Fits the longer side of the file mask to iconSize; a 36x24 mask with iconSize 18
                // gives a scale of 0.5, and Max(1, …) prevents division by zero.
                iconScale = iconSize / Math.Max(1, Math.Max(mw, mh));
            }
            // The key folds in every parameter and each resolved theme colour, so a changed colour
            // or option produces a different key. Icon and file mask identity enter only through
            // their hash codes.
            var key = "ui/btn/" + name + "/" + w + "x" + h + "/" + r + "/" + iconScale + "/" + (icon != null ? icon.GetHashCode() : 0) + "/" + (fileMask != null ? fileMask.GetHashCode() : 0) + "/" + flat + selA + "/" + overA + "/" + swatch + "/" + tone + "/" + iconLeft + "/" + toneEdge + "/" + toneEdgeA + "/" + toneCol + "/" + iconDy + "/" + iconSel + PellenorSkin.Key(btn) + PellenorSkin.Key(acc) + PellenorSkin.Key(over) + PellenorSkin.Key(edge) + PellenorSkin.Key(text) + PellenorSkin.Key(dim) + "/" + (toneCol != null ? PellenorSkin.Key(Colour(toneCol, "accent", 1f)) : "") + "/" + (swatch != null ? PellenorSkin.Key(Colour(swatch, "accent", 1f)) : "");
            // The second lambda rebuilds the same button at factor tf, scaling pixel sizes,
            // radius, icon scale, offsets and iconSize. Alphas, tone amounts and a negative
            // iconLeft (meaning centred) are kept as they are.
            return PellenorSkin.Twin(PellenorSkin.Make(key, w * 4, h, (buf) =>
            {
                // Default state fills: button colour, accent darkened to 85%, the hover colour,
                // and the button colour faded to 45%.
                var fill = new[] { btn, new Vector4(acc.X * 0.85f, acc.Y * 0.85f, acc.Z * 0.85f, 1f), over, PellenorSkin.Fade(btn, 0.45f) };
                var edges = new[] { edge, acc, Vector4.Lerp(edge, new Vector4(1, 1, 1, 1), 0.15f), PellenorSkin.Fade(edge, 0.4f) };
                var glyphs = new[] { text, new Vector4(1, 1, 1, 1), new Vector4(1, 1, 1, 1), PellenorSkin.Fade(dim, 0.6f) };
                if (toneCol != null) acc = Colour(toneCol, "accent", 1f);
                if (tone)
                {
                    var clear = Vector4.Zero;
                    // With the default selA of 0.38, the tone fills have alphas 0.38, 0.80, 0.58
                    // and about 0.11 for states 0 to 3.
                    fill = new[] { PellenorSkin.Fade(acc, selA), PellenorSkin.Fade(acc, Math.Min(1f, selA + 0.42f)), PellenorSkin.Fade(acc, Math.Min(1f, selA + 0.20f)), PellenorSkin.Fade(acc, selA * 0.30f) };
                    edges = new[] { clear, clear, clear, clear };
                    if (toneEdgeA > 0f)
                    {
                        // A toned edge lifts the tone towards white and paints it bolder in the lit states.
                        var le = Vector4.Lerp(new Vector4(acc.X, acc.Y, acc.Z, 1f), new Vector4(1f, 1f, 1f, 1f), Math.Max(0f, Math.Min(1f, toneEdge)));
                        // The second edge tone is a further 25% towards white and is used for
                        // states 1 and 2; state 3 gets no edge.
                        var le2 = Vector4.Lerp(le, new Vector4(1f, 1f, 1f, 1f), 0.25f);
                        edges = new[] { PellenorSkin.Fade(le, toneEdgeA), PellenorSkin.Fade(le2, 1f), PellenorSkin.Fade(le2, Math.Min(1f, toneEdgeA + 0.1f)), clear };
                    }
                }
                else if (flat)
                {
                    // Flat buttons are invisible at rest and when disabled. Only states 1 and 2
                    // get an accent wash, and the glyph keeps the text colour except when
                    // disabled.
                    var clear = Vector4.Zero;
                    fill = new[] { clear, PellenorSkin.Fade(acc, selA), PellenorSkin.Fade(acc, overA), clear };
                    edges = new[] { clear, clear, clear, clear };
                    glyphs = new[] { text, text, text, PellenorSkin.Fade(dim, 0.6f) };
                }
                // A swatch overrides the fills and edges chosen by tone or flat, but not their
                // glyph colours.
                if (swatch != null)
                {
                    // colour swatch: solid at rest, brightened in states 1 and 2
                    var sw = Colour(swatch, "accent", 1f);
                    // Keeps the swatch's own alpha while moving its colour towards white by the
                    // live "swatch.lit" amount.
                    var lit = Vector4.Lerp(sw, new Vector4(1f, 1f, 1f, sw.W), PellenorLive.F("swatch.lit", 0.28f));
                    fill = new[] { sw, lit, lit, PellenorSkin.Fade(sw, PellenorLive.F("swatch.off", 0.30f)) };
                    edges = new[] { edge, text, text, Vector4.Zero };
                }
                for (int st = 0; st < 4; st++)
                {
                    // Toned frames are inset by one pixel on each side, leaving a transparent gap
                    // between adjacent states.
                    if (tone)
                        PellenorSkin.Box(buf, w * 4, h, st * w + 1, 0f, w - 2, h,
                            r, r, r, r, fill[st], edges[st], 1f);
                    else
                        PellenorSkin.Box(buf, w * 4, h, st * w, 0f, w, h,
                            r, r, r, r, fill[st], edges[st], 1f);
                    if (mask == null) continue;
                    // With iconSel set, the glyph is stamped only into frame 1.
                    if (iconSel && st != 1) continue;
                    // Caps the scale so the glyph leaves 3 px on each side. For w=30, h=24, a
                    // 36x36 mask and iconScale 0.5, fs=min(0.5, 0.67, 0.5)=0.5, giving an 18x18
                    // glyph at ox=st*30+6 and oy=3.
                    float fs = Math.Min(iconScale, Math.Min((w - 6f) / mw, (h - 6f) / mh));
                    int gw = (int)(mw * fs), gh = (int)(mh * fs);
                    int ox = st * w + (iconLeft >= 0f ? (int)iconLeft : (w - gw) / 2), oy = (h - gh) / 2 + (int)iconDy;
                    for (int py = 0; py < gh; py++)
                        for (int px = 0; px < gw; px++)
                        {
                            // Box-filters the mask: each output pixel averages the source texels
                            // it covers, and always at least one texel when upscaling.
                            float x0 = px / fs, y0 = py / fs, x1 = (px + 1) / fs, y1 = (py + 1) / fs;
                            float cov = 0f; int cn = 0;
                            for (int sy = (int)y0; sy < Math.Max((int)y0 + 1, (int)Math.Ceiling(y1)) && sy < mh; sy++)
                                for (int sx = (int)x0; sx < Math.Max((int)x0 + 1, (int)Math.Ceiling(x1)) && sx < mw; sx++)
                                { cov += mask[sx + sy * mw]; cn++; }
                            float c = cn > 0 ? cov / cn : 0f;
                            if (c <= 0.01f) continue;
                            int at = ox + px + (oy + py) * (w * 4);
                            // Guards against indices outside the whole buffer, for example from a
                            // negative iconDy.
                            if (at < 0 || at >= buf.Length) continue;
                            var dst = buf[at];
                            var src = glyphs[st];
                            // Source-over blend in straight alpha: the result alpha is sa +
                            // da(1−sa), and the colour channels are weighted by their alphas and
                            // divided by that result alpha.
                            float sa = c * src.W;
                            float oa = sa + dst.W * (1f - sa);
                            if (oa <= 0f) continue;
                            buf[at] = new Vector4(
                                (src.X * sa + dst.X * dst.W * (1f - sa)) / oa,
                                (src.Y * sa + dst.Y * dst.W * (1f - sa)) / oa,
                                (src.Z * sa + dst.Z * dst.W * (1f - sa)) / oa,
                                oa);
                        }
                }
            }),
            (tf) => ButtonTexture(PellenorSkin.Px(w, tf), PellenorSkin.Px(h, tf), r * tf, icon, iconScale * tf, name, fileMask, fileW, fileH,
                iconSize * tf, flat, selA, overA, swatch, tone, iconLeft >= 0f ? iconLeft * tf : -1f,
                toneEdge, toneEdgeA, toneCol, iconDy * tf, iconSel));
        }
        /// <summary>
        /// Reads the button's click delegate through the reflected ClickField and invokes it with
        /// the button. Nothing happens if the field or handler is absent, and any exception is
        /// discarded.
        /// </summary>
        static void Press(UIButton target)
        {
            try
            {
                var h = ClickField != null ? ClickField.GetValue(target) as Delegate : null;
                if (h != null) h.DynamicInvoke(target);
            }
            catch (Exception) { }
        }

        static void Apply(PanelState ps, Placed pl, UIElement e)
        {
            // The snapshot holds the element's remembered size, style and alignment, used as
            // fallbacks when attributes are absent.
            var snap = Remember(ps, e);
            var l = pl.L;
            // Hidden placements are only parked at Away; no other attribute is applied.
            if (pl.Hidden)
            {
                if (e.Position != Away) e.Position = Away;
                return;
            }
            // Scale is uniform and is touched only when the line declares it.
            if (l.A("scale", null) != null)
            {
                float sc = l.F("scale", 1f);
                if (e.ScaleX != sc) { e.ScaleX = sc; e.ScaleY = sc; }
            }
            var lbl = e as UILabel;
            if (lbl != null)
            {
                var sz = new Vector2(Extent(l.A("w", null), pl.Ref.W, snap.Size.X), Extent(l.A("h", null), pl.Ref.H, snap.Size.Y));
                if (lbl.Size != sz) lbl.Size = sz;
                // The caption style is rebuilt only when the element is new to this placement, so
                // later runs keep style changes made below.
                if (!ReferenceEquals(pl.Cur, e) && (l.A("font", null) != null || l.A("color", null) != null || l.A("shadow", null) != null))
                    lbl.CaptionStyle = Style(snap.Style, l, null);
                if (l.A("align", null) != null)
                {
                    var al = Align(l.A("align", null), snap.Align);
                    if (lbl.Alignment != al) lbl.Alignment = al;
                }
                if (string.Equals(l.A("ghost", null), "lot", StringComparison.OrdinalIgnoreCase))
                {
                    // State 0 (WallsNow() below 0) dims the caption to the "dim" colour at 55%.
                    // The style is re-made only on a state change or a new element.
                    int state = WallsNow() < 0 ? 0 : 1;
                    if (!lbl.Visible) lbl.Visible = true;
                    if (pl.GhostState != state || !ReferenceEquals(pl.Cur, e))
                    {
                        pl.GhostState = state;
                        var gst = Style(snap.Style, l, null);
                        if (state == 0) { gst = gst.Clone(); gst.Color = PellenorSkin.Solid(Col("dim", 1f)) * 0.55f; }
                        lbl.CaptionStyle = gst;
                    }
                }
                // Fit-shrink for captions: cached per caption + element, re-solved only when either changes.
                if (l.F("shrink", 0f) > 0f && lbl.Caption != null && (!ReferenceEquals(pl.Cur, e) || pl.ShrunkFor != lbl.Caption))
                {
                    // Records the caption so that an unchanged caption on the same element skips
                    // the size search.
                    pl.ShrunkFor = lbl.Caption;
                    var fst = Style(snap.Style, l, null);
                    int fsz = fst.Size;
                    // Six pixels of the label width are kept as padding.
                    float avail = lbl.Size.X - 6f;
                    var cap = lbl.Caption.Trim();
                    // Two lines first: shrink with a floor; otherwise one shrunken line.
                    bool wrapped = false;
                    // Two-line fitting is tried only when the text overflows, contains a space
                    // after its first character, and "wrap" is not 0.
                    if (fst.MeasureString(cap).X > avail && cap.IndexOf(' ') > 0 && l.F("wrap", 1f) > 0f)
                    {
                        wrapped = true;
                        // The floor defaults to two points below the size but not under 7: 11
                        // gives 9, and 8 gives 7.
                        int floor = (int)l.F("wrap.font", System.Math.Max(7, fsz - 2));
                        if (floor < fsz) { fsz = floor; fst = fst.Clone(); fst.Size = fsz; }
                        while (fsz > 7)
                        {
                            float widest = float.MaxValue;
                            // Tries every space as the break point and keeps the split whose wider
                            // half is narrowest; the loop ends when that fits or the size reaches
                            // 7.
                            for (int sp = cap.IndexOf(' '); sp > 0; sp = cap.IndexOf(' ', sp + 1))
                                widest = System.Math.Min(widest, System.Math.Max(fst.MeasureString(cap.Substring(0, sp)).X, fst.MeasureString(cap.Substring(sp + 1)).X));
                            if (widest <= avail) break;
                            fsz--; fst = fst.Clone(); fst.Size = fsz;
                        }
                    }
                    else while (fsz > 7 && fst.MeasureString(cap).X > avail) { fsz--; fst = fst.Clone(); fst.Size = fsz; }
                    lbl.MaxLines = wrapped ? 2 : 1;
                    if (lbl.Wrapped != wrapped) lbl.Wrapped = wrapped;
                    lbl.CaptionStyle = fst;
                }
            }
            else
            {
                // The "new" look is applied once per element, restyling sliders and text edits.
                if (!ReferenceEquals(pl.Cur, e) && string.Equals(l.A("look", null), "new", StringComparison.OrdinalIgnoreCase))
                {
                    var slider = e as UISlider;
                    if (slider != null)
                        slider.Texture = PellenorSkin.SliderV((int)System.Math.Max(5, l.F("bar.w", 8f)), (int)l.F("handle", 28f), l.F("bar", 4f),
                            new Microsoft.Xna.Framework.Vector4(1f, 1f, 1f, 0.07f), PellenorSkin.Col("chat.col.scroll", "5B6577", 1f));
                    var edit = e as UITextEdit;
                    if (edit != null)
                    {
                        // Cloned so that the edit's current or default style object is not
                        // changed.
                        var ts = (edit.TextStyle ?? TextStyle.DefaultLabel).Clone();
                        ts.Color = PellenorSkin.Solid(Colour(l.A("color", null), "text", 1f));
                        ts.Shadow = false;
                        ts.CursorColor = PellenorSkin.Solid(Col("accent", 1f));
                        if (l.A("font", null) != null) ts.Size = (int)l.F("font", 9f);
                        edit.TextStyle = ts;
                        if (l.A("align", null) != null) edit.Alignment = Align(l.A("align", null), TextAlignment.Middle | TextAlignment.Left);
                    }
                }

                // Slider geometry follows the declared height
                var slider2 = e as UISlider;
                // The slider takes its length from "h" and a bar width of at least 5.
                if (slider2 != null && l.A("h", null) != null && !ReferenceEquals(pl.Cur, e)) slider2.SetSize(System.Math.Max(5, l.F("bar.w", 8f)), l.F("h", 100f));
                var edit2 = e as UITextEdit;
                if (edit2 != null && (l.A("w", null) != null || l.A("h", null) != null))
                {
                    var ws = Extent(l.A("w", null), pl.Ref.W, edit2.Width);
                    var hs = Extent(l.A("h", null), pl.Ref.H, edit2.Height);
                    // Differences of half a pixel or less are ignored, so rounding does not cause
                    // repeated resizes.
                    if (System.Math.Abs(edit2.Width - ws) > 0.5f || System.Math.Abs(edit2.Height - hs) > 0.5f) edit2.SetSize(ws, hs);
                }
                var list = e as UIListBox;
                if (list != null && (l.A("w", null) != null || l.A("h", null) != null))
                {
                    if (!ReferenceEquals(pl.Cur, e))
                    {
                        float ws = Extent(l.A("w", null), pl.Ref.W, list.Width);
                        float hs = Extent(l.A("h", null), pl.Ref.H, list.Height);
                        if (l.A("row", null) != null)
                            list.RowHeight = System.Math.Max(8, (int)l.F("row", 16f));
                        // Visible rows are height divided by row height, at least 1: 100 / 16
                        // gives 6.
                        list.VisibleRows = System.Math.Max(1, (int)(hs / System.Math.Max(1, list.RowHeight)));
                        list.SetSize(ws, hs);
                        // Widen the last column over the declared width.
                        var cols = list.Columns;
                        if (cols != null && cols.Count > 0)
                        {
                            int used = 0;
                            for (int ci = 0; ci < cols.Count - 1; ci++) used += cols[ci].Width;
                            // The last column takes the width left over, at least 10: a width of
                            // 200 with earlier columns of 60 and 50 gives 90.
                            cols[cols.Count - 1].Width = System.Math.Max(10, (int)ws - used);
                        }
                    }
                }

                // Declared image extent: resize to its rect
                var img = e as UIImage;
                // Images are resized once per element, only when w or h is declared.
                if (img != null && (l.A("w", null) != null || l.A("h", null) != null) && !ReferenceEquals(pl.Cur, e))
                    img.SetSize(Extent(l.A("w", null), pl.Ref.W, img.Width), Extent(l.A("h", null), pl.Ref.H, img.Height));
            }
            var ms = Measure(e);
            // Coord receives the measured size times the scale, so placement uses the drawn
            // extent.
            var pos = new Vector2(Coord(l.A("x", null), pl.Ref.X, pl.Ref.W, ms.X * e.ScaleX), Coord(l.A("y", null), pl.Ref.Y, pl.Ref.H, ms.Y * e.ScaleY));
            var sim = e as UISim;
            if (sim != null)
            {
                // A declared room frame, handed to the sim in element-local units
                Box room;
                Vector4 roomR = Vector4.Zero;
                // The named frame is turned into sim-local units by subtracting the element
                // position and dividing by ScaleX on both axes. A scale under 0.01 counts as 1,
                // and a missing frame gives a zero vector.
                if (l.A("room", null) != null && ps.Frames.TryGetValue(l.A("room", null), out room))
                {
                    float scx = e.ScaleX > 0.01f ? e.ScaleX : 1f;
                    roomR = new Vector4((room.X - pos.X) / scx, (room.Y - pos.Y) / scx, room.W / scx, room.H / scx);
                }
                if (sim.PellenorRoom != roomR) sim.PellenorRoom = roomR;
            }
            // Children of the overlay are positioned relative to it, because the computed position
            // is in panel space.
            if (e.Parent != null && ReferenceEquals(e.Parent, pl.Overlay)) pos -= pl.Overlay.Position;
            if (e.Position != pos) e.Position = pos;
        }

        // Auto-away: after afk.minutes without input the away bit of the avatar's
        // privacy mode is set (other bits kept); writes are throttled to one per 5 seconds.
        static void AwayTick()
        {
            // AwayState -1 means "unknown", which forces a sync on the next tick once an avatar
            // exists.
            var cs = CYVEFEN.Client.UI.Framework.UIScreen.Current as CoreGameScreen;
            var av = cs != null && cs.gizmo != null && cs.gizmo.CurrentAvatar != null ? cs.gizmo.CurrentAvatar.Value : null;
            if (av == null) { AwayState = -1; return; }
            float afk = PellenorLive.F("afk.minutes", 5f);
            // An afk.minutes of 0 or less disables auto-away, so want stays false.
            bool want = afk > 0f && (DateTime.UtcNow - AwayInput).TotalMinutes >= afk;
            if (av.Avatar_Id != AwayFor) { AwayFor = av.Avatar_Id; AwayState = -1; } // fresh avatar - sync once
            int st = want ? 1 : 0;
            // Drift catches the avatar's bit disagreeing with the wanted state even when AwayState
            // already matches.
            bool drift = ((av.Avatar_PrivacyMode & 2) != 0) != want;
            if (st == AwayState && !drift) return;
            if ((DateTime.UtcNow - AwaySent).TotalSeconds < 5) return;
            AwaySent = DateTime.UtcNow; AwayState = st;
            // Keeps bits 0 and 2 and sets or clears bit 1: mode 7 with want false becomes 5.
            av.Avatar_PrivacyMode = (byte)((av.Avatar_PrivacyMode & 0x05) | (want ? 2 : 0));
            // Syncs only the privacy field of the avatar.
            CYVEFENFacade.Kernel.Get<IClientDataService>().Sync(av, new[] { "Avatar_PrivacyMode" });
        }

        /// <summary>
        /// Does nothing until TickState exists. Tick runs only when some panel with a live target
        /// reports Applied == -1, and it is called outside the lock.
        /// </summary>
        public static void BeforeDraw()
        {
            if (TickState == null) return;
            bool any = false;
            lock (Panels) foreach (var ps in Panels) if (ps.Applied == -1 && ps.Ref.Target != null) { any = true; break; }
            if (any) Tick(TickState);
            // Hidden elements stay parked off-screen.
            try
            {
                // Re-parks each hidden element that has moved away from Away; any exception in
                // this pass is discarded.
                lock (Panels) foreach (var ps in Panels)
                    {
                        if (ps.Ref.Target == null) continue;
                        for (int i = 0; i < ps.Places.Count; i++)
                        {
                            var pl = ps.Places[i];
                            if (pl.Hidden && pl.Cur != null && pl.Cur.Position != Away) pl.Cur.Position = Away;
                        }
                    }
            }
            catch (Exception) { }
        }

    }
}
