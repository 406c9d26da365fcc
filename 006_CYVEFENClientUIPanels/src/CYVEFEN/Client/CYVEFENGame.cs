using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client
{
    /// <summary>
    /// The game window. Its Update and Draw drive the screen manager, GameFacade.Screens.
    /// </summary>
    public class CYVEFENGame : Game
    {
        private GraphicsDeviceManager Graphics;
        private SpriteBatch Batch;
        private UpdateState State = new UpdateState();

        public CYVEFENGame()
        {
            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreferredBackBufferWidth = 1024;
            Graphics.PreferredBackBufferHeight = 768;
            IsMouseVisible = true;
            Window.Title = "CYVEFEN";
            GameFacade.Game = this;
        }

        protected override void Initialize()
        {
            base.Initialize();
            GameFacade.GraphicsDevice = GraphicsDevice;
            Batch = new SpriteBatch(GraphicsDevice);
            GameFacade.Screens = new UILayer();
            GameFacade.Screens.AddScreen(new CoreGameScreen());
        }

        protected override void Update(GameTime time)
        {
            State.MouseState = Mouse.GetState();
            State.KeyboardState = Keyboard.GetState();
            State.WindowFocused = IsActive;
            GameFacade.Screens.Update(State);
            base.Update(time);
        }

        protected override void Draw(GameTime time)
        {
            GraphicsDevice.Clear(new Color(24, 32, 40));
            GameFacade.Screens.Draw(Batch);
            PellenorPerf.Frame();
            base.Draw(time);
        }
    }
}
