using System;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A dialog: a box of the size SetSize gives, its caption centred along the top, with a close button (X) at the
    /// top right in the Close style (its handlers are the owner's). It stops clicks on it from reaching what is under
    /// it; a draggable one moves with the mouse held on its top strip. Shown with UIScreen.GlobalShowDialog.
    /// </summary>
    public class UIDialog : UIContainer
    {
        /// <summary>Height of the strip along the top that holds the caption (and drags the dialog).</summary>
        private const int CaptionHeight = 34;
        /// <summary>Corner radius of the box.</summary>
        private const float Radius = 10;

        private string _Caption;
        public string Caption
        {
            get { return _Caption; }
            set { _Caption = value; Invalidate(); }
        }

        /// <summary>The X at the top right; hidden unless the style is Close.</summary>
        public UIButton CloseButton { get; private set; }

        private UIImage Background;
        private TextStyle CaptionStyle;
        private bool Draggable;
        private bool Dragging;
        /// <summary>Where the dialog was taken, from its top left, in its parent's units.</summary>
        private Vector2 Grab;

        public UIDialog(UIDialogStyle style, bool draggable)
        {
            Draggable = draggable;
            CaptionStyle = TextStyle.DefaultLabel.Clone();
            CaptionStyle.Size = 11;
            CaptionStyle.Shadow = false;
            CaptionStyle.Color = PellenorSkin.Solid(PellenorUI.Col("text"));
            Background = new UIImage();
            Add(Background);
            CloseButton = new UIButton(PellenorUI.MakeButton(20, 20, 8, "x", 12));
            CloseButton.Tooltip = "Close";
            CloseButton.Visible = style == UIDialogStyle.Close;
            Add(CloseButton);
        }

        /// <summary>Sizes the box, and places the close button in its top right corner.</summary>
        public void SetSize(int width, int height)
        {
            Size = new Vector2(width, height);
            PellenorSkin.Apply(Background, PellenorSkin.Panel(Radius, Radius, Radius, Radius, PellenorUI.Col("body", 0.96f), PellenorUI.Col("edge", 1f), 1f), Radius, width, height);
            CloseButton.Position = new Vector2(width - CloseButton.Size.X - 8, (CaptionHeight - CloseButton.Size.Y) / 2);
        }

        protected override void ChildrenChanged()
        {
            // The close button stays over what the dialog adds after it.
            var children = GetChildren();
            if (CloseButton != null && CloseButton.Parent == this && children[children.Count - 1] != CloseButton)
            {
                SendToFront(CloseButton);
                return;
            }
            base.ChildrenChanged();
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void OnMouseDown(UpdateState state)
        {
            if (!Draggable || Parent == null || GetMousePosition(state.MouseState).Y >= CaptionHeight) return;
            Dragging = true;
            Grab = Parent.GetMousePosition(state.MouseState) - Position;
        }

        public override void OnMouseUp(UpdateState state)
        {
            Dragging = false;
        }

        public override void Update(UpdateState state)
        {
            if (Dragging && Parent != null && state.MouseState.LeftButton == ButtonState.Pressed)
            {
                var to = Parent.GetMousePosition(state.MouseState) - Grab;
                // The top strip stays on the screen, so the dialog can always be taken back.
                var screen = UIScreen.Current;
                if (screen != null)
                {
                    to.X = Math.Max(40 - Size.X, Math.Min(screen.ScreenWidth - 40, to.X));
                    to.Y = Math.Max(0, Math.Min(screen.ScreenHeight - CaptionHeight, to.Y));
                }
                Position = new Vector2((float)Math.Round(to.X), (float)Math.Round(to.Y));
            }
            else Dragging = false;
            base.Update(state);
        }

        public override void Draw(UISpriteBatch batch)
        {
            base.Draw(batch);
            if (string.IsNullOrEmpty(_Caption)) return;
            var text = CaptionStyle.MeasureString(_Caption);
            DrawLocalString(batch, _Caption, new Vector2((Size.X - text.X) / 2, (CaptionHeight - text.Y) / 2), CaptionStyle, CaptionStyle.Color);
        }
    }
}
