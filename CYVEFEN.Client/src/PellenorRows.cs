/*
 * Shows a window of at most Shown rows from the item list, starting at Offset. Update reads the
 * mouse wheel over the list area to move Offset. It rebuilds only when a key string changes: the
 * key is made from the live and UI versions, offset, size, selection and accent colour. SetItems
 * and ToTop clear that key so the next visible Update rebuilds. Build removes what it added last
 * time, keeps face buttons per id across rebuilds, and adds the rows, an empty-list label and a
 * scroll thumb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;

namespace CYVEFEN.Client.UI.Panels
{
    /// *What it does:* a themed, scrolled list of clickable rows: each row a skinned
    /// button with a face or picture, a name and an optional second line; a click
    /// runs the callback and can select the row.
    public class PellenorRows : UIContainer
    {
        /// <summary>
        /// RowH is the row pitch in pixels; the hover and scroll area is W wide and Shown * RowH
        /// tall.
        /// </summary>
        public int RowH = 40; public int Shown = 5; public int W = 300;
        public bool Small;
        public string Empty = "";
        public Action<uint> OnClick;
        public bool Selectable;
        public uint Selected;
        public bool NoFaces;
        /// <summary>
        /// Created once in the constructor and only resized and moved by Build, so it survives
        /// every rebuild.
        /// </summary>
        UIImage Thumb;
        List<PellenorRowItem> Items = new List<PellenorRowItem>();
        /// <summary>
        /// Every element Build adds except face buttons goes here, so the next Build can remove
        /// exactly those.
        /// </summary>
        List<UIElement> Made = new List<UIElement>();
        /// <summary>
        /// One face button per avatar id, reused across rebuilds so faces are not recreated on each
        /// scroll; Build drops ids no longer in Items.
        /// </summary>
        Dictionary<uint, UIPersonButton> Faces = new Dictionary<uint, UIPersonButton>();
        int Offset;
        /// <summary>
        /// WheelKnown stays false until the first Update, so the first absolute wheel reading is
        /// not taken as a scroll.
        /// </summary>
        int WheelWas; bool WheelKnown;
        string Key = "x";

        public PellenorRows()
        {
            Thumb = new UIImage(); Thumb.Visible = false;
            Add(Thumb);
        }
        public int Count { get { return Items.Count; } }

        public void SetItems(List<PellenorRowItem> items)
        {
            Items = items ?? new List<PellenorRowItem>();
            // Offset is kept here and clamped in Build if the new list is shorter.
            Key = "";
        }
        /// *What it does:* back to the top of the list.
        public void ToTop() { Offset = 0; Key = ""; }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            if (!Visible) { return; }
            try
            {
                var wheel = state.MouseState.ScrollWheelValue;
                var m = GetMousePosition(state.MouseState);
                // The mouse position is relative to this container, so the test covers only the
                // visible rows.
                bool over = m.X >= 0 && m.Y >= 0 && m.X < W && m.Y < Shown * RowH;
                if (over) { PellenorPeoplePanel.HoverTick = Environment.TickCount; }
                int dw = wheel - WheelWas;
                // Each 120 wheel units move one row, at least one; jumps of 2000 or more are
                // ignored. With Offset 2, 10 items and 5 shown, dw = -240 gives 2 + 2 = 4, inside
                // the limit of 5.
                if (WheelKnown && over && dw != 0 && Math.Abs(dw) < 2000)
                { Offset = Math.Max(0, Math.Min(Math.Max(0, Items.Count - Shown), Offset - Math.Sign(dw) * Math.Max(1, Math.Abs(dw) / 120))); }
                WheelWas = wheel; WheelKnown = true;
                // Any change in these parts, including a click that changes Selected, rebuilds the
                // rows on this Update.
                var key = PellenorLive.Version + "/" + PellenorUI.Version + "/" + Offset + "/" + W + "/" + RowH + "/" + Shown + "/" + Selected + PellenorSkin.Key(PellenorUI.Col("accent"));
                if (key != Key) { Key = key; Build(); Invalidate(); }
            }
            catch (Exception) { }
        }

        void Build()
        {
            foreach (var e in Made) { Remove(e); }
            Made.Clear();
            foreach (var f in Faces.Values) { f.Visible = false; }
            // Faces still in Items stay hidden here until their row is laid out again below.
            foreach (var k in Faces.Keys.Where(k => !Items.Any(x => x.Id == k)).ToList()) { Remove(Faces[k]); Faces.Remove(k); }
            int face = Small ? 20 : 34, pad = 6;
            // Clamps Offset again because Items or Shown may have shrunk since the wheel last
            // moved it.
            Offset = Math.Max(0, Math.Min(Offset, Math.Max(0, Items.Count - Shown)));
            var tw = PellenorSkin.Solid(PellenorUI.Col("text"));
            var td = PellenorSkin.Solid(PellenorUI.Col("dim"));
            var n = TextStyle.DefaultLabel.Clone(); n.Size = Small ? 9 : 10; n.Color = tw; n.Shadow = false;
            var s = TextStyle.DefaultLabel.Clone(); s.Size = 8; s.Color = td; s.Shadow = false;
            int rw = W - pad - 6, rh = RowH - 2;
            // one skin image for every row, four frames: plain, an accent edge,
            // a highlight edge, plain
            var over = PellenorUI.Col("button.over", 0.8f);
            var acc = PellenorUI.Col("accent", 0.35f);
            // The cache key carries the size and both colours, so a resize or theme change makes a
            // new four-frame image.
            var row = PellenorSkin.MakeV("rows/row/" + rw + "x" + rh + PellenorSkin.Key(over) + PellenorSkin.Key(acc), rw * 4, rh, (p) =>
            {
                PellenorSkin.Box(p, rw * 4, rh, rw, 0, rw, rh, 8, acc);
                PellenorSkin.Box(p, rw * 4, rh, rw * 2, 0, rw, rh, 8, over);
            }, 4);
            for (int row2 = 0; row2 < Shown && Offset + row2 < Items.Count; row2++)
            {
                var it = Items[Offset + row2]; var id = it.Id;
                var b = new UIButton(row);
                b.Position = new Vector2(0, row2 * RowH);
                // The id is captured per row; Selected is set before OnClick runs, so the callback
                // already sees the new selection.
                b.OnButtonClick += _ => { if (Selectable) { Selected = id; } if (OnClick != null) { OnClick(id); } };
                if (Selectable && id == Selected) { b.Selected = true; }
                Add(b); Made.Add(b);
                UIPersonButton f = null;
                if (!NoFaces && !Faces.TryGetValue(id, out f))
                { f = new UIPersonButton(); f.FrameSize = Small ? UIPersonButtonSize.Small : UIPersonButtonSize.Medium; f.AvatarId = id; Add(f); Faces[id] = f; }
                if (f != null)
                {
                    f.Position = new Vector2(4, row2 * RowH + (rh - face) / 2); f.Visible = true;
                    // Brings the face to the front so it draws over the row button just added.
                    SendToFront(f);
                }
                // a picture instead of a face, fit inside 36 pixels
                bool pic = NoFaces && it.Pic != null && !it.Pic.IsDisposed;
                if (pic)
                {
                    // A 72x36 picture gives sc = 0.5, so it is drawn at 36x18 and centred
                    // vertically in the row.
                    float sc = Math.Min(36f / it.Pic.Width, 36f / it.Pic.Height);
                    var im = new UIImage(it.Pic); im.SetSize(it.Pic.Width * sc, it.Pic.Height * sc);
                    im.Position = new Vector2(4 + (36 - it.Pic.Width * sc) / 2, row2 * RowH + (rh - it.Pic.Height * sc) / 2);
                    Add(im); Made.Add(im);
                }
                // the row's own little pictures at its right, just inside the skin
                float rx = rw - 6;
                // Each extra is an element with its width and height, placed right to left from rw
                // - 6 with 6-pixel gaps; the name gets the width left, at least 20.
                foreach (var ex in it.Extras) { rx -= ex.Item2; ex.Item1.Position = new Vector2(rx, row2 * RowH + (rh - ex.Item3) / 2); Add(ex.Item1); Made.Add(ex.Item1); rx -= 6; }
                float tx = NoFaces ? (pic ? 48 : 12) : face + 14;
                float tW = Math.Max(20, rx - tx);
                // A second line is shown only when there is a subtitle and rows are not small.
                bool two = !string.IsNullOrEmpty(it.Sub) && !Small;
                var l = new UILabel();
                l.CaptionStyle = n; l.Caption = n.TruncateToWidth(it.Name ?? "", (int)tW, "..");
                l.Alignment = TextAlignment.Left | TextAlignment.Middle;
                l.Position = new Vector2(tx, row2 * RowH + (two ? 3 : (rh - 18) / 2));
                l.Size = new Vector2(tW, 18);
                Add(l); Made.Add(l);
                if (two)
                {
                    var d = new UILabel();
                    d.CaptionStyle = s; d.Caption = s.TruncateToWidth(it.Sub, (int)tW, "..");
                    d.Alignment = TextAlignment.Left | TextAlignment.Middle;
                    d.Position = new Vector2(tx, row2 * RowH + 20);
                    d.Size = new Vector2(tW, 16);
                    Add(d); Made.Add(d);
                }
            }
            if (Items.Count == 0 && !string.IsNullOrEmpty(Empty))
            {
                var sub = s.Clone(); sub.Size = 9;
                var l = new UILabel(); l.CaptionStyle = sub; l.Caption = Empty; l.Wrapped = true; l.MaxLines = 3;
                l.Alignment = TextAlignment.Left | TextAlignment.Top;
                l.Position = new Vector2(6, 0); l.Size = new Vector2(W - 12, Shown * RowH);
                Add(l); Made.Add(l);
            }
            bool more = Items.Count > Shown;
            Thumb.Visible = more;
            if (more)
            {
                // The thumb height is proportional but at least 16. With 5 of 20 rows at 40
                // pixels, it is 50 pixels tall and sits at 150 when Offset is 15.
                float ta = Shown * RowH, th = Math.Max(16, ta * Shown / Items.Count);
                PellenorSkin.Apply(Thumb, PellenorSkin.Panel(3, 3, 3, 3, PellenorUI.Col("text", 0.35f), Vector4.Zero, 0f), 3, pad, th);
                // Items.Count exceeds Shown here, so the divisor is positive.
                Thumb.Position = new Vector2(W - pad, (ta - th) * Offset / (Items.Count - Shown));
            }
        }
    }
}
