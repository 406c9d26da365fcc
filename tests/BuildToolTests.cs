using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Client.UI.Panels.LotControls;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// Build mode's tools on the lot the game opens: strokes go through the lot control's world to tile corners, are
    /// sent as commands that the VM's driver runs, and PellenorUndo takes them back and puts them again.
    /// </summary>
    [Collection("Game")]
    public class BuildToolTests
    {
        /// <summary>The planter box in the content (PellenorPlantFence.GUIDs).</summary>
        private const uint Box = 0x342BA855;

        [Fact]
        public void AWallDrawnIsUndoneWithItsRefundAndRedone()
        {
            using (var g = new GameHarness())
            {
                var lot = g.Screen.LotControl;
                var vm = lot.vm;
                var budget = lot.ActiveEntity.TSOState.Budget;
                uint before = budget.Value;
                g.Screen.ucp.SetPanel(3);
                Drag(g, new UIWallPlacer(vm, lot.World, lot, new List<int> { 0, 1 }), new Vector2(17, 3), new Vector2(20, 3));
                Assert.True(Walled(vm, 18), "the wall stands");
                Assert.Equal(before - 30, budget.Value);     // three segments of the plain wall, 10 each

                g.Step(Keys.LeftControl, Keys.Z);
                Run(vm);
                Assert.False(Walled(vm, 18));
                Assert.Equal(before, budget.Value);

                g.Step(Keys.LeftControl, Keys.Y);
                Run(vm);
                Assert.True(Walled(vm, 18));
                Assert.Equal(before - 30, budget.Value);
            }
        }

        [Fact]
        public void ARowStrokeBuysAndLinksPlantersAsOneUndoStep()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                g.Screen.ucp.SetPanel(3);
                Row(g);
                var boxes = Boxes(vm);
                // a box on each inner corner of the three edges and one halfway along each end edge, all linked
                Assert.Equal(4, boxes.Count);
                Assert.All(boxes, b => Assert.Equal(0x100, b.GetAttribute(VMNetPellenorRowLinkCmd.MaskAttribute) & 0x100));

                g.Step(Keys.LeftControl, Keys.Z);
                Run(vm);
                Assert.Empty(Boxes(vm));
            }
        }

        [Fact]
        public void AFloorIsPaintedOverTheDraggedTiles()
        {
            using (var g = new GameHarness())
            {
                var lot = g.Screen.LotControl;
                var vm = lot.vm;
                Drag(g, new UIFloorPainter(vm, lot.World, lot, new List<int> { 2 }), new Vector2(4.5f, 4.5f), new Vector2(6.5f, 5.5f));
                var arch = vm.Context.Architecture;
                Assert.Equal(2, arch.GetFloor(6, 5, 1).Pattern);
                Assert.Equal(0, arch.GetFloor(7, 5, 1).Pattern);
            }
        }

        [Fact]
        public void AWallOverTheBudgetIsNotBuilt()
        {
            using (var g = new GameHarness())
            {
                var lot = g.Screen.LotControl;
                var vm = lot.vm;
                lot.ActiveEntity.TSOState.Budget.Value = 20;
                Drag(g, new UIWallPlacer(vm, lot.World, lot, new List<int> { 0, 1 }), new Vector2(17, 3), new Vector2(20, 3));
                Assert.False(Walled(vm, 17));
                Assert.Equal(20u, lot.ActiveEntity.TSOState.Budget.Value);
            }
        }

        [Fact]
        public void RemovingWallsAlongARowErasesItsEdges()
        {
            using (var g = new GameHarness())
            {
                var lot = g.Screen.LotControl;
                Row(g);
                Assert.NotEmpty(Boxes(lot.vm));
                Drag(g, new UIWallPlacer(lot.vm, lot.World, lot, new List<int> { 0, 1 }), new Vector2(17, 15), new Vector2(20, 15), Keys.LeftControl);
                Assert.Empty(Boxes(lot.vm));
            }
        }

        /// <summary>A planter row along the three edges from corner (17, 15) to (20, 15).</summary>
        private static void Row(GameHarness g)
        {
            var lot = g.Screen.LotControl;
            Drag(g, new UIPellenorRowPlacer(lot.vm, lot.World, lot, new List<int> { (int)(Box & 0xFFFF), (int)(Box >> 16) }),
                new Vector2(17, 15), new Vector2(20, 15));
        }

        private static List<VMEntity> Boxes(VM vm)
        {
            return vm.Entities.Where(e => !e.Dead && !e.GhostImage && e.Object?.OBJ?.GUID == Box).ToList();
        }

        /// <summary>A wall on the north edge of tile (x, 3) of the ground floor.</summary>
        private static bool Walled(VM vm, int x)
        {
            return (vm.Context.Architecture.GetWall((short)x, 3, 1).Segments & WallSegments.TopRight) != 0;
        }

        /// <summary>A stroke of the tool, chosen as the lot control's tool, from one tile point to another; then the VM runs
        /// what it sent.</summary>
        private static void Drag(GameHarness g, UICustomLotControl tool, Vector2 from, Vector2 to, params Keys[] held)
        {
            var lot = g.Screen.LotControl;
            lot.CustomControl = tool;
            g.Drag(ScreenOf(lot, from), ScreenOf(lot, to), held);
            lot.CustomControl = null;
            tool.Release();
            Run(lot.vm);
        }

        /// <summary>The window point the lot's view draws this tile point at, on the ground.</summary>
        private static Vector2 ScreenOf(UILotControl lot, Vector2 tile)
        {
            return lot.World.State.TileToScreen(tile.X, tile.Y, 0);
        }

        /// <summary>The undo's upkeep and a few ticks of the VM, which run the commands sent.</summary>
        private static void Run(VM vm)
        {
            for (int i = 0; i < 3; i++)
            {
                PellenorUndo.Tick(vm);
                vm.Tick();
            }
        }
    }
}
