using System;
using System.Collections.Generic;
using System.Diagnostics;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// An element holding others. Children are drawn in the order they were added, so the last added is on top and is
    /// the first to be offered the mouse. Only visible children are updated, drawn and given input.
    /// </summary>
    public class UIContainer : UIElement
    {
        private static string SlowNote = "";
        private static long SlowTicks;
        /// <summary>
        /// The slowest child update since the note was last cleared: its type and milliseconds. Setting the note
        /// (the perf log clears it) starts a new watch.
        /// </summary>
        public static string PellenorSlowNote
        {
            get { return SlowNote; }
            set { SlowNote = value ?? ""; SlowTicks = 0; }
        }

        private List<UIElement> Children = new List<UIElement>();
        /// <summary>The children as an array, remade when they change, so a pass over them survives changes made during it.</summary>
        protected UIElement[] Snapshot { get; private set; } = new UIElement[0];

        public void Add(UIElement child)
        {
            AddAt(Children.Count + (child.Parent == this ? -1 : 0), child);
        }

        /// <summary>Inserts the child at the index of the draw order (0: under all the others).</summary>
        public void AddAt(int index, UIElement child)
        {
            if (child.Parent != null) child.Parent.Remove(child);
            Children.Insert(Math.Min(index, Children.Count), child);
            child.Parent = this;
            ChildrenChanged();
        }

        public void Remove(UIElement child)
        {
            if (!Children.Remove(child)) return;
            child.Parent = null;
            ChildrenChanged();
        }

        /// <summary>Moves the child on top of the others.</summary>
        public void SendToFront(UIElement child)
        {
            if (!Children.Remove(child)) return;
            Children.Add(child);
            ChildrenChanged();
        }

        /// <summary>The children in draw order, as a new list.</summary>
        public List<UIElement> GetChildren()
        {
            return new List<UIElement>(Children);
        }

        /// <summary>Runs after any change to the children.</summary>
        protected virtual void ChildrenChanged()
        {
            Snapshot = Children.ToArray();
            Invalidate();
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            foreach (var child in Snapshot)
            {
                if (!child.Visible || child.Parent != this) continue;
                long start = Stopwatch.GetTimestamp();
                child.Update(state);
                long took = Stopwatch.GetTimestamp() - start;
                if (took > SlowTicks)
                {
                    SlowTicks = took;
                    SlowNote = child.GetType().Name + " " + (took * 1000.0 / Stopwatch.Frequency).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "ms";
                }
            }
        }

        public override void PreDraw(UISpriteBatch batch)
        {
            base.PreDraw(batch);
            foreach (var child in Snapshot)
            {
                if (child.Visible) child.PreDraw(batch);
            }
        }

        public override void Draw(UISpriteBatch batch)
        {
            base.Draw(batch);
            foreach (var child in Snapshot)
            {
                if (child.Visible) child.Draw(batch);
            }
        }

        /// <summary>The container's Size when it has one, else the box around its visible children.</summary>
        public override Rectangle GetBounds()
        {
            if (Size != Vector2.Zero) return base.GetBounds();
            bool any = false;
            var box = Rectangle.Empty;
            foreach (var child in Snapshot)
            {
                if (!child.Visible) continue;
                var b = child.GetBounds();
                var r = new Rectangle((int)(child.X + b.X * child.ScaleX), (int)(child.Y + b.Y * child.ScaleY),
                    (int)Math.Ceiling(b.Width * child.ScaleX), (int)Math.Ceiling(b.Height * child.ScaleY));
                box = any ? Rectangle.Union(box, r) : r;
                any = true;
            }
            return box;
        }

        /// <summary>The topmost visible element in this container (or the container) that takes the mouse there, or null.</summary>
        public UIElement GetElementAt(MouseState mouse)
        {
            for (int i = Snapshot.Length - 1; i >= 0; i--)
            {
                var child = Snapshot[i];
                if (!child.Visible) continue;
                var container = child as UIContainer;
                if (container != null)
                {
                    var hit = container.GetElementAt(mouse);
                    if (hit != null) return hit;
                }
                else if (child.HitTest(child.GetMousePosition(mouse))) return child;
            }
            return HitTest(GetMousePosition(mouse)) ? this : null;
        }
    }
}
