/*
 * Opens each object dialog through the object's pie entry and clicks its buttons by caption.
 * Results are checked in the player's inventory, in the object's attributes and in the budgets
 * kept by the global link stub. The asserts start the player (Me) at $5000 and the Sasha ID at
 * $1000, so each price shows as a drop from those amounts. Refusals are tested by sending the
 * network commands straight to the VM and waiting for their toast. Dialogs are looked for anywhere
 * in the screen's tree, and Until waits for one to appear or change tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.Primitives;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Xunit;
using static CYVEFEN.Tests.GameHarness;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// The object dialogs on the lot the game starts: the easel's painting picker, the crafter's "Bring an object", the
    /// fridge's restock window and the growers stand, each opened from the object's pie menu, and their refusals.
    /// </summary>
    [Collection("Game")]
    public class ObjectDialogTests
    {
        private const uint Easel = 0x9FB223CE, Bench = 0x42454E43, Fridge = 0x46524447, Stand = 0x43415254, Laptop = 0x4C415054;
        /// <summary>
        /// Player IDs of the player and of the crafter paid in the repair test.
        /// </summary>
        private const uint Me = 1001, Sasha = 1002;

        /// <summary>
        /// Walks the tree depth first, yielding each element before the elements inside it, so a
        /// dialog nested in a panel is found too.
        /// </summary>
        private static IEnumerable<UIElement> All(UIContainer c)
        {
            foreach (var e in c.GetChildren())
            {
                yield return e;
                if (e is UIContainer inner) foreach (var x in All(inner)) yield return x;
            }
        }

        private static T Find<T>(GameHarness g) where T : UIElement
        {
            // Returns the first element of type T in that walk, or null when none is open; tests
            // use the null to see that a dialog has closed.
            return All(g.Screen).OfType<T>().FirstOrDefault();
        }

        private static UIButton Button(UIContainer c, string starts)
        {
            // Only visible buttons count, and a null caption is taken as empty so it never matches
            // a prefix. First throws if no button matches, failing the test at the missing button.
            return c.GetChildren().OfType<UIButton>().First(b => b.Visible && (b.Caption ?? "").StartsWith(starts));
        }

        private static uint Budget(VM vm, uint pid)
        {
            // The cast holds only while the VM runs on VMTSOGlobalLinkStub; any other link throws
            // InvalidCastException.
            return ((VMTSOGlobalLinkStub)vm.GlobalLink).Budget(pid);
        }

        [Fact]
        public void APaintingPickedWhenThePlayerPaintsIsTheOnePainted()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                Pie(g, Obj(vm, Easel), "Paint");
                var dialog = Until(g, () => Find<PellenorArtDialog>(g));
                Assert.NotNull(dialog);
                // Every button except the close button is one painting, in the same count as
                // PellenorArt.Paintings; the test takes picks[2] as Paintings[2].
                var picks = dialog.GetChildren().OfType<UIButton>().Where(b => b != dialog.CloseButton).ToList();
                Assert.Equal(PellenorArt.Paintings.Length, picks.Count);
                // The sim waits at the easel for the pick, longer than a painting takes.
                for (int i = 0; i < 120; i++) vm.Tick();
                g.Click(picks[2]);
                Assert.Null(Find<PellenorArtDialog>(g));
                uint picked = PellenorArt.Paintings[2];
                // The painting is polled for in the inventory; the budget then checked is 5000 −
                // 144 = 4856.
                Assert.NotNull(Until(g, () => vm.MyInventory.FirstOrDefault(i => i.GUID == picked)));
                // The paints cost 60 % of the painting's price ($240).
                Assert.Equal(5000u - 144, Budget(vm, Me));
            }
        }

        [Fact]
        public void AnObjectBroughtToTheCrafterIsRepairedAndPaidFor()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                // The test waits until the laptop has reached the player's inventory before
                // opening the bench's dialog.
                Until(g, () => vm.MyInventory.Any(i => i.GUID == Laptop));
                Pie(g, Obj(vm, Bench), "Bring an object...");
                var dialog = Find<PellenorCraftDialog>(g);
                Assert.NotNull(dialog);
                // The laptop, worth $250 of its $400: $150 to mend and the crafter's fee, at least $50.
                g.Click(Button(dialog, "Repair $200"));
                Assert.Null(Find<PellenorCraftDialog>(g));
                var laptop = vm.MyInventory.First(i => i.GUID == Laptop);
                // Repair brings the laptop back to its full $400 value. The $200 leaves the player
                // (5000 → 4800), and $50 of it reaches the crafter (1000 → 1050).
                Assert.True(Until(g, () => laptop.Value == 400));
                Assert.Equal(5000u - 200, Budget(vm, Me));
                Assert.Equal(1000u + 50, Budget(vm, Sasha));
                Assert.True(Until(g, () => Toasted(g, "Repaired for $200")));
            }
        }

        [Fact]
        public void AnObjectBroughtToTheCrafterIsUpgradedAndPaidFor()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                Until(g, () => vm.MyInventory.Any(i => i.GUID == Laptop));
                Pie(g, Obj(vm, Bench), "Bring an object...");
                var dialog = Find<PellenorCraftDialog>(g);
                // The laptop, worth $250: its next level is worth $400 + $150, and the crafter's fee is $50.
                g.Click(Button(dialog, "Upgrade $350"));
                var laptop = vm.MyInventory.First(i => i.GUID == Laptop);
                // The upgrade raises UpgradeLevel to 1, and the player pays the $350 on the
                // caption, leaving 4650.
                Assert.True(Until(g, () => laptop.UpgradeLevel == 1));
                Assert.Equal(5000u - 350, Budget(vm, Me));
            }
        }

        [Fact]
        public void TheFridgeIsRestockedWithMoney()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var fridge = Obj(vm, Fridge);
                Pie(g, fridge, "Restock");
                var dialog = Until(g, () => Find<PellenorFridgeDialog>(g));
                Assert.NotNull(dialog);
                // The $200 fill must bring the fridge's stock to 500 and the player's budget to
                // 4800.
                g.Click(Button(dialog, "Fill up with money:  $200"));
                Assert.Null(Find<PellenorFridgeDialog>(g));
                Assert.True(Until(g, () => VMNetPellenorFridgeCmd.Stock(fridge) == 500));
                Assert.Equal(5000u - 200, Budget(vm, Me));
            }
        }

        [Fact]
        public void SeedsAreBoughtAndProduceSoldAtTheStand()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                Pie(g, Obj(vm, Stand), "Trade");
                var dialog = Until(g, () => Find<PellenorStandDialog>(g));
                Assert.NotNull(dialog);
                // "Buy" switches the stand to its seed tab. The dialog is fetched again once its
                // "+1" buttons show, because those buttons appear only after the switch.
                g.Click(Button(dialog, "Buy"));
                dialog = Until(g, () => Find<PellenorStandDialog>(g).GetChildren().OfType<UIButton>().Any(b => b.Caption == "+1") ? Find<PellenorStandDialog>(g) : null);
                // Carrot seeds, the first column's: the owner pays no share on the $5.
                g.Click(Button(dialog, "+1"));
                var seeds = vm.MyInventory.First(i => i.GUID == VMNetPellenorStandCmd.Seeds[0]);
                // The single packet is counted in the seeds' first attribute, and the $5 leaves
                // the budget at 4995.
                Assert.True(Until(g, () => seeds.Attributes[0] == 1));
                Assert.Equal(5000u - 5, Budget(vm, Me));

                // "My stall" switches to the player's own produce, and the tab is awaited until a
                // button starting with "Sell" shows.
                g.Click(Button(Find<PellenorStandDialog>(g), "My stall"));
                dialog = Until(g, () => Find<PellenorStandDialog>(g).GetChildren().OfType<UIButton>().Any(b => (b.Caption ?? "").StartsWith("Sell")) ? Find<PellenorStandDialog>(g) : null);
                // The eight carrots (six plain, two of one star) go to the game at its price.
                g.Click(Button(dialog, "Sell"));
                var carrots = vm.MyInventory.First(i => i.GUID == VMNetPellenorStandCmd.Crops[0]);
                // PellenorFarm.Sum totals the carrots' attributes, so 0 means every carrot was
                // sold; the budget then only has to exceed 4995, the amount left after the seeds.
                Assert.True(Until(g, () => PellenorFarm.Sum(carrots.Attributes) == 0));
                Assert.True(Budget(vm, Me) > 5000u - 5);
                g.Click(Find<PellenorStandDialog>(g).CloseButton);
                Assert.Null(Find<PellenorStandDialog>(g));
            }
        }

        [Fact]
        public void ALettuceSeedFromTheStandIsPlantedAndItsHarvestReachesThePlayer()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                // The seed is bought by command rather than through the dialog; Kind 1 picks
                // Seeds[1], whose crop is Crops[1].
                vm.SendCommand(new VMNetPellenorStandCmd { ObjectID = Obj(vm, Stand).ObjectID, Action = VMNetPellenorStandCmd.BuySeeds, Kind = 1, Count = 1 });
                var seeds = Until(g, () => vm.MyInventory.FirstOrDefault(i => i.GUID == VMNetPellenorStandCmd.Seeds[1] && PellenorFarm.Sum(i.Attributes) == 1));
                var plot = Obj(vm, PellenorFarm.PlotGUID);
                Pie(g, plot, "Plant Lettuce");
                Assert.True(Until(g, () => plot.GetAttribute(PellenorFarm.CropAttr) == 2));
                // Planting uses up the one seed bought above.
                Assert.Equal(0, PellenorFarm.Sum(seeds.Attributes));
                // Ripe at once, and harvested: the lettuce shows in what the player holds.
                plot.SetAttribute(VMFarmStep.HoursLeft, 0);
                Pie(g, plot, "Harvest");
                // The harvest is awaited as any inventory stack of Crops[1] whose attributes sum
                // above 0.
                Assert.True(Until(g, () => vm.MyInventory.Any(i => i.GUID == VMNetPellenorStandCmd.Crops[1] && PellenorFarm.Sum(i.Attributes) > 0)));
            }
        }

        /// <summary>Where a centred label's letters lie in its parent: their bounds, in the line centred in the label's box.</summary>
        private static Rectangle TextBox(UILabel l)
        {
            // Example: a label at (10, 20) sized (100, 30), with text measuring (40, 10), starts
            // its line at (10 + 30, 20 + 10) = (40, 30).
            var at = l.Position + (l.Size - l.CaptionStyle.MeasureString(l.Caption)) / 2;
            // TextBounds gives the drawn letters' bounds from that point, X/Y to X2/Y2, which are
            // turned into a Rectangle truncated to whole pixels.
            var ink = l.CaptionStyle.GetFont().TextBounds(l.Caption, at);
            return new Rectangle((int)ink.X, (int)ink.Y, (int)(ink.X2 - ink.X), (int)(ink.Y2 - ink.Y));
        }

        [Fact]
        public void TheStandsSellerLineClearsTheColumnsStock()
        {
            using (var g = new GameHarness())
            {
                Pie(g, Obj(g.Screen.vm, Stand), "Trade");
                g.Click(Button(Until(g, () => Find<PellenorStandDialog>(g)), "Buy"));
                var dialog = Until(g, () => Find<PellenorStandDialog>(g).GetChildren().OfType<UILabel>().Any(l => (l.Caption ?? "").StartsWith("From Sasha")) ? Find<PellenorStandDialog>(g) : null);
                var labels = dialog.GetChildren().OfType<UILabel>().ToList();
                var seller = TextBox(labels.First(l => (l.Caption ?? "").StartsWith("From Sasha")));
                // No "none" stock label's letters may overlap the seller line's letters; when one
                // does, the message names that label's position.
                Assert.All(labels.Where(l => l.Caption == "none"), l => Assert.False(seller.Intersects(TextBox(l)), l.Caption + " at " + l.Position));
            }
        }

        [Fact]
        public void TheirRefusalsShowAsToasts()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var link = (VMTSOGlobalLinkStub)vm.GlobalLink;
                var laptop = Until(g, () => vm.MyInventory.FirstOrDefault(i => i.GUID == Laptop));
                // A thing as good as new has nothing to repair.
                link.Inventory[Me].First(i => i.GUID == Laptop).Value = 400;
                vm.SendCommand(new VMNetPellenorCraftCmd { Mode = 0, ObjectPID = laptop.ObjectPID, CrafterPID = Sasha, MaxPay = 1000 });
                Assert.True(Until(g, () => Toasted(g, "Nothing to repair")));
                // A full fridge takes no more.
                var fridge = Obj(vm, Fridge);
                fridge.SetAttribute(5, 500);
                vm.SendCommand(new VMNetPellenorFridgeCmd { ObjectID = fridge.ObjectID, Money = 10 });
                Assert.True(Until(g, () => Toasted(g, "The fridge is full")));
                // With no money, neither paints nor seeds.
                link.Budgets[Me] = 0;
                // With the budget at 0, the paints for Paintings[2], $144 in the painting test,
                // can't be paid.
                vm.SendCommand(new VMNetPellenorArtCmd { Easel = Obj(vm, Easel).ObjectID, GUID = PellenorArt.Paintings[2] });
                Assert.True(Until(g, () => Toasted(g, "Not enough money for the paints")));
                // Kind 0, one packet of carrot seeds at $5, is refused with the shorter "Not
                // enough money" message.
                vm.SendCommand(new VMNetPellenorStandCmd { ObjectID = Obj(vm, Stand).ObjectID, Action = VMNetPellenorStandCmd.BuySeeds, Kind = 0, Count = 1 });
                Assert.True(Until(g, () => Toasted(g, "Not enough money")));
            }
        }
    }
}
