using System;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A slider: a track with a thumb that the mouse drags between MinValue and MaxValue. Orientation sets the way it
    /// runs: HORIZONTAL across, with a wide texture (4h by h: the track in the left three quarters, the thumb at the
    /// right), VERTICAL down, with a tall one (w by 4h: the track in the top three quarters, the thumb in the last).
    /// The track is stretched along the slider, ends kept; the thumb keeps its length. OnChange is raised whenever
    /// the value changes, by a drag or set in code.
    /// </summary>
    public class UISlider : UIElement
    {
        public const int HORIZONTAL = 0, VERTICAL = 1;

        /// <summary>HORIZONTAL (the default) or VERTICAL.</summary>
        public int Orientation = HORIZONTAL;

        public event Action<UIElement> OnChange;

        private Texture2D _Texture;
        public Texture2D Texture
        {
            get { return _Texture; }
            set { _Texture = value; Invalidate(); }
        }

        public float MinValue = 0;
        public float MaxValue = 100;
        /// <summary>False: the value is rounded to whole numbers.</summary>
        public bool AllowDecimals = true;

        private float _Value;
        /// <summary>The value, kept between MinValue and MaxValue.</summary>
        public float Value
        {
            get { return _Value; }
            set
            {
                var v = Math.Max(MinValue, Math.Min(MaxValue, AllowDecimals ? value : (float)Math.Round(value)));
                if (v == _Value) return;
                _Value = v;
                Invalidate();
                OnChange?.Invoke(this);
            }
        }

        private bool Dragging;
        /// <summary>Where along the thumb it was taken, in own units.</summary>
        private float Grab;

        public void SetSize(float width, float height)
        {
            Size = new Vector2(width, height);
        }

        private bool Vertical
        {
            get { return Orientation == VERTICAL; }
        }

        /// <summary>The thumb's length along the slider, its texture length scaled to the slider's breadth.</summary>
        private float ThumbLength
        {
            get
            {
                if (_Texture == null) return 0;
                return Vertical ? _Texture.Height / 4f * Size.X / _Texture.Width : _Texture.Width / 4f * Size.Y / _Texture.Height;
            }
        }

        /// <summary>Where the thumb starts along the slider.</summary>
        private float ThumbAt
        {
            get
            {
                float room = (Vertical ? Size.Y : Size.X) - ThumbLength;
                return MaxValue > MinValue ? room * (_Value - MinValue) / (MaxValue - MinValue) : 0;
            }
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void OnMouseDown(UpdateState state)
        {
            var m = GetMousePosition(state.MouseState);
            float along = Vertical ? m.Y : m.X;
            float at = ThumbAt;
            // Taken by the thumb it keeps its hold; elsewhere the thumb comes to the mouse, centred.
            Grab = along >= at && along < at + ThumbLength ? along - at : ThumbLength / 2;
            Dragging = true;
            Drag(state);
        }

        public override void OnMouseUp(UpdateState state)
        {
            Dragging = false;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            if (Dragging && state.MouseState.LeftButton == ButtonState.Pressed) Drag(state);
        }

        private void Drag(UpdateState state)
        {
            var m = GetMousePosition(state.MouseState);
            float room = (Vertical ? Size.Y : Size.X) - ThumbLength;
            if (room <= 0) return;
            float along = (Vertical ? m.Y : m.X) - Grab;
            Value = MinValue + (MaxValue - MinValue) * along / room;
        }

        public override void Draw(UISpriteBatch batch)
        {
            if (_Texture == null || _Texture.IsDisposed) return;
            var size = Size;
            float thumb = ThumbLength, at = ThumbAt;
            if (Vertical)
            {
                int w = _Texture.Width, q = _Texture.Height / 4, end = Math.Min(w, q) / 2;
                DrawLocalSlices(batch, _Texture, new Rectangle(0, 0, w, q * 3), 0, 0, end, end, Vector2.Zero, size, Color.White);
                DrawLocalStretched(batch, _Texture, new Rectangle(0, q * 3, w, q), new Vector2(0, at), new Vector2(size.X, thumb), Color.White);
            }
            else
            {
                int h = _Texture.Height, q = _Texture.Width / 4, end = Math.Min(h, q) / 2;
                DrawLocalSlices(batch, _Texture, new Rectangle(0, 0, q * 3, h), end, end, 0, 0, Vector2.Zero, size, Color.White);
                DrawLocalStretched(batch, _Texture, new Rectangle(q * 3, 0, q, h), new Vector2(at, 0), new Vector2(thumb, size.Y), Color.White);
            }
        }
    }
}
