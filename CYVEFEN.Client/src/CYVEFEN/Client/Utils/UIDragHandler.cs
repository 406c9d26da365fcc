using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.Utils
{
    /// <summary>
    /// Takes the mouse over a handle element and moves the owner while the left button is held on it.
    /// </summary>
    public class UIDragHandler : UIElement
    {
        private static List<WeakReference<UIDragHandler>> All = new List<WeakReference<UIDragHandler>>();

        public UIElement Handle;
        public UIContainer Owner;
        public bool StayOnScreen;
        private bool Dragging;
        private Vector2 Grab;

        public UIDragHandler(UIElement handle, UIContainer owner, bool stayOnScreen)
        {
            Handle = handle;
            Owner = owner;
            StayOnScreen = stayOnScreen;
            lock (All)
            {
                All.RemoveAll(w => !w.TryGetTarget(out _));
                All.Add(new WeakReference<UIDragHandler>(this));
            }
        }

        public override bool HitTest(Vector2 local)
        {
            // The handle's own box, in the handle's parent's coordinates (which are this element's).
            var size = Handle.Size;
            var img = Handle as UI.Controls.UIImage;
            if (img != null) size = new Vector2(img.Width, img.Height);
            return Handle.Visible && local.X >= Handle.X && local.Y >= Handle.Y
                && local.X < Handle.X + size.X * Handle.ScaleX && local.Y < Handle.Y + size.Y * Handle.ScaleY;
        }

        public override void OnMouseDown(UpdateState state)
        {
            Dragging = true;
            Grab = new Vector2(state.MouseState.X, state.MouseState.Y) - Owner.Position;
        }

        public override void OnMouseUp(UpdateState state)
        {
            Dragging = false;
        }

        public override void Update(UpdateState state)
        {
            if (!Dragging) return;
            if (state.MouseState.LeftButton != ButtonState.Pressed) { Dragging = false; return; }
            Owner.Position = new Vector2(state.MouseState.X, state.MouseState.Y) - Grab;
        }

        /// <summary>Whether the element and all its parents up to the screen are visible.</summary>
        private static bool Shown(UIElement e)
        {
            for (; e != null; e = e.Parent)
            {
                if (!e.Visible) return false;
                if (e is UIScreen) return true;
            }
            return false;
        }

        /// <summary>
        /// Moves every shown owner that must stay on screen back so its handle is wholly on the current screen.
        /// </summary>
        public static void PellenorKeepAll()
        {
            var screen = UIScreen.Current;
            if (screen == null || screen.ScreenWidth <= 0) return;
            List<WeakReference<UIDragHandler>> all;
            lock (All) all = new List<WeakReference<UIDragHandler>>(All);
            foreach (var w in all)
            {
                UIDragHandler d;
                if (!w.TryGetTarget(out d) || !d.StayOnScreen || !Shown(d)) continue;
                var a = d.Handle.LocalPoint(Vector2.Zero);
                var img = d.Handle as UI.Controls.UIImage;
                var size = (img != null ? new Vector2(img.Width, img.Height) : d.Handle.Size) * d.Handle.ScreenScale;
                float dx = Math.Max(0, -a.X) - Math.Max(0, a.X + size.X - screen.ScreenWidth);
                float dy = Math.Max(0, -a.Y) - Math.Max(0, a.Y + size.Y - screen.ScreenHeight);
                if (dx != 0 || dy != 0) d.Owner.Position += new Vector2(dx, dy) / d.Owner.ScreenScale;
            }
        }
    }
}
