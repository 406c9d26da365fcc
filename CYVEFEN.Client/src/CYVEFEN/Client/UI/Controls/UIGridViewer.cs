/*
 * Splits a flat list of tiles into pages of Columns by Rows, turns mouse positions into tile
 * indexes and draws each tile on the page shown. Update tracks the tile under the mouse.
 * OnMouseDown remembers the tile pressed, and OnMouseUp raises OnItemClick only when the release
 * lands on that same enabled tile. Draw picks each tile's frame from its state and asks the static
 * hooks for the plate and the cut-out picture. When those hooks are unset, it falls back to plain
 * rectangles and text.
 */
using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// The catalogue's grid of tiles, a page of Columns by Rows at a time. A tile is drawn on the tile button the layout
    /// engine hands over (PellenorThumbButton: four frames, rest, chosen, pointed at, disabled; null: the plain look),
    /// with its picture cut out of its background (PellenorThumbPicture) and enlarged at most PellenorFitMax times, or
    /// its swatch and name. A click on a tile raises OnItemClick; the wheel turns the pages.
    /// </summary>
    public class UIGridViewer : UIElement
    {
        /// <summary>
        /// Called with the tile's size in screen pixels; the texture it returns is read as four
        /// equal frames side by side, indexed by the frame Draw picks.
        /// </summary>
        public static Func<int, int, Texture2D> PellenorThumbButton;
        public static Func<Texture2D, Texture2D> PellenorThumbPicture;
        /// <summary>
        /// When unset, the fit is capped at 1, so small pictures are never enlarged.
        /// </summary>
        public static Func<float> PellenorFitMax;

        public int Columns = 12;
        public int Rows = 2;
        /// <summary>A tile's size and the step from one tile to the next, in own units.</summary>
        public Vector2 TileSize = new Vector2(42, 42);
        /// <summary>
        /// Step is larger than TileSize, and TileAt treats the difference as a gap between tiles
        /// that belongs to no tile.
        /// </summary>
        public Vector2 Step = new Vector2(44.67f, 46);

        public event Action<UIGridViewerItem> OnItemClick;

        private List<UIGridViewerItem> _Items = new List<UIGridViewerItem>();
        private int _Page;
        private object _Selected;
        /// <summary>
        /// Over and Down index the whole item list, page offset included, or hold -1 for none.
        /// </summary>
        private int Over = -1;
        private int Down = -1;
        /// <summary>
        /// Built on the first Draw; it is static, so every grid shares it.
        /// </summary>
        private static TextStyle NameStyle;

        public UIGridViewer()
        {
            // The size runs to the last tile's far edge, not a whole step: with the defaults,
            // 44.67 × 11 + 42 ≈ 533.4 wide and 46 + 42 = 88 high.
            Size = new Vector2(Step.X * (Columns - 1) + TileSize.X, Step.Y * (Rows - 1) + TileSize.Y);
        }

        /// <summary>The tiles; setting them goes back to the first page.</summary>
        public List<UIGridViewerItem> Items
        {
            get { return _Items; }
            // A null list becomes an empty one, so the rest of the class never has to check for
            // null.
            set { _Items = value ?? new List<UIGridViewerItem>(); _Page = 0; Invalidate(); }
        }

        public int PerPage
        {
            get { return Columns * Rows; }
        }

        public int PageCount
        {
            // Rounds up and never returns 0. For example, 25 items at 24 a page give (25 + 23) /
            // 24 = 2 pages, and 0 items still give 1, so the Page clamp always has a valid range.
            get { return Math.Max(1, (_Items.Count + PerPage - 1) / PerPage); }
        }

        /// <summary>The page shown, kept between 0 and the last.</summary>
        public int Page
        {
            get { return _Page; }
            set
            {
                var p = Math.Max(0, Math.Min(PageCount - 1, value));
                if (p != _Page) { _Page = p; Invalidate(); }
            }
        }

        /// <summary>The Data of the tile drawn as chosen, or null.</summary>
        public object Selected
        {
            get { return _Selected; }
            set { if (!Equals(_Selected, value)) { _Selected = value; Invalidate(); } }
        }

        /// <summary>The index of the tile at a point (own units), or -1.</summary>
        private int TileAt(Vector2 local)
        {
            if (local.X < 0 || local.Y < 0) return -1;
            // Casting truncates. With the default step, x = 45 falls in column 1. x = 43 falls in
            // column 0 but lies past the 42-wide tile, so the next test returns -1.
            int col = (int)(local.X / Step.X), row = (int)(local.Y / Step.Y);
            if (col >= Columns || row >= Rows) return -1;
            if (local.X - col * Step.X >= TileSize.X || local.Y - row * Step.Y >= TileSize.Y) return -1;
            // The page offset makes this an index into the whole list; an empty slot on the last
            // page returns -1.
            int i = _Page * PerPage + row * Columns + col;
            return i < _Items.Count ? i : -1;
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            // Recomputed every frame, so the highlight follows page changes even without a mouse
            // event.
            int over = Hovered ? TileAt(GetMousePosition(state.MouseState)) : -1;
            if (over != Over) { Over = over; Invalidate(); }
        }

        public override void OnMouseOut(UpdateState state)
        {
            if (Over != -1) { Over = -1; Invalidate(); }
        }

        public override void OnMouseDown(UpdateState state)
        {
            Down = TileAt(GetMousePosition(state.MouseState));
        }

        public override void OnMouseUp(UpdateState state)
        {
            int at = TileAt(GetMousePosition(state.MouseState));
            int down = Down;
            Down = -1;
            // Press and release must hit the same tile, so releasing elsewhere, in a gap, or on a
            // disabled tile gives no click.
            if (at < 0 || at != down || _Items[at].Disabled) return;
            OnItemClick?.Invoke(_Items[at]);
        }

        public override void OnMouseWheel(UpdateState state, int delta)
        {
            // Wheel up goes back a page; the Page setter clamps, so turning past either end does
            // nothing.
            Page += delta > 0 ? -1 : 1;
        }

        public override void Draw(UISpriteBatch batch)
        {
            if (NameStyle == null)
            {
                NameStyle = TextStyle.DefaultLabel.Clone();
                NameStyle.Size = 7;
                NameStyle.Color = Color.White;
                NameStyle.Shadow = true;
            }
            var scale = ScreenScale;
            // The plate is requested at the tile's on-screen size, at least 8 pixels, so it can be
            // drawn at the scale it is shown.
            int pw = Math.Max(8, (int)Math.Round(TileSize.X * scale.X)), ph = Math.Max(8, (int)Math.Round(TileSize.Y * scale.Y));
            var plate = PellenorThumbButton?.Invoke(pw, ph);
            for (int n = 0; n < PerPage; n++)
            {
                int i = _Page * PerPage + n;
                if (i >= _Items.Count) break;
                var item = _Items[i];
                var at = new Vector2(n % Columns * Step.X, n / Columns * Step.Y);
                // Disabled takes precedence over chosen, and chosen over pointed at.
                int frame = item.Disabled ? 3 : _Selected != null && Equals(item.Data, _Selected) ? 1 : i == Over ? 2 : 0;
                // A missing or disposed plate falls back to a one-pixel edge, coloured by the
                // frame, around a dark fill.
                if (plate != null && !plate.IsDisposed)
                {
                    int fw = plate.Width / 4;
                    DrawLocalStretched(batch, plate, new Rectangle(frame * fw, 0, fw, plate.Height), at, TileSize, Color.White);
                }
                else
                {
                    var edge = frame == 1 ? new Color(120, 170, 255) : frame == 2 ? new Color(200, 200, 200) : new Color(70, 80, 100);
                    DrawLocalRect(batch, at, TileSize, edge);
                    DrawLocalRect(batch, at + Vector2.One, TileSize - new Vector2(2, 2), new Color(30, 38, 52));
                }
                DrawFace(batch, item, at, frame == 3);
            }
        }

        /// <summary>The tile's picture fitted in it, else its swatch and icon text over its name.</summary>
        private void DrawFace(UISpriteBatch batch, UIGridViewerItem item, Vector2 at, bool off)
        {
            var tint = off ? Color.Gray : Color.White;
            var thumb = item.Thumb;
            if (thumb != null && PellenorThumbPicture != null) thumb = PellenorThumbPicture(thumb) ?? thumb;
            if (thumb != null && !thumb.IsDisposed)
            {
                var room = TileSize - new Vector2(4, 4);
                // Fits the picture into the tile less 2 pixels each side. For example, a 20 by 16
                // picture in the 38 by 38 room gets min(1.9, 2.375) = 1.9, which the next line
                // then caps.
                float fit = Math.Min(room.X / thumb.Width, room.Y / thumb.Height);
                fit = Math.Min(fit, PellenorFitMax != null ? PellenorFitMax() : 1f);
                var size = new Vector2(thumb.Width, thumb.Height) * fit;
                DrawLocalStretched(batch, thumb, new Rectangle(0, 0, thumb.Width, thumb.Height), at + (TileSize - size) / 2, size, tint);
            }
            else
            {
                float top = 3;
                if (item.Swatch != null)
                {
                    var sw = new Vector2(TileSize.X / 2, TileSize.Y / 3);
                    var sat = at + new Vector2((TileSize.X - sw.X) / 2, top);
                    // Multiplying by 0.5 halves every channel, alpha included, so a disabled
                    // swatch is drawn dimmer.
                    DrawLocalRect(batch, sat, sw, item.Swatch.Value * (off ? 0.5f : 1f));
                    if (!string.IsNullOrEmpty(item.IconText)) Centred(batch, item.IconText, sat, sw, tint);
                    top += sw.Y + 1;
                }
                var lines = UILabel.Wrap(item.Text ?? "", NameStyle, TileSize.X - 4);
                float lineH = NameStyle.LineHeight;
                // With a swatch, the name starts below it; without one, up to three lines are
                // centred vertically in the tile.
                float y = item.Swatch != null ? at.Y + top : at.Y + (TileSize.Y - lineH * Math.Min(lines.Count, 3)) / 2;
                for (int l = 0; l < lines.Count && l < 3; l++, y += lineH) Centred(batch, lines[l], new Vector2(at.X, y), new Vector2(TileSize.X, lineH), tint);
            }
            if (item.Count > 1)
            {
                var count = item.Count.ToString();
                var w = NameStyle.MeasureString(count);
                DrawLocalString(batch, count, at + TileSize - w - new Vector2(2, 1), NameStyle, Color.White);
            }
        }

        private void Centred(UISpriteBatch batch, string text, Vector2 at, Vector2 room, Color tint)
        {
            var size = NameStyle.MeasureString(text);
            DrawLocalString(batch, text, at + (room - size) / 2, NameStyle, tint);
        }
    }
}
