using System.Collections.Generic;
using System.Diagnostics;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Rendering.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client
{
    /// <summary>
    /// The game window. Its Update and Draw drive the screen manager, GameFacade.Screens: Update reads the input into
    /// an UpdateState, runs the work queued on GameThread and updates the current screen; Draw runs the screen's
    /// PreDraw pass (render targets) and then its Draw pass.
    /// </summary>
    public class CYVEFENGame : Game
    {
        private GraphicsDeviceManager Graphics;
        private UISpriteBatch Batch;
        private UpdateState State = new UpdateState();
        private KeyboardState KeysWere;
        /// <summary>Characters from the window's text input since the last Update.</summary>
        private List<char> Typed = new List<char>();

        public CYVEFENGame()
        {
            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreferredBackBufferWidth = GlobalSettings.Default.GraphicsWidth;
            Graphics.PreferredBackBufferHeight = GlobalSettings.Default.GraphicsHeight;
            IsMouseVisible = true;
            Window.Title = "CYVEFEN";
            Window.TextInput += (sender, e) => Typed.Add(e.Character);
            GameFacade.Game = this;
        }

        protected override void Initialize()
        {
            base.Initialize();
            GameFacade.GraphicsDevice = GraphicsDevice;
            Batch = new UISpriteBatch(GraphicsDevice);
            // The UI scale is known before the first screen is laid out in UI pixels.
            CYVEFEN.Client.UI.Panels.UIDPIScaleDialog.PellenorAutoTick();
            OpenLot();
        }

        /// <summary>Opens the in-lot screen on a freshly loaded lot, as the only screen.</summary>
        public void OpenLot()
        {
            GameFacade.Screens = new UILayer();
            GameFacade.Screens.AddScreen(new CoreGameScreen());
        }

        protected override void Update(GameTime time)
        {
            var keys = Keyboard.GetState();
            // The interface works in UI pixels: the window's mouse is divided by the UI scale.
            var mouse = Mouse.GetState();
            float scale = CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor;
            State.MouseState = new MouseState((int)(mouse.X / scale), (int)(mouse.Y / scale), mouse.ScrollWheelValue,
                mouse.LeftButton, mouse.MiddleButton, mouse.RightButton, mouse.XButton1, mouse.XButton2);
            State.KeyboardState = keys;
            State.WindowFocused = IsActive;
            State.NewKeys.Clear();
            foreach (var key in keys.GetPressedKeys())
            {
                if (!KeysWere.IsKeyDown(key)) State.NewKeys.Add(key);
            }
            KeysWere = keys;
            State.CtrlDown = keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl);
            State.ShiftDown = keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift);
            State.TextInput.Clear();
            State.TextInput.AddRange(Typed);
            Typed.Clear();

            Step(State);
            base.Update(time);
        }

        /// <summary>
        /// One update of the game with this input: the work queued on GameThread, the current screen's elements, then
        /// the layout's per-frame tick.
        /// </summary>
        public void Step(UpdateState state)
        {
            GameThread.RunQueued(state);
            GameFacade.Screens.Update(state);
            CYVEFEN.Client.UI.Panels.PellenorUI.Tick(state);
        }

        protected override void Draw(GameTime time)
        {
            CYVEFEN.Client.UI.Panels.PellenorUI.BeforeDraw();
            long start = Stopwatch.GetTimestamp();
            GameFacade.Screens.PreDraw(Batch);
            Longest(GameScreen.PellenorPreMax, 0, start);

            GraphicsDevice.Clear(new Color(24, 32, 40));
            start = Stopwatch.GetTimestamp();
            GameFacade.Screens.Draw(Batch);
            Longest(GameScreen.PellenorDrawMax, 1, start);
            CYVEFEN.Client.UI.Panels.PellenorUI.AfterDraw(GraphicsDevice);
            PellenorPerf.Frame();
            base.Draw(time);
        }

        /// <summary>Keeps in the slot the longest span since it was cleared: this one, from start to now.</summary>
        private static void Longest(long[] slots, int slot, long start)
        {
            long took = Stopwatch.GetTimestamp() - start;
            if (took > slots[slot]) slots[slot] = took;
        }
    }
}
