/*
 * Drives the started game through GameHarness to check lot staff from end to end. Each test opens
 * a post's pie menu with Pie, works the cashier panel by clicking its head tiles and captioned
 * buttons, then ticks or polls the VM until the change shows on the worker or the post. Worker,
 * Button and Heads read the live entity list and the panel's children, so they only see what
 * exists when they are called.
 */
using System;
using System.Linq;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Client.UI.Panels.EODs;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using Microsoft.Xna.Framework;
using Xunit;
using static CYVEFEN.Tests.GameHarness;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// Staff on the lot the game starts: hiring and letting go a post's worker from its panel, a chef's table set from
    /// the pie menu, the panel's portraits cut from the 3D avatar stand-in's render, and the refusals.
    /// </summary>
    [Collection("Game")]
    public class StaffTests
    {
        /// <summary>
        /// Type identifiers that Obj uses to find the laptop, the stove and the buffet on the
        /// started lot.
        /// </summary>
        private const uint Laptop = 0x4C415054, Stove = 0x53544F56, Buffet = 0x42554646;

        /// <summary>
        /// Finds the living staff avatar whose PellenorStaffOf matches the post's ObjectID, or
        /// returns null when there is none, which the removal check waits for.
        /// </summary>
        private static VMAvatar Worker(VM vm, VMEntity post)
        {
            return vm.Entities.OfType<VMAvatar>().FirstOrDefault(a => !a.Dead && PellenorStaff.IsStaff(a) && a.PellenorStaffOf == post.ObjectID);
        }

        /// <summary>
        /// First throws if no button has this caption, so a renamed button fails the test here
        /// instead of the click being skipped.
        /// </summary>
        private static UIButton Button(UICashierEOD eod, string caption)
        {
            return eod.GetChildren().OfType<UIButton>().First(b => b.Caption == caption);
        }

        /// <summary>The head tiles shown, in reading order.</summary>
        private static UIButton[] Heads(UICashierEOD eod)
        {
            // Head tiles are the visible 54 by 54 buttons. Sorting by Y and then by X sets their
            // indices in reading order, so index 1 is the second tile shown.
            return eod.GetChildren().OfType<UIButton>().Where(b => b.Visible && b.Size == new Vector2(54, 54))
                .OrderBy(b => b.Position.Y).ThenBy(b => b.Position.X).ToArray();
        }

        [Fact]
        public void AWorkerHiredFromThePanelWorksInTheNewLookAndLeavesWhenRemoved()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var laptop = Obj(vm, Laptop);
                Pie(g, laptop, "Cashier");
                var eod = Assert.IsType<UICashierEOD>(g.Screen.LotControl.EODs.ActiveEOD);
                g.Click(Heads(eod)[1]);
                g.Click(Button(eod, "Accept"));
                // Accept closes the panel as well as making the hire.
                Assert.Null(g.Screen.LotControl.EODs.ActiveEOD);
                // The laptop's cashier was a woman of the medium skin; she is now the second woman's head.
                Assert.True(Until(g, () => Worker(vm, laptop)?.HeadOutfit?.ID == PellenorStaff.FemaleHeads[1]));
                // The skin tone stays the same; only the head changed.
                Assert.Equal(CYVEFEN.Vitaboy.AppearanceType.Medium, Worker(vm, laptop).SkinTone);

                Pie(g, laptop, "Cashier");
                eod = Assert.IsType<UICashierEOD>(g.Screen.LotControl.EODs.ActiveEOD);
                g.Click(Button(eod, "Remove"));
                // Waits until the worker is gone and the post no longer holds a stored look.
                Assert.True(Until(g, () => Worker(vm, laptop) == null && !PellenorStaff.HasLook(laptop)));
                // Sixty more ticks check that no worker is spawned again once the look is cleared.
                for (int i = 0; i < 60; i++) vm.Tick();
                Assert.Null(Worker(vm, laptop));
            }
        }

        [Fact]
        public void AChefsTablePickedOnATableIsTheOneHisStoveServes()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var stove = Obj(vm, Stove);
                var buffet = Obj(vm, Buffet);
                // The stove must not already serve the buffet, or the wait below would pass
                // without the pie entry doing anything.
                Assert.NotSame(buffet, PellenorChef.Surface(vm, stove));
                Pie(g, buffet, "Chef's table: Carlos");
                // Polls until the stove's serving surface is the buffet the entry was picked on.
                Assert.True(Until(g, () => PellenorChef.Surface(vm, stove) == buffet));
            }
        }

        [Fact]
        public void ThePanelsHeadTilesAndPreviewAreCutFromTheFiguresRender()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                Pie(g, Obj(vm, Laptop), "Cashier");
                // Two renders a frame: the preview and the first head, then the next heads.
                for (int i = 0; i < 6; i++) g.Frame();
                // Reads the laptop's stored look so the expected renders use the same body and
                // skin indices as the panel.
                var look = PellenorStaff.Read(Obj(vm, Laptop));
                ulong body = PellenorStaff.FemaleBodies[look.Body];
                var head = PellenorHeadRender.Get(PellenorStaff.FemaleHeads[1], body, look.Skin);
                Assert.NotNull(head);
                Assert.Equal(new Point(96, 96), new Point(head.Width, head.Height));
                var px = new Color[96 * 96];
                head.GetData(px);
                // A round-cornered square with the face in the middle, in the skin's colour, shaded.
                Assert.Equal(0, px[0].A);
                var mid = px[48 * 96 + 48];
                var skin = CYVEFEN.Vitaboy.SkinColours.Of((CYVEFEN.Vitaboy.AppearanceType)look.Skin);
                // This compares hue rather than brightness. R times skin.G minus G times skin.R is
                // near zero when the centre pixel has the skin's red-to-green ratio, so shading
                // that scales both channels still passes. For example, mid (200,150) against skin
                // (240,180) gives 36000 minus 36000, which is 0, within the tolerance of 10200.
                Assert.True(mid.A == 255 && Math.Abs(mid.R * skin.G - mid.G * skin.R) < 255 * 40, mid + " vs " + skin);
                // The whole-figure preview uses the post's current head and is twice as tall as a
                // tile, at 96 by 192.
                var whole = PellenorHeadRender.GetWhole(PellenorStaff.FemaleHeads[look.Head], body, look.Skin);
                Assert.Equal(new Point(96, 192), new Point(whole.Width, whole.Height));
                g.Screen.LotControl.EODs.CloseEOD();
            }
        }

        [Fact]
        public void ANonAdminsHiringChangesNothing()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var laptop = Obj(vm, Laptop);
                // Waits for the shipped worker to spawn so that her head can be compared
                // afterwards.
                Assert.True(Until(g, () => Worker(vm, laptop) != null));
                var before = laptop.GetAttribute(PellenorStaff.SlotA(laptop));
                ((VMAvatar)g.Screen.LotControl.ActiveEntity).AvatarState.Permissions = VMTSOAvatarPermissions.Visitor;
                Pie(g, laptop, "Cashier");
                var eod = Assert.IsType<UICashierEOD>(g.Screen.LotControl.EODs.ActiveEOD);
                g.Click(Heads(eod)[2]);
                g.Click(Button(eod, "Accept"));
                for (int i = 0; i < 60; i++) vm.Tick();
                Assert.Equal(before, laptop.GetAttribute(PellenorStaff.SlotA(laptop)));
                // The worker still wears FemaleHeads[3] after the refused hire.
                Assert.Equal(PellenorStaff.FemaleHeads[3], Worker(vm, laptop).HeadOutfit.ID);
            }
        }

        [Fact]
        public void OffACommunityLotAPostOffersNoHiring()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                // The community-lot flag is cleared before any frame runs, so the pie menu is
                // built for an ordinary lot.
                vm.TSOState.CommunityLot = false;
                var lot = g.Screen.LotControl;
                g.Frame();
                g.Screen.ucp.SetPanel(1);
                var laptop = Obj(vm, Laptop);
                // Position is divided by 16 to turn it into tile coordinates, which TileToScreen
                // converts to the point clicked.
                g.Click(lot.World.State.TileToScreen(laptop.Position.x / 16f, laptop.Position.y / 16f, 0));
                // A null pie menu counts as an empty one, so the test passes whether no menu opens
                // or one opens without Cashier.
                Assert.DoesNotContain(lot.PieMenu?.Buttons ?? new System.Collections.Generic.List<UIButton>(), b => b.Caption == "Cashier");
                lot.ClosePie();
            }
        }
    }
}
