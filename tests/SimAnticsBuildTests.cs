/*
 * Sends buy, inventory, roof, row-link and interaction commands as the player, against a VM
 * started from the game's content folder with a VMTSOGlobalLinkStub as its city link. Run hooks
 * VMNetCommandBodyAbstract.PellenorAfter around a single SendCommand and Tick. A test therefore
 * sees the command as it executed, with the IDs it filled in, and sees null when a buy is refused.
 * Each test makes its own VM and link, and the charge and inventory checks read the budget and
 * inventory back through them.
 */
using System;
using System.Linq;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Xunit;

namespace CYVEFEN.Tests
{
    /// <summary>Buy and build mode's commands, sent as the player through the VM's command driver, on the lot the game starts.</summary>
    public class SimAnticsBuildTests
    {
        /// <summary>
        /// The GUID of the flower object that Buy places in these tests.
        /// </summary>
        private const uint Flowers = 0x464C5752;
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets a fresh stub with its
        /// own budget and inventory.
        /// </summary>
        private VMTSOGlobalLinkStub Link = new VMTSOGlobalLinkStub();

        private VM Start()
        {
            return CoreGameScreen.StartLot(CoreGameScreen.ContentFolder, Link);
        }

        private static VMAvatar Player(VM vm)
        {
            return vm.GetAvatarByPersist(vm.MyUID);
        }

        /// <summary>Sends a command as the player and runs one tick; the executed copy of it, or null.</summary>
        private static T Run<T>(VM vm, T cmd) where T : VMNetCommandBodyAbstract
        {
            T seen = null;
            // Matches only this VM and this command type, since the event is static and shared. If
            // several calls match, the last one is kept.
            Action<VM, VMNetCommandBodyAbstract, bool> hook = (v, c, ok) => { if (v == vm && c is T) seen = (T)c; };
            VMNetCommandBodyAbstract.PellenorAfter += hook;
            try
            {
                vm.SendCommand(cmd);
                vm.Tick();
            }
            finally
            {
                // Removed in finally so a throwing tick doesn't leave the static handler attached
                // for later tests.
                VMNetCommandBodyAbstract.PellenorAfter -= hook;
            }
            return seen;
        }

        private static VMNetBuyObjectCmd Buy(uint guid, int tileX, int tileY)
        {
            // Turns tile coordinates into fine units of 16 per tile, plus 8 for the tile's centre;
            // tile 16 becomes 16*16+8 = 264.
            return new VMNetBuyObjectCmd { GUID = guid, x = (short)(tileX * 16 + 8), y = (short)(tileY * 16 + 8), level = 1, dir = Direction.NORTH };
        }

        [Fact]
        public void ABuyPlacesTheObjectAndChargesItsPrice()
        {
            var vm = Start();
            var me = Player(vm);
            var done = Run(vm, Buy(Flowers, 16, 12));
            var made = vm.GetObjectById(done.PellenorCreatedID);
            Assert.Equal(Flowers, made.Object.OBJ.GUID);
            Assert.Equal(LotTilePos.FromBigTile(16, 12, 1), made.Position);
            // The new object belongs to the buyer. The budget check below is 5000 - 120 = 4880.
            Assert.Equal(me.PersistID, ((VMTSOObjectState)made.PlatformState).OwnerID);
            // The catalogue's $120 went to the city, and the city gave the object its persist id.
            Assert.Equal(5000u - 120, me.TSOState.Budget.Value);
            Assert.NotEqual(0u, made.PersistID);
        }

        [Fact]
        public void SentToInventoryAndPlacedBackItIsTheSameObject()
        {
            var vm = Start();
            var bought = vm.GetObjectById(Run(vm, Buy(Flowers, 16, 12)).PellenorCreatedID);
            ((VMTSOObjectState)bought.PlatformState).UpgradeLevel = 2;
            // The upgrade level set just above is checked after the round trip, to show per-object
            // state survives inventory.
            uint pid = bought.PersistID;
            Assert.True(Run(vm, new VMNetSendToInventoryCmd { ObjectPID = pid }).Success);
            Assert.True(bought.Dead);
            // Sending to inventory kills the lot object and lists it in the VM's inventory under
            // the same persist ID.
            Assert.Contains(vm.MyInventory, i => i.ObjectPID == pid);

            var placed = Run(vm, new VMNetPlaceInventoryCmd { ObjectPID = pid, x = 20 * 16 + 8, y = 3 * 16 + 8, level = 1, dir = Direction.EAST });
            var back = vm.GetObjectById(placed.CreatedBaseID);
            Assert.Equal(pid, back.PersistID);
            Assert.Equal(Flowers, back.Object.OBJ.GUID);
            Assert.Equal(2, ((VMTSOObjectState)back.PlatformState).UpgradeLevel);
            // The initial price comes back as the catalogue's 120, not zero.
            Assert.Equal(120, back.MultitileGroup.InitialPrice);
            Assert.Equal(LotTilePos.FromBigTile(20, 3, 1), back.Position);
            Assert.DoesNotContain(vm.MyInventory, i => i.ObjectPID == pid);
            // The placed object is gone from both the VM's inventory and the link's store for this
            // avatar.
            Assert.DoesNotContain(Link.Inventory[vm.MyUID], i => i.ObjectPID == pid);
        }

        [Fact]
        public void TheRoofCommandSetsStyleAndPitch()
        {
            var vm = Start();
            Run(vm, new VMNetSetRoofCmd { Style = 3, Pitch = 0.75f });
            Assert.Equal(3u, vm.Context.Architecture.RoofStyle);
            Assert.Equal(0.75f, vm.Context.Architecture.RoofPitch);
        }

        [Fact]
        public void ARowLinkGivesTheBoxesTheirMasksAndPieces()
        {
            var vm = Start();
            // A bare planter box definition with only its GUID and label; both boxes are created
            // from it.
            var box = new GameObject { GUID = 875276373u, OBJ = new OBJD { GUID = 875276373u, ChunkLabel = "Planter Box" } };
            // An L of two row edges: a box on the corner (16, 14) and one halfway along the edge west of it.
            var corner = vm.Context.CreateObjectInstance(box, new LotTilePos(256, 224, 1), Direction.NORTH, false).BaseObject;
            // 256 = 16*16 and 224 = 14*16 put the corner on tile (16, 14); 248 = 15.5*16 is half a
            // tile west of it.
            var end = vm.Context.CreateObjectInstance(box, new LotTilePos(248, 224, 1), Direction.NORTH, false).BaseObject;
            var link = new VMNetPellenorRowLinkCmd { Level = 1 };
            link.X.AddRange(new short[] { 256, 248 });
            link.Y.AddRange(new short[] { 224, 224 });
            // 0x100|16|64 = 0x150 and 0x100|4 = 0x104, the values read back from attribute 20
            // below.
            link.Mask.AddRange(new short[] { 0x100 | 16 | 64, 0x100 | 4 });
            Run(vm, link);
            Assert.Equal(0x150, corner.GetAttribute(20));
            Assert.Equal(0x104, end.GetAttribute(20));
            // Two sides at right angles make a corner piece; one side an end piece turned toward it.
            Assert.Equal(2, corner.GetValue(VMStackObjectVariable.Graphic));
            // The end box shows graphic 0 and is turned east, toward the corner it joins.
            Assert.Equal(0, end.GetValue(VMStackObjectVariable.Graphic));
            Assert.Equal(Direction.EAST, end.Direction);
        }

        [Fact]
        public void AnInteractionCommandQueuesThePickedPieEntry()
        {
            var vm = Start();
            var me = Player(vm);
            var fridge = vm.Entities.First(e => e.Object?.OBJ?.GUID == 0x46524447);
            var pick = VMPieMenu.Build(vm, fridge, me).First(p => p.Name == "Have A Snack");
            // A non-null result means the command executed rather than being refused.
            Assert.True(Run(vm, new VMNetInteractionCmd { ObjectID = fridge.ObjectID, Interaction = pick.ID }) != null);
            Assert.Contains(me.Thread.Queue, a => a.Callee == fridge && a.Name == "Have A Snack");
        }

        [Fact]
        public void ABuyIsRefusedWithoutRightsOnALockedLotAndOverBudget()
        {
            var vm = Start();
            var me = Player(vm);
            Action<Action, Action> refused = (set, undo) =>
            {
                set();
                // Each case applies a condition, expects the buy to be refused and counted once as
                // unverified with the flower count still one, then undoes the condition before the
                // next case.
                int unverified = vm.Driver.Unverified;
                Assert.Null(Run(vm, Buy(Flowers, 16, 12)));
                // A refused command raises the driver's Unverified count by exactly one.
                Assert.Equal(unverified + 1, vm.Driver.Unverified);
                Assert.Single(vm.Entities, e => e.Object?.OBJ?.GUID == Flowers);
                undo();
            };
            refused(() => me.AvatarState.Permissions = VMTSOAvatarPermissions.Visitor, () => me.AvatarState.Permissions = VMTSOAvatarPermissions.Admin);
            refused(() => vm.TSOState.Bills.RepoActive = true, () => vm.TSOState.Bills.RepoActive = false);
            // Spending 4900 of 5000 leaves 100, under the 120 price. Nothing is undone, so the
            // check below sees 100.
            refused(() => Link.PerformTransaction(vm, false, me.PersistID, VMTSOGlobalLinkStub.Bank, 4900, null), () => { });
            // Still 100 after three refused buys, so none of them charged anything.
            Assert.Equal(100u, me.TSOState.Budget.Value);
        }
    }
}
