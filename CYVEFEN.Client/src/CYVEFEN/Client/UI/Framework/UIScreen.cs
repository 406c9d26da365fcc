using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// A whole-window screen, the root of an element tree; the current one is GameFacade.Screens.CurrentUIScreen.
    /// Each update it hands the mouse to its elements (see UIElement), keeps the keyboard focus, then updates them;
    /// it draws them and, over everything, the tooltip of UpdateState.UIState.
    ///
    /// Dialogs (GlobalShowDialog) lie over all its other elements, the newest on top, centred when shown. While a
    /// modal dialog is up, the newest modal one takes all the mouse: nothing outside it gets a click, hover or wheel
    /// until it is removed.
    /// </summary>
    public class UIScreen : UIContainer
    {
        /// <summary>Milliseconds the mouse rests on a button before its tooltip shows.</summary>
        private const int TooltipDelay = 500;

        public static UIScreen Current
        {
            get { return GameFacade.Screens?.CurrentUIScreen; }
        }

        /// <summary>
        /// The window's back-buffer size in UI pixels (the screen is drawn scaled by the UI scale,
        /// CYVEFENEnvironment.DPIScaleFactor, and the mouse comes in UI pixels); 0 before there is a device.
        /// </summary>
        public int ScreenWidth
        {
            get { return (int)((GameFacade.GraphicsDevice?.PresentationParameters.BackBufferWidth ?? 0) / CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor); }
        }

        public int ScreenHeight
        {
            get { return (int)((GameFacade.GraphicsDevice?.PresentationParameters.BackBufferHeight ?? 0) / CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor); }
        }

        public override Vector2 Size
        {
            get { return new Vector2(ScreenWidth, ScreenHeight); }
            set { }
        }

        /// <summary>The element that gets the keys typed (a text edit it was clicked), or null. A click elsewhere clears it.</summary>
        public UIElement Focus { get; set; }

        private UIElement Over;
        private UIElement Captured;
        private int OverSince;
        private bool MouseWasDown;
        private int WheelWas;
        private bool WheelKnown;
        private UIState Tip;
        /// <summary>The dialogs, over everything else (made with the first).</summary>
        private UIContainer Dialogs;
        private List<UIElement> Modals = new List<UIElement>();

        /// <summary>Shows the dialog on the current screen, centred, over everything; a modal one takes all the mouse.</summary>
        public static void GlobalShowDialog(UIElement dialog, bool modal)
        {
            var screen = Current;
            if (screen == null) return;
            if (screen.Dialogs == null)
            {
                screen.Dialogs = new UIContainer();
                screen.Add(screen.Dialogs);
            }
            var size = dialog.GetBounds();
            dialog.Position = new Vector2((float)Math.Floor((screen.ScreenWidth - size.Width * dialog.ScaleX) / 2),
                (float)Math.Floor((screen.ScreenHeight - size.Height * dialog.ScaleY) / 2));
            screen.Dialogs.Add(dialog);
            screen.Modals.Remove(dialog);
            if (modal) screen.Modals.Add(dialog);
        }

        /// <summary>Takes the dialog (or alert) away, wherever it was shown; a modal one gives the mouse back.</summary>
        public static void RemoveDialog(UIElement dialog)
        {
            var screen = dialog?.Parent?.Parent as UIScreen;
            if (screen == null || dialog.Parent != screen.Dialogs) return;
            screen.Dialogs.Remove(dialog);
            screen.Modals.Remove(dialog);
        }

        /// <summary>Shows a message box made from the options (see GlobalShowDialog) and returns it.</summary>
        public static UIAlert GlobalShowAlert(UIAlertOptions options, bool modal)
        {
            var alert = new UIAlert(options);
            GlobalShowDialog(alert, modal);
            return alert;
        }

        protected override void ChildrenChanged()
        {
            // The dialogs stay over what is added after them.
            var children = GetChildren();
            if (Dialogs != null && Dialogs.Parent == this && children[children.Count - 1] != Dialogs)
            {
                SendToFront(Dialogs);
                return;
            }
            base.ChildrenChanged();
        }

        public override void Update(UpdateState state)
        {
            Tip = state.UIState;
            Tip.TooltipProperties.UpdateDead = true;
            RouteMouse(state);
            base.Update(state);
            // A button's tooltip, once the mouse has rested on it.
            var button = Over as UIButton;
            if (button != null && !string.IsNullOrEmpty(button.Tooltip) && Environment.TickCount - OverSince >= TooltipDelay)
            {
                Tip.Tooltip = button.Tooltip;
                Tip.TooltipProperties.Show = true;
                Tip.TooltipProperties.Opacity = 1f;
                Tip.TooltipProperties.Position = new Vector2(state.MouseState.X, state.MouseState.Y);
                Tip.TooltipProperties.Color = Color.Black;
                Tip.TooltipProperties.UpdateDead = false;
            }
            // Nobody kept the tooltip up this update.
            if (Tip.TooltipProperties.UpdateDead) Tip.TooltipProperties.Show = false;
        }

        private void RouteMouse(UpdateState state)
        {
            var mouse = state.MouseState;
            UIElement over;
            if (Modals.Count > 0)
            {
                var modal = Modals[Modals.Count - 1];
                var box = modal as UIContainer;
                over = box != null ? box.GetElementAt(mouse) : modal.HitTest(modal.GetMousePosition(mouse)) ? modal : null;
            }
            else over = GetElementAt(mouse);
            if (over != Over)
            {
                var old = Over;
                Over = over;
                OverSince = Environment.TickCount;
                if (old != null)
                {
                    old.Hovered = false;
                    old.OnMouseOut(state);
                }
                if (over != null)
                {
                    over.Hovered = true;
                    over.OnMouseOver(state);
                }
            }
            bool down = mouse.LeftButton == ButtonState.Pressed;
            if (down && !MouseWasDown)
            {
                if (over != Focus) Focus = null;
                Captured = over;
                if (over != null) over.OnMouseDown(state);
            }
            else if (!down && MouseWasDown)
            {
                // The release goes to the element the press went to, wherever the mouse is now.
                var captured = Captured;
                Captured = null;
                if (captured != null) captured.OnMouseUp(state);
            }
            MouseWasDown = down;
            int wheel = mouse.ScrollWheelValue;
            if (WheelKnown && wheel != WheelWas && over != null) over.OnMouseWheel(state, wheel - WheelWas);
            WheelWas = wheel;
            WheelKnown = true;
        }

        public override void Draw(UISpriteBatch batch)
        {
            base.Draw(batch);
            if (Tip == null) return;
            var props = Tip.TooltipProperties;
            if (!props.Show || props.Opacity <= 0f || string.IsNullOrEmpty(Tip.Tooltip)) return;
            // A pale box with a dark edge, below and right of the point, kept on the screen.
            var style = TextStyle.DefaultLabel;
            var text = style.MeasureString(Tip.Tooltip);
            var size = text + new Vector2(10, 6);
            var pos = props.Position + new Vector2(12, 20);
            pos.X = Math.Max(0, Math.Min(pos.X, ScreenWidth - size.X));
            pos.Y = Math.Max(0, Math.Min(pos.Y, ScreenHeight - size.Y));
            pos = new Vector2((float)Math.Floor(pos.X), (float)Math.Floor(pos.Y));
            DrawLocalRect(batch, pos, size, new Color(40, 40, 40) * props.Opacity);
            DrawLocalRect(batch, pos + Vector2.One, size - new Vector2(2, 2), new Color(255, 252, 226) * props.Opacity);
            var plain = style.Clone();
            plain.Shadow = false;
            DrawLocalString(batch, Tip.Tooltip, pos + new Vector2(5, 3), plain, props.Color * props.Opacity);
        }
    }
}
