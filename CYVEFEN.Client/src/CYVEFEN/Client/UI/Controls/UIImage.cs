using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A picture. It takes its texture's size until SetSize gives it one; then the texture is stretched over that size,
    /// or drawn as a 9-slice (corners kept, edges and middle stretched) after With9Slice. It lets the mouse through
    /// unless BlockInput was called.
    /// </summary>
    public class UIImage : UIElement
    {
        private Texture2D _Texture;
        private bool Sized;
        private bool Blocking;
        private bool NineSlice;
        private int Left, Right, Top, Bottom;

        public UIImage()
        {
        }

        public UIImage(Texture2D texture)
        {
            Texture = texture;
        }

        public Texture2D Texture
        {
            get { return _Texture; }
            set
            {
                _Texture = value;
                if (!Sized) Size = value == null ? Vector2.Zero : new Vector2(value.Width, value.Height);
                Invalidate();
            }
        }

        public float Width
        {
            get { return Size.X; }
        }

        public float Height
        {
            get { return Size.Y; }
        }

        public void SetSize(float width, float height)
        {
            Sized = true;
            Size = new Vector2(width, height);
        }

        /// <summary>Draws the texture as a 9-slice: left, right, top and bottom texture pixels stay as they are.</summary>
        public UIImage With9Slice(int left, int right, int top, int bottom)
        {
            NineSlice = true;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            Invalidate();
            return this;
        }

        /// <summary>Clicks on the image stop at it instead of reaching what is under it.</summary>
        public void BlockInput()
        {
            Blocking = true;
        }

        public override bool HitTest(Vector2 local)
        {
            return Blocking && InSize(local);
        }

        public override void Draw(UISpriteBatch batch)
        {
            if (_Texture == null || _Texture.IsDisposed) return;
            var src = new Rectangle(0, 0, _Texture.Width, _Texture.Height);
            if (NineSlice) DrawLocalSlices(batch, _Texture, src, Left, Right, Top, Bottom, Vector2.Zero, Size, Color.White);
            else DrawLocalStretched(batch, _Texture, src, Vector2.Zero, Size, Color.White);
        }
    }
}
