using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// A container that draws its children once into an image of its Size and then draws the image, until something
    /// in it changes (Invalidate, which the elements call on their own changes). DynamicOverlay, always its top child,
    /// is drawn live over the image. A container without a Size draws its children directly. The image is made in the
    /// window's pixels (the UI scale), so its text is drawn with the font it is measured with.
    /// </summary>
    public class UICachedContainer : UIContainer
    {
        /// <summary>Children drawn every frame over the cached image.</summary>
        public UIContainer DynamicOverlay { get; private set; }

        private RenderTarget2D Target;
        private bool Stale = true;
        private Vector2 TargetScale;

        public UICachedContainer()
        {
            DynamicOverlay = new UIContainer();
            Add(DynamicOverlay);
        }

        /// <summary>Marks the cached image stale: it is drawn again before the next frame.</summary>
        public override void Invalidate()
        {
            Stale = true;
            base.Invalidate();
        }

        protected override void ChildrenChanged()
        {
            // The overlay stays on top of what is added after it.
            var children = GetChildren();
            if (DynamicOverlay != null && DynamicOverlay.Parent == this && children[children.Count - 1] != DynamicOverlay)
            {
                SendToFront(DynamicOverlay);
                return;
            }
            base.ChildrenChanged();
        }

        public override void PreDraw(UISpriteBatch batch)
        {
            base.PreDraw(batch);
            var scale = ScreenScale * CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor;
            int w = (int)Math.Ceiling(Size.X * scale.X), h = (int)Math.Ceiling(Size.Y * scale.Y);
            if (w <= 0 || h <= 0)
            {
                if (Target != null) { Target.Dispose(); Target = null; }
                return;
            }
            var gd = batch.GraphicsDevice;
            if (Target == null || Target.Width != w || Target.Height != h)
            {
                if (Target != null) Target.Dispose();
                Target = new RenderTarget2D(gd, w, h, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
                Stale = true;
            }
            if (!Stale && scale == TargetScale) return;
            Stale = false;
            TargetScale = scale;
            var origin = Origin();
            var before = gd.GetRenderTargets();
            batch.Pause();
            gd.SetRenderTarget(Target);
            gd.Clear(Color.Transparent);
            batch.UIBegin(Matrix.CreateTranslation(-origin.X, -origin.Y, 0) * Matrix.CreateScale(CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor));
            foreach (var child in Snapshot)
            {
                if (child.Visible && child != DynamicOverlay) child.Draw(batch);
            }
            batch.UIEnd();
            gd.SetRenderTargets(before);
            batch.Resume();
        }

        public override void Draw(UISpriteBatch batch)
        {
            if (Target == null)
            {
                base.Draw(batch);
                return;
            }
            batch.Draw(Target, Origin(), null, Color.White, 0f, Vector2.Zero, 1f / CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor, SpriteEffects.None, 0f);
            if (DynamicOverlay.Visible && DynamicOverlay.Parent == this) DynamicOverlay.Draw(batch);
        }

        /// <summary>The container's top left at a whole window pixel, so the image lands on pixels.</summary>
        private Vector2 Origin()
        {
            float f = CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor;
            var p = LocalPoint(Vector2.Zero) * f;
            return new Vector2((float)Math.Floor(p.X + 0.5f), (float)Math.Floor(p.Y + 0.5f)) / f;
        }
    }
}
