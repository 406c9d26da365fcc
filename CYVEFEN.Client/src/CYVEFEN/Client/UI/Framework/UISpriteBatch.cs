using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// The UI's sprite batch: premultiplied alpha blending and linear sampling. UIBegin starts a pass through a
    /// transform and UIEnd finishes it; passes nest (a cached container draws its own pass into its image). Pause ends
    /// the running pass's batch, so a render target can be switched or a drawer with its own Begin/End can run, and
    /// Resume begins it again with the same settings.
    /// </summary>
    public class UISpriteBatch : SpriteBatch
    {
        /// <summary>A white pixel, for filled rectangles.</summary>
        public Texture2D Pixel { get; private set; }

        private Stack<Matrix> Passes = new Stack<Matrix>();
        private bool Running;

        /// <summary>
        /// True while the device is being reset (its render targets are lost): drawing into one now would be lost,
        /// so off-screen renders wait.
        /// </summary>
        public static bool Invalidated;

        public UISpriteBatch(GraphicsDevice device) : base(device)
        {
            Pixel = new Texture2D(device, 1, 1);
            Pixel.SetData(new[] { Color.White });
            device.DeviceResetting += (s, e) => Invalidated = true;
            device.DeviceReset += (s, e) => Invalidated = false;
        }

        /// <summary>Window pixels per drawn unit in the current pass (the UI scale on the screen, 1 in an image).</summary>
        public float PixelScale
        {
            get { return Passes.Count == 0 ? 1f : Passes.Peek().M11; }
        }

        /// <summary>Begins a pass drawing through the transform (identity: screen pixels). An outer pass is ended first.</summary>
        public void UIBegin(Matrix transform)
        {
            Pause();
            Passes.Push(transform);
            Resume();
        }

        /// <summary>Ends the current pass. An outer pass stays paused until Resume.</summary>
        public void UIEnd()
        {
            Pause();
            Passes.Pop();
        }

        /// <summary>Ends the running batch; Resume begins it again.</summary>
        public void Pause()
        {
            if (Running) End();
            Running = false;
        }

        public void Resume()
        {
            if (Running || Passes.Count == 0) return;
            Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, Passes.Peek());
            Running = true;
        }
    }
}
