using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// The game's facade, the layout and the VM's client hooks are one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYVEFEN.Tests
{
    /// <summary>Tests that start the game window run one at a time: the game's facade is one per process.</summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection
    {
    }

    /// <summary>
    /// The game as Program.Main starts it (the kernel's bindings, the window on the in-lot screen), stepped by hand:
    /// Step runs one update with a made-up mouse and keyboard, Frame one whole frame of the real loop (update and
    /// draw, with no input).
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public CYVEFENGame Game;
        public CoreGameScreen Screen;
        private Point Mouse;
        private bool Down;

        /// <summary>One window for all the tests: what the game made on its graphics device stays valid.</summary>
        private static CYVEFENGame Shared;

        public GameHarness()
        {
            Program.Bind();
            if (Shared == null)
            {
                Shared = new CYVEFENGame();
                Shared.RunOneFrame();
            }
            else
            {
                // A fresh lot, drawn once as the window would before the player clicks anything.
                Shared.OpenLot();
                Shared.RunOneFrame();
            }
            Game = Shared;
            Screen = (CoreGameScreen)GameFacade.Screens.CurrentUIScreen;
        }

        /// <summary>
        /// One update with the mouse at its place in the window and its button state, and these keys just pressed. As
        /// the game's Update does, the mouse is handed on in UI pixels (divided by the UI scale).
        /// </summary>
        public void Step(params Keys[] pressed)
        {
            var held = new List<Keys>(pressed);
            float s = CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor;
            var state = new UpdateState
            {
                MouseState = new MouseState((int)(Mouse.X / s), (int)(Mouse.Y / s), 0, Down ? ButtonState.Pressed : ButtonState.Released,
                    ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released),
                KeyboardState = new KeyboardState(held.ToArray()),
                WindowFocused = true
            };
            state.NewKeys.AddRange(pressed);
            state.CtrlDown = held.Contains(Keys.LeftControl);
            state.ShiftDown = held.Contains(Keys.LeftShift);
            Game.Step(state);
        }

        /// <summary>A whole frame of the game loop: update and draw.</summary>
        public void Frame()
        {
            Game.RunOneFrame();
        }

        public void MoveTo(Vector2 window)
        {
            Mouse = new Point((int)window.X, (int)window.Y);
            Step();
        }

        /// <summary>Presses and releases the left button at a point of the window (in its pixels).</summary>
        public void Click(Vector2 window)
        {
            MoveTo(window);
            Down = true;
            Step();
            Down = false;
            Step();
        }

        /// <summary>Presses the left button at one screen point, moves to another and lets go there, these keys held.</summary>
        public void Drag(Vector2 from, Vector2 to, params Keys[] held)
        {
            Mouse = new Point((int)from.X, (int)from.Y);
            Step(held);
            Down = true;
            Step(held);
            Mouse = new Point((int)to.X, (int)to.Y);
            Step(held);
            Down = false;
            Step(held);
        }

        /// <summary>Clicks a point given in UI pixels (as LocalPoint and the layout's frames give them).</summary>
        public void ClickUI(Vector2 ui)
        {
            Click(ui * CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor);
        }

        /// <summary>Clicks the middle of an element.</summary>
        public void Click(UIElement e)
        {
            var b = e.GetBounds();
            ClickUI(e.LocalPoint(new Vector2(b.X + b.Width / 2f, b.Y + b.Height / 2f)));
        }

        /// <summary>The first live object of the lot made from this GUID.</summary>
        public static VMEntity Obj(VM vm, uint guid)
        {
            return vm.Entities.First(e => !e.Dead && !e.GhostImage && e.Object?.OBJ?.GUID == guid);
        }

        /// <summary>In live mode, clicks the object and picks the pie entry named so.</summary>
        public static void Pie(GameHarness g, VMEntity obj, string entry)
        {
            var lot = g.Screen.LotControl;
            g.Frame();
            g.Screen.ucp.SetPanel(1);
            g.Click(lot.World.State.TileToScreen(obj.Position.x / 16f, obj.Position.y / 16f, 0));
            Assert.NotNull(lot.PieMenu);
            g.Click(lot.PieMenu.Buttons.First(b => b.Caption == entry));
        }

        /// <summary>Ticks the lot and steps the screen until the value is there (not null, not false; at most 300 times).</summary>
        public static T Until<T>(GameHarness g, Func<T> got)
        {
            for (int i = 0; i < 300; i++)
            {
                var v = got();
                if (v != null && !v.Equals(false)) return v;
                g.Screen.vm.Tick();
                g.Step();
            }
            return got();
        }

        /// <summary>Steps the game (the lot runs at its own rate) until the condition holds, for up to 20 s.</summary>
        public static void StepUntil(GameHarness g, Func<bool> done)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < until)
            {
                g.Step();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done());
        }

        /// <summary>Whether a toast with this text is on the screen.</summary>
        public static bool Toasted(GameHarness g, string text)
        {
            return g.Screen.GetChildren().OfType<UILabel>().Any(l => l.Caption == text);
        }

        /// <summary>A window point where the last draw put the entity.</summary>
        public static Vector2 Drawn(GameHarness g, VMEntity e)
        {
            var world = g.Screen.LotControl.World;
            for (int y = 0; y < 768; y += 2)
                for (int x = 0; x < 1024; x += 2)
                    if (world.GetObjectIDAtScreenPos(x, y, GameFacade.GraphicsDevice) == e.ObjectID) return new Vector2(x, y);
            throw new Xunit.Sdk.XunitException("not drawn");
        }

        /// <summary>The window stays for the next test; its lot is replaced then.</summary>
        public void Dispose()
        {
        }
    }
}
