/*
 * Drives the started game through a GameHarness as a player would, then checks the lot's VM
 * entities, the avatar's budget and the panels. Bar buttons are hit by layout coordinates,
 * catalogue tiles by grid arithmetic, and lot tiles through the world's tile-to-screen projection.
 * Buy chains these: ClickBar opens buy mode, ShowCategory fills the grid, ClickTile fills the
 * object holder, and ClickLot places the object. Commands the clicks send take effect on the VM at
 * its own rate, so results that should appear are polled with Until, while refusals are checked
 * after a fixed number of steps. Each test builds and disposes its own harness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static CYVEFEN.Tests.GameHarness;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// The bottom bar and buy mode on the screen the game starts: the layout's buttons, the catalogue, the hand that
    /// buys and moves objects, undo and redo, and the inventory tab.
    /// </summary>
    [Collection("Game")]
    public class BuyModeTests
    {
        /// <summary>
        /// GUIDs of the two catalogue objects bought here, matched against each entity's OBJ GUID
        /// by ClickTile and At.
        /// </summary>
        private const uint Stove = 0x53544F56;
        private const uint Lamp = 0x4C414D50;

        /// <summary>Steps the game (and so the lot's VM, at its own rate) until the condition holds, for up to 5 s.</summary>
        private static bool Until(GameHarness g, Func<bool> done)
        {
            // 500 rounds of 10 ms give the 5 s ceiling; the condition is tested before each step,
            // so one that already holds returns without stepping at all.
            for (int i = 0; i < 500 && !done(); i++)
            {
                // The sleep lets real time pass between steps, since the VM does not advance once
                // per harness step.
                Thread.Sleep(10);
                g.Step();
            }
            // Tested once more so the result reflects the state after the last step; this is false
            // on a timeout.
            return done();
        }

        /// <summary>Clicks the layout's flat button at this x in the bar (its frame's own units).</summary>
        private static void ClickBar(GameHarness g, float x)
        {
            // One update first, so the screen has the UI scale the layout was made for.
            g.Step();
            // The "bar" frame of the "ucp" layout, in the same UI units that ClickUI takes; the
            // assert fails the test if the layout has no such frame.
            Rectangle bar;
            Assert.True(PellenorUI.FrameUnion("ucp", new[] { "bar" }, out bar));
            // The point is x plus a fixed 15 across and 19 down from the frame's corner; for x =
            // 36 on a bar framed at (100, 500), the click lands at (151, 519).
            g.ClickUI(new Vector2(bar.X + x + 15, bar.Y + 19));
        }

        /// <summary>Clicks the catalogue's tile that holds this object.</summary>
        private static void ClickTile(GameHarness g, uint guid)
        {
            // The grid holds only the category last shown, so the object's category must be shown
            // before this lookup.
            var grid = g.Screen.ucp.BuyPanel.Catalog;
            // The index is -1 when no tile's data is a UICatalogElement with this GUID, which the
            // assert then rejects.
            int at = grid.Items.FindIndex(t => (t.Data as UICatalogElement)?.Item.GUID == guid);
            Assert.True(at >= 0);
            // Tiles run row by row: with 5 columns, index 7 sits in column 2 of row 1, offset by
            // (2 * Step.X, 1 * Step.Y); half a TileSize more aims at the tile's middle, and
            // LocalPoint turns the grid's point into a window point.
            g.ClickUI(grid.LocalPoint(new Vector2(at % grid.Columns * grid.Step.X, at / grid.Columns * grid.Step.Y) + grid.TileSize / 2));
        }

        /// <summary>Clicks the middle of a tile of the lot.</summary>
        private static void ClickLot(GameHarness g, int x, int y)
        {
            // The pointer is moved onto the tile for one update before the click; x + 0.5 and y +
            // 0.5 aim at the tile's middle at ground height 0.
            g.MoveTo(g.Screen.LotControl.World.State.TileToScreen(x + 0.5f, y + 0.5f, 0));
            g.Click(g.Screen.LotControl.World.State.TileToScreen(x + 0.5f, y + 0.5f, 0));
        }

        /// <summary>In buy mode, takes the object from its category's tiles and puts it down on a tile of the lot.</summary>
        private static void Buy(GameHarness g, int category, uint guid, int x, int y)
        {
            // 36 is the bar's flat buy button, the one TheBarsFlatBuyButtonOpensBuyMode checks.
            ClickBar(g, 36);
            g.Screen.ucp.BuyPanel.ShowCategory(category);
            ClickTile(g, guid);
            ClickLot(g, x, y);
        }

        /// <summary>
        /// Returns null when nothing matches; only the exact big-tile position on level 1 counts.
        /// </summary>
        private static VMEntity At(VM vm, uint guid, int x, int y)
        {
            // Dead entities and ghost images are skipped, so only an object that is really placed
            // counts.
            return vm.Entities.FirstOrDefault(e => !e.Dead && !e.GhostImage && e.Object?.OBJ?.GUID == guid && e.Position == LotTilePos.FromBigTile((short)x, (short)y, 1));
        }

        [Fact]
        public void TheBarsFlatBuyButtonOpensBuyMode()
        {
            using (var g = new GameHarness())
            {
                ClickBar(g, 36);
                // Buy mode replaces live mode rather than stacking on it: the buy panel is shown
                // and the live panel hidden.
                Assert.Equal(2, g.Screen.ucp.CurrentPanel);
                Assert.True(g.Screen.ucp.BuyPanel.Visible);
                Assert.False(g.Screen.ucp.LivePanel.Visible);
            }
        }

        /// <summary>The tooltips of the buttons shown (those whose parents are shown too).</summary>
        private static IEnumerable<string> ShownTips(UIContainer c)
        {
            // Only visible children are walked, so a button inside a hidden container is skipped
            // even if the button itself is marked visible.
            foreach (var e in c.GetChildren().Where(e => e.Visible))
            {
                if (e is UIButton b && b.Tooltip != null) yield return b.Tooltip;
                if (e is UIContainer inner) foreach (var t in ShownTips(inner)) yield return t;
            }
        }

        [Fact]
        public void TheModeAndCategoryButtonsCarryTheirNamesAsTooltips()
        {
            using (var g = new GameHarness())
            {
                ClickBar(g, 36);
                // The tooltips are read only after buy mode is open, since the category buttons
                // such as Appliances show only there.
                var tips = ShownTips(g.Screen).ToList();
                Assert.Contains("Live", tips);
                Assert.Contains("Buy", tips);
                Assert.Contains("Build", tips);
                Assert.Contains("Appliances", tips);
            }
        }

        [Fact]
        public void AnObjectBoughtFromTheCatalogueIsPlacedAndCharged()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var me = vm.GetAvatarByPersist(vm.MyUID);
                uint before = me.TSOState.Budget.Value;
                ClickBar(g, 36);
                // Category 16 holds the stove, as in the Buy calls of the other tests.
                g.Screen.ucp.BuyPanel.ShowCategory(16);
                ClickTile(g, Stove);
                // Picking the tile puts the object in the lot control's holder before any click on
                // the lot.
                Assert.NotNull(g.Screen.LotControl.ObjectHolder.Holding);
                ClickLot(g, 16, 12);
                Assert.True(Until(g, () => At(vm, Stove, 16, 12) != null));
                // The charge must be exactly 800, so a missing or doubled charge both fail.
                Assert.Equal(before - 800, me.TSOState.Budget.Value);
                // Once the object is placed, the holder is emptied.
                Assert.Null(g.Screen.LotControl.ObjectHolder.Holding);
            }
        }

        [Fact]
        public void AnUndoneBuyIsPaidBackAndItsRedoChargesOnce()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var me = vm.GetAvatarByPersist(vm.MyUID);
                uint before = me.TSOState.Budget.Value;
                Buy(g, 16, Stove, 16, 12);
                // The undo step is awaited on its own as well, since the stove appearing does not
                // by itself show that the step can be undone yet.
                Assert.True(Until(g, () => At(vm, Stove, 16, 12) != null && g.Screen.ucp.PellenorCanUndo));
                g.Step(Keys.LeftControl, Keys.Z);
                // Undo must both remove the stove and refund the budget to exactly its starting
                // value.
                Assert.True(Until(g, () => At(vm, Stove, 16, 12) == null && me.TSOState.Budget.Value == before));
                g.Step(Keys.LeftControl, Keys.Y);
                // Redo puts the stove back and charges once; a second charge would leave the
                // budget 800 lower still.
                Assert.True(Until(g, () => At(vm, Stove, 16, 12) != null && me.TSOState.Budget.Value == before - 800));
            }
        }

        [Fact]
        public void AMoveIsUndoneAndRedoneWithTheKeys()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                // The easel is found by its GUID among the lot's loaded entities; First throws if
                // the lot has none.
                var easel = vm.Entities.First(e => e.Object?.OBJ?.GUID == 0x9FB223CE);
                ClickBar(g, 36);
                // Clicking a placed object in buy mode picks it up into the holder, and the next
                // lot click puts it down.
                ClickLot(g, 7, 10);
                Assert.NotNull(g.Screen.LotControl.ObjectHolder.Holding);
                ClickLot(g, 10, 10);
                Assert.True(Until(g, () => easel.Position == LotTilePos.FromBigTile(10, 10, 1)));
                Assert.True(Until(g, () => g.Screen.ucp.PellenorCanUndo));

                g.Step(Keys.LeftControl, Keys.Z);
                // Ctrl+Z takes the easel back to the tile it was picked up from.
                Assert.True(Until(g, () => easel.Position == LotTilePos.FromBigTile(7, 10, 1)));
                Assert.True(Until(g, () => g.Screen.ucp.PellenorCanRedo));
                g.Step(Keys.LeftControl, Keys.Y);
                Assert.True(Until(g, () => easel.Position == LotTilePos.FromBigTile(10, 10, 1)));
            }
        }

        [Fact]
        public void TheInventoryTabShowsTheCitysStacks()
        {
            using (var g = new GameHarness())
            {
                var buy = g.Screen.ucp.BuyPanel;
                ClickBar(g, 36);
                // Stacks arrive from the city rather than at once, so the test waits for the first
                // one.
                g.Click(buy.InventoryButton);
                Assert.True(Until(g, () => buy.Stacks.Count > 0));
                // The catalogue then shows inventory tiles, one of them named after the first
                // stack.
                Assert.Contains(buy.Catalog.Items, t => t.Data is InventoryDisplayItem && t.Text == buy.Stacks[0].Name);
            }
        }

        [Fact]
        public void ABuyOverTheBudgetIsRefused()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var me = vm.GetAvatarByPersist(vm.MyUID);
                // 100 is below the stove's charge of 800.
                me.TSOState.Budget.Value = 100;
                Buy(g, 16, Stove, 16, 12);
                // A refusal leaves nothing to wait for, so a fixed 20 steps stand in for the time
                // a purchase would take.
                for (int i = 0; i < 20; i++) g.Step();
                Assert.Null(At(vm, Stove, 16, 12));
                Assert.Equal(100u, me.TSOState.Budget.Value);
                // Toasted comes from the harness through the static import.
                Assert.True(Toasted(g, "You don't have the money for that"));
            }
        }

        [Fact]
        public void AWallLampOnOpenFloorIsRefusedWithNoCharge()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var me = vm.GetAvatarByPersist(vm.MyUID);
                uint before = me.TSOState.Budget.Value;
                Buy(g, 18, Lamp, 16, 12);
                // The VM is ticked directly here, without UI steps, to run whatever the placement
                // sent.
                for (int i = 0; i < 30; i++) vm.Tick();
                Assert.Null(At(vm, Lamp, 16, 12));
                Assert.Equal(before, me.TSOState.Budget.Value);
            }
        }

        [Fact]
        public void TheNamePillsLotPageNamesTheLotsCategory()
        {
            using (var g = new GameHarness())
            {
                // One update first, so the layout's frame has the UI scale, as in ClickBar.
                g.Step();
                Rectangle pill;
                Assert.True(PellenorUI.FrameUnion("ucp", new[] { "tname" }, out pill));
                g.ClickUI(pill.Center.ToVector2());
                // The lot file's category 1, a workshop.
                Assert.True(g.Screen.ucp.LotPage.Visible);
                // The comment above refers to the lot file's category 1; the page's category
                // button carries its name as a tooltip.
                Assert.Equal("Workshop", g.Screen.ucp.LotPage.CatButton.Tooltip);
            }
        }

        [Fact]
        public void UndoWithNothingDoneSaysSo()
        {
            using (var g = new GameHarness())
            {
                ClickBar(g, 36);
                // Ctrl+Z with an empty undo stack; the following step gives the notice time to be
                // shown.
                g.Step(Keys.LeftControl, Keys.Z);
                g.Step();
                Assert.True(Toasted(g, "Nothing to undo"));
            }
        }
    }
}
