/*
 * Drives the bottom bar's layout through a GameHarness. Clicks land on named layout frames by
 * adding an offset to the frame's rectangle. Results are read from settings, layout state or
 * pixels drawn to an offscreen target. Tests that change shared state (tint, hide list, open
 * menus, layout sections) put it back, in finally blocks or at their end, because
 * GlobalSettings.Default and PellenorUI's static members outlive each harness.
 */
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;
using Xunit;
using static CYVEFEN.Tests.GameHarness;

namespace CYVEFEN.Tests
{
    [Collection("Game")]
    public class LayoutTests
    {
        /// <summary>A panel of the game with one button, as the layout finds it by name.</summary>
        private class TestPanel : UIContainer
        {
            public UIButton Go = new UIButton();
            /// <summary>
            /// Counts the button's clicks; the press test reads it to see whether a layout line
            /// fired.
            /// </summary>
            public int Pressed;

            public TestPanel()
            {
                Go.OnButtonClick += b => Pressed++;
                Add(Go);
            }
        }

        /// <summary>
        /// Builds a layout line from a verb, a target and "key=value" args, so "n=1" is split at
        /// '=' into Args["n"] = "1". An arg with no '=' throws IndexOutOfRangeException, and any
        /// text after a second '=' is dropped.
        /// </summary>
        private static PellenorUI.Line Line(string verb, string target, params string[] args)
        {
            var l = new PellenorUI.Line { Verb = verb, Target = target };
            foreach (var a in args) l.Args[a.Split('=')[0]] = a.Split('=')[1];
            return l;
        }

        private const uint Lamp = 0x4C414D50;

        /// <summary>Clicks a point of one of the bottom bar's layout frames, in the frame's own units.</summary>
        private static void ClickFrame(GameHarness g, string frame, float x, float y)
        {
            g.Step();
            Rectangle r;
            // FrameUnion has to succeed, because otherwise r would stay default and the click
            // would land at the screen's origin instead of failing the test.
            Assert.True(PellenorUI.FrameUnion("ucp", new[] { frame }, out r));
            // The offset is added to the frame's top-left corner, so (171 + 14, 19) clicks 185
            // across and 19 down inside the side frame.
            g.ClickUI(new Vector2(r.X + x, r.Y + y));
        }

        [Fact]
        public void TheLookMenuOpensAndItsSwatchSetsThePlayersTint()
        {
            using (var g = new GameHarness())
            {
                try
                {
                    // The side frame's point 171 + 14 across opens the look menu; the extra step
                    // lets the menu appear before its own frame is clicked.
                    ClickFrame(g, "side", 171 + 14, 19);
                    g.Step();
                    ClickFrame(g, "lookmenu", 95 + 7, 13 + 7);
                    // The swatch at (102, 20) of the look menu must store the hex "2FB5A5" and
                    // turn the layout's "accent" colour into the same RGB.
                    Assert.Equal("2FB5A5", GlobalSettings.Default.PellenorTint);
                    Assert.Equal(new Color(0x2F, 0xB5, 0xA5).ToVector4(), PellenorUI.Col("accent"));
                }
                finally
                {
                    // The tint is emptied and saved, the open menus cleared and Version bumped, so
                    // later tests see the untinted layout with no menu open.
                    GlobalSettings.Default.PellenorTint = "";
                    GlobalSettings.Default.Save();
                    PellenorUI.MenuOpen.Clear();
                    PellenorUI.Version++;
                }
            }
        }

        [Fact]
        public void ATooltipsBoxHoldsItsTextAsDrawnAtTheWindowsScale()
        {
            using (var g = new GameHarness())
            {
                float scale = CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor;
                // The scale is asserted as 0.7 to three decimals, so a different DPI setting fails
                // here rather than in the pixel checks.
                Assert.Equal(0.7f, scale, 3);
                // The pointer held on the bar's hide button, past the tooltip's delay.
                g.Step();
                Rectangle side;
                Assert.True(PellenorUI.FrameUnion("ucp", new[] { "side" }, out side));
                // Unlike the clicks made through ClickUI, this frame point is multiplied by the
                // scale before the pointer moves there.
                g.MoveTo(new Vector2(side.X + 115 + 14, side.Y + 19) * scale);
                // The tooltip's delay needs real time to pass, so the thread sleeps 600 ms rather
                // than only stepping.
                System.Threading.Thread.Sleep(600);
                g.Step();
                var gd = GameFacade.GraphicsDevice;
                int w = gd.PresentationParameters.BackBufferWidth, h = gd.PresentationParameters.BackBufferHeight;
                var px = new Color[w * h];
                // The screens are drawn into a back-buffer-sized target so the frame can be read
                // back pixel by pixel; the target is unset before GetData.
                using (var target = new Microsoft.Xna.Framework.Graphics.RenderTarget2D(gd, w, h))
                using (var batch = new UISpriteBatch(gd))
                {
                    GameFacade.Screens.PreDraw(batch);
                    gd.SetRenderTarget(target);
                    GameFacade.Screens.Draw(batch);
                    gd.SetRenderTarget(null);
                    target.GetData(px);
                }
                // The box's pale inside: its last columns hold no ink of the text.
                var pale = new Color(255, 252, 226);
                // Collects the index of each pixel that is exactly the pale colour. Index i is
                // column i % w and row i / w, so in an 800-wide frame index 1605 is column 5, row
                // 2.
                var inside = Enumerable.Range(0, w * h).Where(i => px[i] == pale).ToList();
                Assert.NotEmpty(inside);
                int right = inside.Max(i => i % w), top = inside.Min(i => i / w), bottom = inside.Max(i => i / w);
                // Each row from top to bottom must be pale in the box's two rightmost columns. Ink
                // reaching into them would mean the box is too narrow for text drawn at this
                // scale.
                for (int y = top; y <= bottom; y++)
                    for (int x = right - 1; x <= right; x++) Assert.True(px[y * w + x] == pale, "ink at " + x + "," + y);
            }
        }

        [Fact]
        public void TheBarsHideButtonOpensThePanelWhosePickFlipsAThingsMark()
        {
            using (var g = new GameHarness())
            {
                // The lamp is found by GUID among the VM's entities; First throws if the lot has
                // none.
                var lamp = g.Screen.vm.Entities.First(e => e.Object?.OBJ?.GUID == Lamp);
                try
                {
                    // Wall lamps are hidden by their kind.
                    Assert.True(PellenorHide.Marked(lamp));
                    // Point 115 + 14 across the side frame is the hide button.
                    ClickFrame(g, "side", 115 + 14, 19);
                    g.Step();
                    var panel = g.Screen.HidePanel;
                    Assert.True(panel.Visible);
                    // "This lot" is chosen before "Pick an object", and the pick mode for hiding
                    // must be on before the lamp is clicked.
                    g.Click(panel.GetChildren().OfType<UIButton>().First(b => b.Caption == "This lot"));
                    g.Step();
                    g.Click(panel.GetChildren().OfType<UIButton>().First(b => b.Caption == "Pick an object"));
                    Assert.True(g.Screen.LotControl.PellenorPick.PickingForHide);
                    // Clicking the lamp where it was last drawn flips its mark, so a lamp hidden
                    // by its kind becomes unmarked.
                    g.Click(Drawn(g, lamp));
                    Assert.False(PellenorHide.Marked(lamp));
                    // The panel's x closes it.
                    g.Click(panel.GetChildren().OfType<UIButton>().ElementAt(1));
                    g.Step();
                    Assert.False(panel.Visible);
                }
                finally
                {
                    // The hide list is emptied and saved and the panel's open flag cleared, so the
                    // lamp's mark and the panel's state don't carry into other tests.
                    GlobalSettings.Default.PellenorHideList = "";
                    GlobalSettings.Default.Save();
                    PellenorUI.HidePanelOpen = false;
                }
            }
        }

        [Fact]
        public void AToastShowsOnTheCurrentScreenAndGoesAfterItsTime()
        {
            using (var g = new GameHarness())
            {
                // Handed over from another thread, as the layout's reload does.
                System.Threading.Tasks.Task.Run(() => PellenorUI.Toast("Layout reloaded")).Wait();
                g.Step();
                var shown = g.Screen.GetChildren().OfType<UILabel>().SingleOrDefault(l => l.Caption == "Layout reloaded");
                Assert.NotNull(shown);
                // RefreshRate * 3 steps is three seconds of frames, which is 180 at 60 Hz. Once
                // the toast's time is up its label has been removed, so Parent is null.
                for (int i = 0; i < CYVEFEN.Common.CYVEFENEnvironment.RefreshRate * 3; i++) g.Step();
                Assert.Null(shown.Parent);
            }
        }

        [Fact]
        public void APressLineClicksItsButtonOnlyWhenItsValueChanges()
        {
            using (var g = new GameHarness())
            {
                var panel = new TestPanel();
                g.Screen.Add(panel);
                // The panel is registered under the same name its section is stored under, so the
                // press line's target "Go" is looked up in it.
                PellenorUI.RegisterAs(panel, "testpress");
                var lines = new List<PellenorUI.Line> { Line("set", null, "on=1"), Line("press", "Go", "n=1") };
                PellenorUI.Sections["testpress"] = lines;
                // Version is bumped after each edit of the sections so the change is taken up; two
                // steps follow each bump before the count is read.
                PellenorUI.Version++;
                g.Step();
                g.Step();
                // The first value is only remembered.
                Assert.Equal(0, panel.Pressed);

                // Changing n from "1" to "2" is the value change that must make the press line
                // click Go exactly once.
                lines[1].Args["n"] = "2";
                PellenorUI.Version++;
                g.Step();
                g.Step();
                Assert.Equal(1, panel.Pressed);
                // The section is removed so its lines don't act in later tests.
                PellenorUI.Sections.Remove("testpress");
            }
        }
    }
}
