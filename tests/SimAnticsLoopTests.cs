/*
 * Ticks a VM started from the game's content folder to reach code that its own loop runs. The
 * tests cover weekly bills and the lot lock, held-off skill decay, motive boosts, customers
 * credited while away, objects carried on a moved surface, architecture undo and redo, a refused
 * wall, plant edges cleared on load, and boosts kept through an avatar save. Minutes converts game
 * minutes into ticks with the clock's TicksPerMinute, so the timed checks are written in game
 * minutes. The bill test swaps the static bill-rules path for a temporary file and restores it in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Xunit;

namespace CYVEFEN.Tests
{
    /// <summary>The hooks the VM's own loop reaches, on the lot the game starts.</summary>
    public class SimAnticsLoopTests
    {
        private VMTSOGlobalLinkStub Link = new VMTSOGlobalLinkStub();

        private VM Start()
        {
            return CoreGameScreen.StartLot(CoreGameScreen.ContentFolder, Link);
        }

        private static VMAvatar Player(VM vm)
        {
            return vm.GetAvatarByPersist(vm.MyUID);
        }

        /// <summary>
        /// Returns the first entity whose definition has this GUID; First throws if the lot has
        /// none.
        /// </summary>
        private static VMEntity ByGuid(VM vm, uint guid)
        {
            return vm.Entities.First(e => e.Object?.OBJ?.GUID == guid);
        }

        /// <summary>
        /// Runs n * TicksPerMinute ticks. Minutes(vm, 61) runs one minute past the 60-minute week
        /// set below.
        /// </summary>
        private static void Minutes(VM vm, int n)
        {
            for (int i = 0; i < n * vm.Context.Clock.TicksPerMinute; i++) vm.Tick();
        }

        [Fact]
        public void BillsFallDueAfterGameMinutesAndLockTheLot()
        {
            var vm = Start();
            var me = Player(vm);
            // The lot is set as a non-community lot with its own ID before any bills are run.
            vm.TSOState.CommunityLot = false;
            vm.TSOState.LotID = 0x4C0C4;
            var fridge = ByGuid(vm, 0x46524447);
            fridge.PersistID = 77;
            var rules = Path.Combine(Path.GetTempPath(), "h6-bills-" + Guid.NewGuid() + ".txt");
            // One-line rules: a 60-minute week, the fridge's weekly figure, one miss allowed and a
            // weekly cap of 0.
            File.WriteAllText(rules, "week.minutes = 60\nfridge.week = 10080\nmisses = 1\ncap.per.week = 0\n");
            // Path is static, so the previous value is kept and put back in finally.
            var was = PellenorBillRules.Path;
            PellenorBillRules.Path = rules;
            try
            {
                // A week of 60 game minutes with the fridge running bills $1 a minute, shared by the player and the roommate.
                Minutes(vm, 61);
                // 60 minutes at $1 is $60, split two ways, so each owes 30. A single unpaid week
                // does not lock the lot yet.
                Assert.Equal(30, PellenorLedger.Get(me.PersistID).Due);
                Assert.False(PellenorBills.Locked(vm));
                // The next week's bill on the unpaid one is a miss, and the Repo Man comes.
                Minutes(vm, 61);
                Assert.True(PellenorBills.Locked(vm));
                // Moving an object is a command the locked lot has to refuse, which the Unverified
                // count shows.
                vm.SendCommand(new VMNetMoveObjectCmd { ObjectID = fridge.ObjectID, x = 12 * 16 + 8, y = 3 * 16 + 8, level = 1, dir = Direction.SOUTH });
                int refused = vm.Driver.Unverified;
                vm.Tick();
                Assert.Equal(refused + 1, vm.Driver.Unverified);
            }
            finally
            {
                PellenorBillRules.Path = was;
                File.Delete(rules);
            }
        }

        [Fact]
        public void SkillDecayIsHeldOffAfterTraining()
        {
            var vm = Start();
            var me = Player(vm);
            // Sets tuning entry 31 of the "pellenor" table to 2, which the existing comment below
            // calls two seconds of rest.
            vm.Tuning.SetTuning("pellenor", 0, 31, 2f);
            me.SetPersonData(VMPersonDataVariable.MechanicalSkill, 500);
            // The caller carries DegradeGUID, so Keep sees the frame as coming from skill decay.
            var degrade = new VMGameObject(new GameObject { OBJ = new OBJD { GUID = PellenorSkillRest.DegradeGUID } });
            var frame = new VMStackFrame { VM = vm, Caller = degrade, Thread = me.Thread };
            // Training starts the hold. Keep returning true means the drop from 500 to 499 is held
            // off.
            PellenorSkillRest.Trained(me, (int)VMPersonDataVariable.MechanicalSkill, vm);
            Assert.True(PellenorSkillRest.Keep(frame, me, (int)VMPersonDataVariable.MechanicalSkill, 499));
            // Two seconds of rest are 60 units, one each 60 ticks.
            for (int i = 0; i < 60 * 60; i++) vm.Tick();
            // 60 * 60 = 3600 ticks give 60 units, one each 60 ticks, and after that the drop is
            // allowed.
            Assert.False(PellenorSkillRest.Keep(frame, me, (int)VMPersonDataVariable.MechanicalSkill, 499));
        }

        [Fact]
        public void ABoostSlowsMotiveDecay()
        {
            var vm = Start();
            var me = Player(vm);
            // Hunger gets no boost and shows the normal rate of decay.
            me.SetMotiveData(VMMotive.Hunger, 50);
            // Fed to a full need, the fun boost turns into a timer on the next tick.
            PellenorBoost.Feed(vm, me, PellenorBoost.NeedFun, PellenorBoost.Dance, 0, 60);
            me.SetMotiveData(VMMotive.Fun, 100);
            vm.Tick();
            Assert.Equal(PellenorBoost.ModeTimer, PellenorBoost.Mode(me, PellenorBoost.NeedFun));
            // Over 8 minutes hunger falls by 8, from 50 to 42. Fun, under the timer boost, falls a
            // quarter of that: 2, from 100 to 98.
            Minutes(vm, 8);
            Assert.Equal(42, me.GetMotiveData(VMMotive.Hunger));
            // A timer boost lets 25% of the decay through by default.
            Assert.Equal(98, me.GetMotiveData(VMMotive.Fun));
        }

        [Fact]
        public void CustomersServedWhileAwayAreCreditedOnTheLot()
        {
            var vm = Start();
            // The credit goes to persist ID 4242 before any avatar with that ID is on the lot.
            PellenorProfession.CreditCustomer(vm, 4242, Player(vm), 1);
            // The chef is created after the credit and only then given ID 4242 and a profession.
            var chef = (VMAvatar)vm.Context.CreateObjectInstance(VMAvatar.TEMPLATE_PERSON, LotTilePos.FromBigTile(2, 2, 1), Direction.NORTH).BaseObject;
            chef.PersistID = 4242;
            PellenorProfession.SetProfession(chef, 0, 1, false);
            chef.SetPersonData(VMPersonDataVariable.CookingSkill, 2000);
            // One game minute of ticks lets the earlier credit reach the chef.
            Minutes(vm, 1);
            Assert.Equal(1, PellenorProfession.Customers(chef, 1));
        }

        [Fact]
        public void MovingASurfaceCarriesWhatStandsOnIt()
        {
            var vm = Start();
            var table = ByGuid(vm, 0x53455256);
            // The table's height entry and the plate's lift are both 30, which is what makes the
            // plate count as standing on the table.
            VMContext.PellenorHeights[0x53455256] = 30;
            var plate = vm.Context.CreateObjectInstance(new GameObject { OBJ = new OBJD { GUID = 0x504C4154, ChunkLabel = "Plate" } },
                LotTilePos.OUT_OF_WORLD, Direction.NORTH, false).BaseObject;
            // The plate is placed 4 fine units east of the table's position, using the
            // PellenorFree flag.
            plate.SetPosition(new LotTilePos((short)(table.Position.x + 4), table.Position.y, 1), Direction.NORTH, vm.Context, VMPlaceRequestFlags.PellenorFree);
            plate.PellenorLift = 30;

            // The move shifts the table 32 fine units, two tiles, west and turns it east.
            vm.SendCommand(new VMNetMoveObjectCmd { ObjectID = table.ObjectID, x = (short)(table.Position.x - 32), y = table.Position.y, level = 1, dir = Direction.EAST });
            vm.Tick();
            Assert.Equal(Direction.EAST, table.Direction);
            // A quarter turn takes the plate's offset of (4, 0) to (0, 4), and turns it too.
            Assert.Equal(new LotTilePos(table.Position.x, (short)(table.Position.y + 4), 1), plate.Position);
            Assert.Equal(Direction.EAST, plate.Direction);

            // Onto another object's tile the move fails and the plate stays.
            var stove = ByGuid(vm, 0x53544F56);
            // This move aims the table at the stove's position.
            vm.SendCommand(new VMNetMoveObjectCmd { ObjectID = table.ObjectID, x = stove.Position.x, y = stove.Position.y, level = 1, dir = Direction.NORTH });
            var at = plate.Position;
            vm.Tick();
            Assert.Equal(at, plate.Position);
        }

        [Fact]
        public void AnArchitectureCommandCanBeUndoneAndRedone()
        {
            var vm = Start();
            var arch = vm.Context.Architecture;
            ushort a = vm.Context.GetRoomAt(LotTilePos.FromBigTile(5, 5, 1));
            // A solid quarter wall down the middle of column 8 of the room parts it in two.
            var commit = new VMNetArchitectureCmd();
            // Rows 2 to 12 of column 8. Each x is the tile index y * Width + 8, and x2 carries the
            // quarter-wall mask 0xF << 24.
            for (int y = 2; y < 13; y++)
                commit.Commands.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_QWALL_U, x = y * arch.Width + 8, level = 1, x2 = 0xF << 24, style = 1 });
            vm.SendCommand(commit);
            vm.Tick();
            vm.Tick();
            Assert.NotEqual(vm.Context.GetRoomAt(LotTilePos.FromBigTile(5, 5, 1)), vm.Context.GetRoomAt(LotTilePos.FromBigTile(12, 5, 1)));
            // Single() checks that the commit made exactly one undo step; its signature is what
            // undo and redo name.
            int sig = PellenorArchUndo.For(arch, vm.MyUID).Done.Single().Sig;

            // Undo removes the wall, so the two sides of the room are one room again.
            Request(vm, sig, false);
            Assert.False(arch.PellenorRefused);
            Assert.Equal(vm.Context.GetRoomAt(LotTilePos.FromBigTile(5, 5, 1)), vm.Context.GetRoomAt(LotTilePos.FromBigTile(12, 5, 1)));
            // Undone once, the step can't be undone again, only redone.
            Request(vm, sig, false);
            Assert.True(arch.PellenorRefused);
            Request(vm, sig, true);
            Assert.False(arch.PellenorRefused);
            // After the redo, the mask at row 5, column 8 (index 5 * Width + 8) is back to 0xF <<
            // 24.
            Assert.Equal(0xFu << 24, arch.PellenorQWalls[0][5 * arch.Width + 8].Mask);
        }

        /// <summary>
        /// Sends a Layer command carrying the step's signature in x, with y = 1 for redo and 0 for
        /// undo. It ticks twice, as after the commit.
        /// </summary>
        private static void Request(VM vm, int sig, bool redo)
        {
            vm.SendCommand(new VMNetArchitectureCmd { Commands = new List<VMArchitectureCommand> {
                new VMArchitectureCommand { Type = VMArchitectureCommandType.Layer, x = sig, y = redo ? 1 : 0, level = 1 } } });
            vm.Tick();
            vm.Tick();
        }

        [Fact]
        public void AWallOnAnOccupiedSegmentIsRefused()
        {
            var vm = Start();
            var arch = vm.Context.Architecture;
            var wall = arch.GetWall(3, 5, 1);
            // Marks the top-left segment of tile (3, 5) as occupied before a wall is asked for
            // there.
            wall.OccupiedWalls = WallSegments.TopLeft;
            arch.SetWall(3, 5, 1, wall);
            var cmd = new VMNetArchitectureCmd();
            cmd.Commands.Add(new VMArchitectureCommand { Type = VMArchitectureCommandType.PELLENOR_WALL, x = 5 * arch.Width + 3, level = 1 });
            vm.SendCommand(cmd);
            vm.Tick();
            Assert.True(arch.PellenorRefused);
            Assert.Equal(WallSegments.TopLeft, arch.GetWall(3, 5, 1).Segments);
            // A refused wall leaves no step to undo.
            Assert.Empty(PellenorArchUndo.For(arch, vm.MyUID).Done);
        }

        [Fact]
        public void LoadingALotClearsPlainPlantEdges()
        {
            var vm = Start();
            var arch = vm.Context.Architecture;
            // A top-left edge in the plant-fence style with nothing else on it, which LotLoaded is
            // expected to clear.
            arch.SetWall(20, 5, 1, new WallTile { Segments = WallSegments.TopLeft, TopLeftStyle = PellenorPlantFence.Style });
            vm.LotLoaded();
            Assert.Equal((WallSegments)0, arch.GetWall(20, 5, 1).Segments & WallSegments.TopLeft);
        }

        [Fact]
        public void ASavedAndLoadedAvatarKeepsItsBoosts()
        {
            var vm = Start();
            var me = Player(vm);
            PellenorBoost.Feed(vm, me, PellenorBoost.NeedSocial, PellenorBoost.Drink, 2, 60);
            // An infinite boost is saved as a timer.
            var data = PellenorBoost.Read(me);
            // The first slot of the fun need's block, at NeedFun * PerNeed, holds its mode; it is
            // set to infinite before saving.
            data[PellenorBoost.NeedFun * PellenorBoost.PerNeed] = PellenorBoost.ModeInf;
            PellenorBoost.Write(me, data);
            var saved = vm.SaveAvatar(me);

            // A fresh person out of the world receives the saved data, so nothing on it comes from
            // the original avatar.
            var back = (VMAvatar)vm.Context.CreateObjectInstance(VMAvatar.TEMPLATE_PERSON, LotTilePos.OUT_OF_WORLD, Direction.NORTH).BaseObject;
            vm.LoadAvatar(back, saved);
            Assert.Equal(me.PersistID, back.PersistID);
            Assert.Equal(PellenorBoost.ModeFed, PellenorBoost.Mode(back, PellenorBoost.NeedSocial));
            // The social boost keeps its kinds as well as its mode, and the infinite fun boost
            // comes back as a timer.
            Assert.Equal(PellenorBoost.Kinds(me, PellenorBoost.NeedSocial), PellenorBoost.Kinds(back, PellenorBoost.NeedSocial));
            Assert.Equal(PellenorBoost.ModeTimer, PellenorBoost.Mode(back, PellenorBoost.NeedFun));
        }
    }
}
