/*
 * Works the sim page, the profession picker, the makeover chair's mirror and the bar's people
 * panel through clicks. Results are checked in person data, budgets and outfits on the player's
 * avatar. Dialogs are found one level inside the screen's top-level containers, and CloseDialogs
 * removes them in finally so none stays open for the next test. The profession tests set the two
 * profession slots and the budget directly, then go through Pick and the keep-or-start-over alert.
 * The makeover tests sit the player down through the chair's pie entry and stand up by cancelling
 * the seated action.
 */
using System.Linq;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Client.UI.Panels.EODs;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Xunit;
using static CYVEFEN.Tests.GameHarness;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// Professions from the sim page, the makeover chair's mirror and the people list, on the screen the game starts.
    /// </summary>
    [Collection("Game")]
    public class PeopleTests
    {
        /// <summary>
        /// GUID of the makeover chair.
        /// </summary>
        private const uint Chair = 0x4D4B4F56;
        /// <summary>Person data of the first profession's customer count (PellenorProfession: 121..129).</summary>
        private const int Customers1 = 121;

        private static T Dialog<T>(GameHarness g) where T : UIElement
        {
            // Looks only among the children of the screen's top-level containers. LastOrDefault
            // returns the one added last, so an alert opened over another alert is the one found.
            return g.Screen.GetChildren().OfType<UIContainer>().SelectMany(c => c.GetChildren()).OfType<T>().LastOrDefault();
        }

        private static VMAvatar Me(GameHarness g)
        {
            // The player's avatar, found by the VM's own persist ID.
            return g.Screen.vm.GetAvatarByPersist(g.Screen.vm.MyUID);
        }

        private static void Ticks(GameHarness g, int n)
        {
            // Ticks the VM n times without drawing, so commands sent by a click are run before the
            // asserts.
            for (int i = 0; i < n; i++) g.Screen.vm.Tick();
        }

        /// <summary>Opens one's own page and the picker of the first profession row, and picks profession p.</summary>
        private static void Pick(GameHarness g, int p)
        {
            g.Screen.Controller.ShowPersonPage(g.Screen.vm.MyUID);
            g.Step();
            var page = Dialog<PellenorSimPage>(g);
            // The first button in the page's professions is taken as the first row's picker
            // button.
            g.Click(page.Professions.GetChildren().OfType<UIButton>().First());
            var picker = Dialog<UIPellenorProfessionDialog>(g);
            Assert.NotNull(picker);
            // The tooltip must start with the profession's name followed by a space, so a name
            // can't match a longer name that begins with it.
            g.Click(picker.GetChildren().OfType<UIButton>().First(b => b.Tooltip != null && b.Tooltip.StartsWith(PellenorProfession.Names[p] + " ")));
        }

        private static void CloseDialogs(GameHarness g)
        {
            // The dialogs are copied with ToList before removal, so the loop doesn't enumerate
            // children it is changing.
            foreach (var d in g.Screen.GetChildren().OfType<UIContainer>().SelectMany(c => c.GetChildren()).OfType<UIDialog>().ToList())
                UIScreen.RemoveDialog(d);
        }

        [Fact]
        public void ThePageOfASimElsewhereIsTitledWithTheNameTheCityGives()
        {
            using (var g = new GameHarness())
            {
                try
                {
                    // Jules lives in the city (content/city/avatars.txt), not on this lot.
                    g.Screen.Controller.ShowPersonPage(1003);
                    var page = Dialog<PellenorSimPage>(g);
                    // The caption is polled with Until, since the name for sim 1003 has to come
                    // from the city after the page opens.
                    Assert.Equal("Jules", Until(g, () => page.Caption == "Jules" ? page.Caption : null));
                }
                finally
                {
                    CloseDialogs(g);
                }
            }
        }

        [Fact]
        public void AProfessionIsChangedOnTheSimPageKeepingItsProgressOrStartingOver()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var me = Me(g);
                try
                {
                    // Slot 1 gets profession 0 and slot 0 gets profession 1, with 30 customers
                    // recorded for profession 1; a keep must carry that count over.
                    PellenorProfession.SetProfession(me, 1, 0, false);
                    PellenorProfession.SetProfession(me, 0, 1, false);
                    me.SetPersonData((VMPersonDataVariable)Customers1, 30);
                    // The bank pays the player one profession price first so a keep is affordable;
                    // budget is read after that payment.
                    vm.GlobalLink.PerformTransaction(vm, false, VMTSOGlobalLinkStub.Bank, me.PersistID, PellenorProfession.Price(vm), null);
                    uint budget = me.TSOState.Budget.Value;

                    // Keeping: the alert's OK pays the price and the old customers stay.
                    Pick(g, 2);
                    // Button 0 of the alert keeps progress and pays the price; button 1, used
                    // below, starts over for free.
                    g.Click(Dialog<UIAlert>(g).ButtonElements[0]);
                    Ticks(g, 2);
                    Assert.Equal(2, PellenorProfession.Get(me, 0));
                    // Customers(me, 1) reads the person data at Customers1 = 121, set to 30 above.
                    Assert.Equal(30, PellenorProfession.Customers(me, 1));
                    Assert.Equal(budget - (uint)PellenorProfession.Price(vm), me.TSOState.Budget.Value);
                    Assert.Null(Dialog<UIPellenorProfessionDialog>(g));

                    // Starting over: free, and the customers of the one left go.
                    me.SetPersonData((VMPersonDataVariable)(Customers1 + 1), 5);
                    Pick(g, 3);
                    var alert = Dialog<UIAlert>(g);
                    g.Click(alert.ButtonElements[1]);
                    Ticks(g, 2);
                    Assert.Equal(3, PellenorProfession.Get(me, 0));
                    Assert.Equal(0, PellenorProfession.Customers(me, 2));
                    // The budget is unchanged from after the keep, budget − price, since starting
                    // over costs nothing.
                    Assert.Equal(budget - (uint)PellenorProfession.Price(vm), me.TSOState.Budget.Value);
                }
                finally
                {
                    CloseDialogs(g);
                }
            }
        }

        [Fact]
        public void KeepingWithoutTheMoneyOrTakingOneProfessionTwiceIsRefused()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var me = Me(g);
                try
                {
                    // Slot 0 holds profession 1 with 30 customers and slot 1 holds profession 4,
                    // which slot 0 then tries to take.
                    PellenorProfession.SetProfession(me, 0, 1, false);
                    PellenorProfession.SetProfession(me, 1, 4, false);
                    me.SetPersonData((VMPersonDataVariable)Customers1, 30);
                    uint all = me.TSOState.Budget.Value;
                    // Every dollar goes to the bank, so a keep can't be paid for.
                    if (all > 0) vm.GlobalLink.PerformTransaction(vm, false, me.PersistID, VMTSOGlobalLinkStub.Bank, (int)all, null);

                    // The picker says so and sends nothing; the VM refuses a keep it can't charge for.
                    Pick(g, 2);
                    g.Click(Dialog<UIAlert>(g).ButtonElements[0]);
                    // The alert asking for money is the last dialog added, and the picker stays
                    // open under it.
                    Assert.StartsWith("You need", Dialog<UIAlert>(g).GetChildren().OfType<UILabel>().First().Caption);
                    Assert.NotNull(Dialog<UIPellenorProfessionDialog>(g));
                    // The same keep, sent straight to the VM without the picker's check, must be
                    // refused as well.
                    vm.SendCommand(new VMNetPellenorProfessionCmd { Slot = 0, Profession = 2, Keep = true });
                    // The other slot's profession can't be taken again.
                    vm.SendCommand(new VMNetPellenorProfessionCmd { Slot = 0, Profession = 4, Keep = false });
                    Ticks(g, 2);
                    // After two ticks neither command has taken effect: slot 0 still holds
                    // profession 1 with its 30 customers.
                    Assert.Equal(1, PellenorProfession.Get(me, 0));
                    Assert.Equal(30, PellenorProfession.Customers(me, 1));
                }
                finally
                {
                    CloseDialogs(g);
                    // The budget is refilled to 5000 only when it is still empty, so a run that
                    // never drained it gets no extra money.
                    if (me.TSOState.Budget.Value == 0) vm.GlobalLink.PerformTransaction(vm, false, VMTSOGlobalLinkStub.Bank, me.PersistID, 5000, null);
                }
            }
        }

        /// <summary>The player sits in the makeover chair, through its pie entry.</summary>
        private static VMEntity Sit(GameHarness g)
        {
            var vm = g.Screen.vm;
            // Dead entities are skipped, so only a live chair is picked.
            var chair = vm.Entities.First(e => !e.Dead && e.Object?.OBJ?.GUID == Chair);
            g.Frame();
            // Panel 1 is the mode where clicking an object opens its pie menu.
            g.Screen.ucp.SetPanel(1);
            g.Click(Drawn(g, chair));
            var pie = g.Screen.LotControl.PieMenu;
            g.Click(pie.Buttons.First(b => b.Caption == "Sit"));
            // Two VM ticks run the Sit action, and a step lets the mirror appear.
            Ticks(g, 2);
            g.Step();
            return chair;
        }

        private static void StandUp(GameHarness g)
        {
            var me = Me(g);
            // Cancelling the active action stands the sim up; the ticks and the step let the chair
            // and the mirror react.
            me.Thread.CancelAction(me.Thread.ActiveAction.UID);
            Ticks(g, 2);
            g.Step();
        }

        [Fact]
        public void TheMirrorOpensInTheMakeoverChairAndLeavingPutsTheOldLookBack()
        {
            using (var g = new GameHarness())
            {
                var me = Me(g);
                var head = me.HeadOutfit;
                var eods = g.Screen.LotControl.EODs;
                var chair = Sit(g);
                // ChairOf gives the seated sim's chair, and null once the sim has stood up.
                Assert.Same(chair, VMNetPellenorMakeoverCmd.ChairOf(me));
                var mirror = Assert.IsType<UIMakeoverEOD>(eods.ActiveEOD);
                // The mirror tries a look on the sim.
                g.Click(mirror.GetChildren().OfType<UIButton>().First(b => b.Tooltip == "Woman"));
                // Gender 1 is the woman look being tried on. Standing up without "Done" must put
                // gender back to 0 and restore the same head outfit object, checked with
                // Assert.Same.
                Assert.Equal(1, me.GetPersonData(VMPersonDataVariable.Gender));
                StandUp(g);
                Assert.Null(VMNetPellenorMakeoverCmd.ChairOf(me));
                Assert.Null(eods.ActiveEOD);
                Assert.Equal(0, me.GetPersonData(VMPersonDataVariable.Gender));
                Assert.Same(head, me.HeadOutfit);
            }
        }

        [Fact]
        public void ALookTakenInTheMirrorStaysAndClosesIt()
        {
            using (var g = new GameHarness())
            {
                var me = Me(g);
                var eods = g.Screen.LotControl.EODs;
                Sit(g);
                var mirror = (UIMakeoverEOD)eods.ActiveEOD;
                g.Click(mirror.GetChildren().OfType<UIButton>().First(b => b.Tooltip == "Woman"));
                // "Done" keeps the look; after a tick and two steps the mirror must be shut and
                // the staff's line shown as a label.
                g.Click(mirror.GetChildren().OfType<UIButton>().First(b => b.Caption == "Done"));
                Ticks(g, 1);
                g.Step();
                g.Step();
                Assert.Null(eods.ActiveEOD);
                Assert.Contains(g.Screen.GetChildren().OfType<UILabel>(), l => l.Caption == "There you go. Looking sharp!");
                // Still seated, the mirror stays shut; standing up keeps the new look.
                g.Step();
                Assert.Null(eods.ActiveEOD);
                StandUp(g);
                // The kept look gives the first female head, PellenorStaff.FemaleHeads[0].
                Assert.Equal(1, me.GetPersonData(VMPersonDataVariable.Gender));
                Assert.Equal(PellenorStaff.FemaleHeads[0], me.HeadOutfit.ID);
            }
        }

        [Fact]
        public void AMakeoverIsRefusedToASimNotInTheChair()
        {
            using (var g = new GameHarness())
            {
                var vm = g.Screen.vm;
                var me = Me(g);
                var look = new PellenorStaff.Look { Female = true };
                // The look is encoded in two parts and sent while the player sits in no chair, so
                // gender must stay 0.
                vm.SendCommand(new VMNetPellenorMakeoverCmd { LookA = PellenorStaff.EncodeA(look), LookB = PellenorStaff.EncodeB(look) });
                Ticks(g, 2);
                Assert.Equal(0, me.GetPersonData(VMPersonDataVariable.Gender));
            }
        }

        [Fact]
        public void TheStatusTrayShowsALostConnectionsReconnectAttempt()
        {
            using (var g = new GameHarness())
            {
                var tray = g.Screen.NetStatusTray;
                try
                {
                    g.Step();
                    Assert.False(tray.DCLabel.Visible);
                    // One reconnect attempt is enough for the tray's label to show, with the try
                    // number in its caption.
                    CYVEFENFacade.NetStatus.LotReconnectAttempt = 1;
                    g.Step();
                    Assert.True(tray.DCLabel.Visible);
                    Assert.Equal("Reconnecting to the lot (try 1)", tray.DCLabel.Caption);
                }
                finally
                {
                    // The attempt count is reset so the tray's label stays hidden in later tests.
                    CYVEFENFacade.NetStatus.LotReconnectAttempt = 0;
                }
            }
        }

        [Fact]
        public void TheBarsPeopleButtonListsTheSimsHereAndARowOpensTheSimsPage()
        {
            using (var g = new GameHarness())
            {
                try
                {
                    Ticks(g, 30);
                    g.Step();
                    Rectangle side;
                    Assert.True(PellenorUI.FrameUnion("ucp", new[] { "side" }, out side));
                    // Point 3 + 14 across the side frame is the people button.
                    g.ClickUI(new Vector2(side.X + 3 + 14, side.Y + 19));
                    g.Step();
                    var panel = g.Screen.PeoplePanel;
                    Assert.True(panel.Visible);
                    var here = panel.Here();
                    Assert.True(here.Count > 1);
                    // The list must have one row for each sim Here() returns, and more than one
                    // sim must be here.
                    Assert.Equal(here.Count, panel.List.Count);
                    // The sims who live here wear the lot file's looks, so each has a portrait.
                    var residents = here.Where(a => a.PersistID != 0).ToList();
                    // Up to 20 frames are drawn until each resident, a sim with a nonzero
                    // PersistID, has a head portrait.
                    for (int i = 0; i < 20 && residents.Any(a => PellenorHeadRender.Get(a) == null); i++) g.Frame();
                    Assert.All(residents, a => Assert.NotNull(PellenorHeadRender.Get(a)));
                    g.Step();
                    // The player's own row is the first.
                    // The rows are made again when the city's answer about the sims comes in: the row shown is clicked.
                    for (int i = 0; i < 10 && Dialog<PellenorSimPage>(g) == null; i++) g.Click(panel.List.GetChildren().OfType<UIButton>().First());
                    // The page opened from the first row must be the player's own, matched against
                    // MyUID.
                    Assert.Equal(g.Screen.vm.MyUID, Dialog<PellenorSimPage>(g).AvatarId);
                }
                finally
                {
                    // The people panel's open flag is cleared so the panel starts shut in other
                    // tests.
                    PellenorUI.PeopleOpen = false;
                    CloseDialogs(g);
                }
            }
        }
    }
}
