using System;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// A piece of the UI, placed absolutely: Position is relative to the parent, and ScaleX/ScaleY scale the element
    /// and everything in it. A hidden element is neither drawn nor given input, nor is anything in it.
    ///
    /// Mouse input: the screen hands the left button and the wheel to the topmost visible element whose HitTest takes
    /// the mouse (false by default, so plain pictures and labels let clicks through). That element gets OnMouseOver
    /// when the mouse comes onto it and OnMouseOut when it leaves; OnMouseDown on a press, and OnMouseUp on the
    /// release even when the mouse left it meanwhile; OnMouseWheel when the wheel turns over it.
    /// </summary>
    public class UIElement
    {
        public UIContainer Parent { get; internal set; }

        private bool _Visible = true;
        public bool Visible
        {
            get { return _Visible; }
            set { if (_Visible != value) { _Visible = value; Parent?.Invalidate(); } }
        }

        private Vector2 _Position;
        public Vector2 Position
        {
            get { return _Position; }
            set { if (_Position != value) { _Position = value; Parent?.Invalidate(); } }
        }

        public float X
        {
            get { return _Position.X; }
            set { Position = new Vector2(value, _Position.Y); }
        }

        public float Y
        {
            get { return _Position.Y; }
            set { Position = new Vector2(_Position.X, value); }
        }

        private float _ScaleX = 1f, _ScaleY = 1f;
        public float ScaleX
        {
            get { return _ScaleX; }
            set { if (_ScaleX != value) { _ScaleX = value; Parent?.Invalidate(); } }
        }

        public float ScaleY
        {
            get { return _ScaleY; }
            set { if (_ScaleY != value) { _ScaleY = value; Parent?.Invalidate(); } }
        }

        private Vector2 _Size;
        /// <summary>The element's box in its own units (before its scale).</summary>
        public virtual Vector2 Size
        {
            get { return _Size; }
            set { if (_Size != value) { _Size = value; Invalidate(); } }
        }

        /// <summary>True while this element is the one under the mouse that takes it.</summary>
        public bool Hovered { get; internal set; }

        /// <summary>The screen point of a point in this element's own units.</summary>
        public Vector2 LocalPoint(Vector2 local)
        {
            var p = _Position + local * new Vector2(_ScaleX, _ScaleY);
            return Parent == null ? p : Parent.LocalPoint(p);
        }

        /// <summary>Screen pixels per unit of this element, each axis: its scale times its parents'.</summary>
        public Vector2 ScreenScale
        {
            get
            {
                var s = new Vector2(_ScaleX, _ScaleY);
                return Parent == null ? s : s * Parent.ScreenScale;
            }
        }

        /// <summary>The mouse in this element's own units.</summary>
        public Vector2 GetMousePosition(MouseState mouse)
        {
            return (new Vector2(mouse.X, mouse.Y) - LocalPoint(Vector2.Zero)) / ScreenScale;
        }

        /// <summary>The element's box in its own units.</summary>
        public virtual Rectangle GetBounds()
        {
            var size = Size;
            return new Rectangle(0, 0, (int)Math.Ceiling(size.X), (int)Math.Ceiling(size.Y));
        }

        /// <summary>Marks the drawing of this element as changed, so a cached container holding it draws it again.</summary>
        public virtual void Invalidate()
        {
            Parent?.Invalidate();
        }

        /// <summary>The controller of the nearest element, this one or a parent, that has one of this type; null when none has.</summary>
        public T FindController<T>() where T : class
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var found = e.GetController() as T;
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>What this element's controller is (a screen's game controller), or null.</summary>
        protected virtual object GetController()
        {
            return null;
        }

        /// <summary>Runs once per game update while the element is visible.</summary>
        public virtual void Update(UpdateState state)
        {
        }

        /// <summary>Runs before the Draw pass, while no drawing has reached the screen: the time to draw into render targets.</summary>
        public virtual void PreDraw(UISpriteBatch batch)
        {
        }

        public virtual void Draw(UISpriteBatch batch)
        {
        }

        /// <summary>Whether the element takes the mouse at this point (in its own units). Only visible elements are asked.</summary>
        public virtual bool HitTest(Vector2 local)
        {
            return false;
        }

        public virtual void OnMouseOver(UpdateState state)
        {
        }

        public virtual void OnMouseOut(UpdateState state)
        {
        }

        public virtual void OnMouseDown(UpdateState state)
        {
        }

        public virtual void OnMouseUp(UpdateState state)
        {
        }

        /// <summary>The wheel turned over the element, by delta (120 a notch, positive away from the player).</summary>
        public virtual void OnMouseWheel(UpdateState state, int delta)
        {
        }

        /// <summary>Whether the point (in own units) is inside the element's Size.</summary>
        protected bool InSize(Vector2 local)
        {
            var size = Size;
            return local.X >= 0 && local.Y >= 0 && local.X < size.X && local.Y < size.Y;
        }

        /// <summary>
        /// Draws the source rectangle of the texture (the whole texture when null) at pos (own units), at the source's
        /// size times scale. When the texture holds a hi-res twin in its Tag, the twin is drawn instead, from the
        /// source rectangle scaled to it.
        /// </summary>
        public void DrawLocalTexture(UISpriteBatch batch, Texture2D tex, Rectangle? src, Vector2 pos, Vector2 scale, Color tint)
        {
            var s = src ?? new Rectangle(0, 0, tex.Width, tex.Height);
            var a = LocalPoint(pos);
            var b = LocalPoint(pos + new Vector2(s.Width, s.Height) * scale);
            // Whole screen pixels, so a texture drawn at its own size stays sharp.
            DrawScreen(batch, tex, s, Round(a.X), Round(a.Y), Round(b.X), Round(b.Y), tint);
        }

        public void DrawLocalTexture(UISpriteBatch batch, Texture2D tex, Rectangle? src, Vector2 pos, Vector2 scale)
        {
            DrawLocalTexture(batch, tex, src, pos, scale, Color.White);
        }

        /// <summary>Draws the whole texture at pos (own units), at its own size times scale.</summary>
        public void DrawLocalTexture(UISpriteBatch batch, Texture2D tex, Vector2 pos, Vector2 scale, Color tint)
        {
            DrawLocalTexture(batch, tex, null, pos, scale, tint);
        }

        /// <summary>Draws the source rectangle of the texture stretched over the rectangle at pos, size (own units).</summary>
        public void DrawLocalStretched(UISpriteBatch batch, Texture2D tex, Rectangle src, Vector2 pos, Vector2 size, Color tint)
        {
            DrawLocalTexture(batch, tex, src, pos, size / new Vector2(src.Width, src.Height), tint);
        }

        /// <summary>The rectangle at x, y, w, h of this element's own units, in screen (UI) pixels, as the mouse is given.</summary>
        public Rectangle LocalRect(float x, float y, float w, float h)
        {
            var a = LocalPoint(new Vector2(x, y));
            var b = LocalPoint(new Vector2(x + w, y + h));
            return new Rectangle((int)Math.Round(a.X), (int)Math.Round(a.Y), (int)Math.Round(b.X - a.X), (int)Math.Round(b.Y - a.Y));
        }

        /// <summary>
        /// Draws the texture stretched over the rectangle at pos, size (own units), its edges kept: left, right, top
        /// and bottom texture pixels at their own size, the middles stretched (0 on a side stretches that side whole).
        /// </summary>
        public void DrawLocalSlices(UISpriteBatch batch, Texture2D tex, Rectangle src, int left, int right, int top, int bottom, Vector2 pos, Vector2 size, Color tint)
        {
            var scale = ScreenScale;
            var a = LocalPoint(pos);
            var b = LocalPoint(pos + size);
            // Screen edges of the columns and rows, whole pixels so the pieces meet without seams.
            float l = Math.Min(left * scale.X, (b.X - a.X) / 2), r = Math.Min(right * scale.X, (b.X - a.X) / 2);
            float t = Math.Min(top * scale.Y, (b.Y - a.Y) / 2), d = Math.Min(bottom * scale.Y, (b.Y - a.Y) / 2);
            float[] xs = { Round(a.X), Round(a.X + l), Round(b.X - r), Round(b.X) };
            float[] ys = { Round(a.Y), Round(a.Y + t), Round(b.Y - d), Round(b.Y) };
            int[] sx = { src.X, src.X + left, src.Right - right, src.Right };
            int[] sy = { src.Y, src.Y + top, src.Bottom - bottom, src.Bottom };
            for (int j = 0; j < 3; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    var piece = new Rectangle(sx[i], sy[j], sx[i + 1] - sx[i], sy[j + 1] - sy[j]);
                    if (piece.Width <= 0 || piece.Height <= 0 || xs[i + 1] <= xs[i] || ys[j + 1] <= ys[j]) continue;
                    DrawScreen(batch, tex, piece, xs[i], ys[j], xs[i + 1], ys[j + 1], tint);
                }
            }
        }

        /// <summary>Fills the rectangle at pos, size (own units) with the colour.</summary>
        public void DrawLocalRect(UISpriteBatch batch, Vector2 pos, Vector2 size, Color color)
        {
            var a = LocalPoint(pos);
            var b = LocalPoint(pos + size);
            DrawScreen(batch, batch.Pixel, new Rectangle(0, 0, 1, 1), a.X, a.Y, b.X, b.Y, color);
        }

        /// <summary>Draws one line of text with its top left at pos (own units), in the colour, with the style's shadow.</summary>
        public void DrawLocalString(UISpriteBatch batch, string text, Vector2 pos, TextStyle style, Color color)
        {
            if (string.IsNullOrEmpty(text)) return;
            // The glyphs are made at the size they reach the window at, and drawn back down to the pass's units, so
            // small text stays whole under the UI scale.
            float f = batch.PixelScale;
            var font = style.GetFont(ScreenScale.Y * f);
            var p = LocalPoint(pos);
            p = new Vector2(Round(p.X * f), Round(p.Y * f)) / f;
            var back = new Vector2(1f / f);
            if (style.Shadow) font.DrawText(batch, text, p + Vector2.One, Color.Black * (color.A / 255f), scale: back);
            font.DrawText(batch, text, p, color, scale: back);
        }

        private static float Round(float v)
        {
            return (float)Math.Floor(v + 0.5f);
        }

        private static void DrawScreen(UISpriteBatch batch, Texture2D tex, Rectangle src, float x0, float y0, float x1, float y1, Color tint)
        {
            if (src.Width <= 0 || src.Height <= 0) return;
            var hi = tex.Tag as Texture2D;
            if (hi != null && !hi.IsDisposed)
            {
                // The twin covers the same picture in more pixels: the source rectangle grows with it.
                float fx = hi.Width / (float)tex.Width, fy = hi.Height / (float)tex.Height;
                int sx0 = (int)Math.Round(src.X * fx), sy0 = (int)Math.Round(src.Y * fy);
                src = new Rectangle(sx0, sy0, (int)Math.Round(src.Right * fx) - sx0, (int)Math.Round(src.Bottom * fy) - sy0);
                tex = hi;
                if (src.Width <= 0 || src.Height <= 0) return;
            }
            batch.Draw(tex, new Vector2(x0, y0), src, tint, 0f, Vector2.Zero,
                new Vector2((x1 - x0) / src.Width, (y1 - y0) / src.Height), SpriteEffects.None, 0f);
        }
    }
}
