using System;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A button drawn from a texture of four equal frames side by side: 0 at rest, 1 selected, 2 under the mouse,
    /// 3 disabled. A Width other than the frame's stretches the frame's middle and keeps its ends. The caption is drawn
    /// centred in the state's colour of CaptionStyle. A click (press and release on the button) raises OnButtonClick,
    /// unless the button is disabled.
    /// </summary>
    public class UIButton : UIElement
    {
        public event ButtonClickDelegate OnButtonClick;

        private Texture2D _Texture;
        public Texture2D Texture
        {
            get { return _Texture; }
            set { _Texture = value; Invalidate(); }
        }

        private float? _Width;
        /// <summary>The button's width: the frame's unless set.</summary>
        public float Width
        {
            get { return _Width ?? FrameWidth; }
            set { _Width = value; Invalidate(); }
        }

        /// <summary>The width of one frame of the texture.</summary>
        private int FrameWidth
        {
            get { return _Texture == null ? 0 : _Texture.Width / 4; }
        }

        /// <summary>The width and the texture's height.</summary>
        public override Vector2 Size
        {
            get { return new Vector2(Width, _Texture == null ? 0 : _Texture.Height); }
            set { Width = value.X; }
        }

        private string _Caption;
        public string Caption
        {
            get { return _Caption; }
            set { _Caption = value; Invalidate(); }
        }

        private TextStyle _CaptionStyle = TextStyle.DefaultButton;
        public TextStyle CaptionStyle
        {
            get { return _CaptionStyle; }
            set { _CaptionStyle = value; Invalidate(); }
        }

        private bool _Selected;
        public bool Selected
        {
            get { return _Selected; }
            set { _Selected = value; Invalidate(); }
        }

        private bool _Disabled;
        public bool Disabled
        {
            get { return _Disabled; }
            set { _Disabled = value; Invalidate(); }
        }

        private int _ForceState = -1;
        /// <summary>The frame drawn whatever the state, or -1 for none.</summary>
        public int ForceState
        {
            get { return _ForceState; }
            set { _ForceState = value; Invalidate(); }
        }

        private int _PellenorCaptionShift;
        /// <summary>Pixels the caption moves right of centre (room for an icon at the left).</summary>
        public int PellenorCaptionShift
        {
            get { return _PellenorCaptionShift; }
            set { _PellenorCaptionShift = value; Invalidate(); }
        }

        /// <summary>Shown near the mouse when it rests on the button.</summary>
        public string Tooltip;

        private bool Pressed;

        public UIButton()
        {
        }

        public UIButton(Texture2D texture)
        {
            _Texture = texture;
        }

        /// <summary>The frame the button's state draws.</summary>
        private int Frame
        {
            get
            {
                if (_ForceState >= 0) return _ForceState;
                if (_Disabled) return 3;
                if (_Selected) return 1;
                if (Hovered) return 2;
                return 0;
            }
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void OnMouseOver(UpdateState state)
        {
            Invalidate();
        }

        public override void OnMouseOut(UpdateState state)
        {
            Invalidate();
        }

        public override void OnMouseDown(UpdateState state)
        {
            Pressed = !_Disabled;
        }

        public override void OnMouseUp(UpdateState state)
        {
            bool click = Pressed && Hovered && !_Disabled;
            Pressed = false;
            if (click && OnButtonClick != null) OnButtonClick(this);
        }

        public override void Draw(UISpriteBatch batch)
        {
            int frame = Frame;
            if (_Texture != null)
            {
                int fw = FrameWidth, h = _Texture.Height;
                var src = new Rectangle(Math.Min(frame, 3) * fw, 0, fw, h);
                float w = Width;
                if (Math.Abs(w - fw) < 0.01f) DrawLocalStretched(batch, _Texture, src, Vector2.Zero, new Vector2(fw, h), Color.White);
                else
                {
                    // Three slices: the ends as drawn, the middle stretched.
                    int end = Math.Max(0, fw / 2 - 1);
                    DrawLocalSlices(batch, _Texture, src, end, end, 0, 0, Vector2.Zero, new Vector2(w, h), Color.White);
                }
            }
            if (!string.IsNullOrEmpty(_Caption) && _CaptionStyle != null)
            {
                var style = _CaptionStyle;
                var color = frame == 3 ? style.DisabledColor : frame == 1 ? style.SelectedColor : frame == 2 ? style.HighlightedColor : style.Color;
                var size = Size;
                var text = style.MeasureString(_Caption);
                DrawLocalString(batch, _Caption, new Vector2((size.X - text.X) / 2 + _PellenorCaptionShift, (size.Y - text.Y) / 2), style, color);
            }
        }
    }
}
