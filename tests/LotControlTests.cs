/*
 * Tests the lot control on the started screen by clicking where objects are drawn. Floor turns an
 * object's position into a screen point. Drawn finds a pixel that the last draw gave to an object.
 * Render draws the view so those lookups and the window masks reflect the current state. Each test
 * picks an object by GUID, switches the bar's panel or presses a key, then checks the lot
 * control's state, the sim's action queue or the view's openings; settings a test changes are set
 * back in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static CYVEFEN.Tests.GameHarness;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// The lot's view and the lot control on the screen the game starts: the eyedropper, the pie menu, the hide switch
    /// and the window openings the view re-cuts.
    /// </summary>
    [Collection("Game")]
    public class LotControlTests
    {
        /// <summary>
        /// GUIDs of the stove, window and lamp objects the tests look up.
        /// </summary>
        private const uint Stove = 0x53544F56, Window = 0x57494E44, Lamp = 0x4C414D50;

        /// <summary>The screen point of the middle of an object's tile, on the floor.</summary>
        private static Vector2 Floor(GameHarness g, VMEntity e)
        {
            // Positions are divided by 16 to get tile coordinates, so a position of 40 becomes
            // tile 2.5; the point is taken at height 0, on the floor.
            return g.Screen.LotControl.World.State.TileToScreen(e.Position.x / 16f, e.Position.y / 16f, 0);
        }

        /// <summary>A screen point where the last draw put the object, or null.</summary>
        private static Point? Drawn(GameHarness g, VMEntity e)
        {
            var world = g.Screen.LotControl.World;
            // Every second pixel of a 1024 by 768 area is probed, 512 × 384 = 196,608 checks. The
            // first hit in row order, the top-left-most, is returned. An object drawn only on odd
            // pixels or outside that area gives null.
            for (int y = 0; y < 768; y += 2)
                for (int x = 0; x < 1024; x += 2)
                    if (world.GetObjectIDAtScreenPos(x, y, GameFacade.GraphicsDevice) == e.ObjectID) return new Point(x, y);
            return null;
        }

        /// <summary>Draws the lot's view into a picture, as a frame does.</summary>
        private static Color[] Render(GameHarness g)
        {
            var gd = GameFacade.GraphicsDevice;
            var lot = g.Screen.LotControl;
            // The view is drawn with the lot's current walls mode, so a test can change WallsMode
            // and see its effect on the next Render.
            using (var target = new RenderTarget2D(gd, gd.PresentationParameters.BackBufferWidth, gd.PresentationParameters.BackBufferHeight))
            using (var batch = new SpriteBatch(gd))
            {
                gd.SetRenderTarget(target);
                lot.View.Draw(batch, lot.WallsMode);
                gd.SetRenderTarget(null);
                var px = new Color[target.Width * target.Height];
                target.GetData(px);
                return px;
            }
        }

        /// <summary>The rows of a wall mask that have a hole: clear pixels between painted ones.</summary>
        private static List<int> HoleRows(Texture2D mask)
        {
            var px = new Color[mask.Width * mask.Height];
            mask.GetData(px);
            var rows = new List<int>();
            for (int y = 0; y < mask.Height; y++)
            {
                // first and last become the outermost columns with alpha of at least 128; both
                // stay -1 for a row with none.
                int first = -1, last = -1;
                for (int x = 0; x < mask.Width; x++)
                    if (px[y * mask.Width + x].A >= 128) { if (first < 0) first = x; last = x; }
                // A row is added once if any pixel strictly between first and last has alpha below
                // 128. With painted columns 2..8 and a clear one at 5 the row counts, while a row
                // clear only outside 2..8 does not. The first >= 0 test skips rows with nothing
                // painted.
                for (int x = first + 1; first >= 0 && x < last; x++)
                    if (px[y * mask.Width + x].A < 128) { rows.Add(y); break; }
            }
            return rows;
        }

        [Fact]
        public void TheEyedropperFindsAClickedObjectInTheCatalogue()
        {
            using (var g = new GameHarness())
            {
                var lot = g.Screen.LotControl;
                var stove = Obj(g.Screen.vm, Stove);
                // A whole frame first: the lot is picked where the last draw put it.
                g.Frame();
                // E turns the eyedropper on. Clicking the stove's floor point must turn it off,
                // switch the bar to panel 2 and hold an object with the stove's GUID.
                g.Step(Keys.E);
                Assert.True(lot.PellenorPick.Active);
                g.Click(Floor(g, stove));
                Assert.False(lot.PellenorPick.Active);
                Assert.Equal(2, g.Screen.ucp.CurrentPanel);
                Assert.Equal(Stove, lot.ObjectHolder.Holding.BaseObject.Object.OBJ.GUID);
            }
        }

        [Fact]
        public void TheEyedropperIsRefusedToAVisitorAndWhileTheRepoManLocksTheLot()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var lot = g.Screen.LotControl;
                // Each refusal is checked alone: first the repo lock by itself, then, with the
                // lock lifted, the active sim made a visitor.
                vm.TSOState.Bills.RepoActive = true;
                g.Step(Keys.E);
                Assert.False(lot.PellenorPick.Active);
                vm.TSOState.Bills.RepoActive = false;
                ((VMAvatar)lot.ActiveEntity).AvatarState.Permissions = VMTSOAvatarPermissions.Visitor;
                g.Step(Keys.E);
                Assert.False(lot.PellenorPick.Active);
            }
        }

        [Fact]
        public void AClickOnAnObjectInLiveModeOpensThePieAndAPickIsQueued()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var lot = g.Screen.LotControl;
                var stove = Obj(vm, Stove);
                g.Frame();
                // Panel 1 is the mode where a click on an object opens its pie; the next test uses
                // panel 3, where no pie opens.
                g.Screen.ucp.SetPanel(1);
                g.Click(Floor(g, stove));
                Assert.NotNull(lot.PieMenu);
                Assert.Equal("Cook", lot.PieMenu.Buttons[0].Caption);
                // Choosing "Cook" closes the pie. The action shows in the sim's queue only after a
                // VM tick has run.
                g.Click(lot.PieMenu.Buttons[0]);
                Assert.Null(lot.PieMenu);
                vm.Tick();
                Assert.Contains(((VMAvatar)lot.ActiveEntity).Thread.Queue, a => a.Callee == stove && a.Name == "Cook");
            }
        }

        [Fact]
        public void AClickOnAnObjectInBuildModeOpensNoPie()
        {
            using (var g = new GameHarness())
            {
                g.Frame();
                g.Screen.ucp.SetPanel(3);
                g.Click(Floor(g, Obj(g.Screen.vm, Stove)));
                Assert.Null(g.Screen.LotControl.PieMenu);
            }
        }

        [Fact]
        public void AMarkedWallLampHidesWithItsWallNotWithTheHideSwitch()
        {
            using (var g = new GameHarness())
            {
                var lot = g.Screen.LotControl;
                var lamp = Obj(g.Screen.vm, Lamp);
                Assert.True(PellenorHide.Marked(lamp));
                // H toggles the hang-hide setting; the finally block toggles it back only if it is
                // still on.
                g.Step(Keys.H);
                try
                {
                    Assert.True(GlobalSettings.Default.PellenorHideHung);
                    // Render runs before each Drawn so the lookup sees the current walls mode. The
                    // marked lamp is drawn with the switch on, and vanishes only when WallsMode is
                    // 0, so it follows its wall and not the switch.
                    Render(g);
                    Assert.NotNull(Drawn(g, lamp));
                    lot.WallsMode = 0;
                    Render(g);
                    Assert.Null(Drawn(g, lamp));
                }
                finally
                {
                    // WallsMode is restored to 1 for the tests that follow.
                    lot.WallsMode = 1;
                    if (GlobalSettings.Default.PellenorHideHung) PellenorUI.HideHungToggle();
                }
            }
        }

        [Fact]
        public void ALiftedWindowsOpeningIsCutAgain()
        {
            using (var g = new GameHarness())
            {
                var lot = g.Screen.LotControl;
                var window = Obj(g.Screen.vm, Window);
                Render(g);
                // Where it stands, the wall's own piece with its opening is drawn.
                Assert.Null(lot.View.Openings[window.ObjectID]);
                // Lifting the window by 150 and then by 300 makes the view cut a separate mask for
                // its opening. The higher lift must move the hole up, to smaller row numbers at
                // both its top and its bottom.
                window.PellenorLift = 150;
                Render(g);
                var low = HoleRows(lot.View.Openings[window.ObjectID]);
                window.PellenorLift = 300;
                Render(g);
                var high = HoleRows(lot.View.Openings[window.ObjectID]);
                Assert.NotEmpty(low);
                Assert.True(high.Min() < low.Min() && high.Max() < low.Max());
            }
        }
    }
}
