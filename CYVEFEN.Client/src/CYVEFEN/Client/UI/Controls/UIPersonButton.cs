using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A sim's face in a frame (20 pixels square small, 34 medium). The faces are art this client lacks, so the frame
    /// is drawn blank.
    /// </summary>
    public class UIPersonButton : UIElement
    {
        public uint AvatarId;

        private UIPersonButtonSize _FrameSize;
        public UIPersonButtonSize FrameSize
        {
            get { return _FrameSize; }
            set { _FrameSize = value; Size = value == UIPersonButtonSize.Small ? new Vector2(20, 20) : new Vector2(34, 34); }
        }

        public UIPersonButton()
        {
            FrameSize = UIPersonButtonSize.Small;
        }

        public override void Draw(UISpriteBatch batch)
        {
            DrawLocalRect(batch, Vector2.Zero, Size, new Color(60, 60, 60));
            DrawLocalRect(batch, Vector2.One, Size - new Vector2(2, 2), new Color(120, 120, 120));
        }
    }
}
