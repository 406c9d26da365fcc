using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A dialog: a container whose caption is drawn centred along its top, and which stops clicks on it from reaching
    /// what is under it.
    /// </summary>
    public class UIDialog : UIContainer
    {
        /// <summary>Height of the strip along the top that holds the caption.</summary>
        private const int CaptionHeight = 24;

        private string _Caption;
        public string Caption
        {
            get { return _Caption; }
            set { _Caption = value; Invalidate(); }
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void Draw(UISpriteBatch batch)
        {
            base.Draw(batch);
            if (string.IsNullOrEmpty(_Caption)) return;
            var style = TextStyle.DefaultLabel;
            var text = style.MeasureString(_Caption);
            DrawLocalString(batch, _Caption, new Vector2((Size.X - text.X) / 2, (CaptionHeight - text.Y) / 2), style, style.Color);
        }
    }
}
