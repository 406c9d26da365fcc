// Stands in for the 3D renderer's off-screen scene (_3DTargetScene), a host that is not rebuilt here: it draws its
// components into its own render target, cleared to transparent, and leaves the device's targets as it found them.
using System;
using CYVEFEN.Common.Rendering.Framework.Camera;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Common.Rendering.Framework
{
    /// <summary>
    /// A 3D scene drawn into a render target of a fixed size.
    /// </summary>
    public class _3DTargetScene : _3DAbstract, IDisposable
    {
        public RenderTarget2D Target;

        public _3DTargetScene(GraphicsDevice device, ICamera camera, Point size, int multisample) : base(camera)
        {
            Target = new RenderTarget2D(device, size.X, size.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, multisample, RenderTargetUsage.PreserveContents);
            camera.ViewSize = size;
        }

        public override void Draw(GraphicsDevice device)
        {
            var old = device.GetRenderTargets();
            var viewport = device.Viewport;
            device.SetRenderTarget(Target);
            try
            {
                device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1f, 0);
                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.Default;
                device.RasterizerState = RasterizerState.CullNone;
                foreach (var c in Components) c.Draw(device);
            }
            finally
            {
                device.SetRenderTargets(old);
                device.Viewport = viewport;
            }
        }

        public void Dispose()
        {
            Target.Dispose();
        }
    }
}
