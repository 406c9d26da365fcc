/*
 * Builds a bare VM with no content, a fresh link stub and a 32 × 32 lot with two levels, and adds
 * objects made straight from OBJD records with no behaviour. The tests then send net commands or
 * call the Pellenor helpers directly and check the results. A command sent with SendCommand takes
 * effect only on a later Tick, so every test ticks before it asserts. Link is a static field that
 * NewVM replaces, so a test must read it only after its own NewVM call. Tests that depend on the
 * time of day replace Clock.Now with a lambda over a local variable.
 */
using System;
using System.Linq;
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using CYVEFEN.SimAntics.Primitives;
using Xunit;

namespace CYVEFEN.Tests
{
    public class SimAnticsTests
    {
        private static VMTSOGlobalLinkStub Link;

        private static VM NewVM(uint me, bool community = false)
        {
            // Replaces the shared stub, so budgets and tokens start empty for each VM.
            Link = new VMTSOGlobalLinkStub();
            var vm = new VM(null, null) { MyUID = me, GlobalLink = Link };
            // The architecture must be set before any object is placed. It is 32 × 32 tiles with 2
            // levels.
            vm.Context.Architecture = new VMArchitecture(32, 32, 2, vm.Context);
            vm.TSOState.CommunityLot = community;
            return vm;
        }

        /// <summary>
        /// The GUID comes from string.GetHashCode, which on .NET Core changes from process to
        /// process. GUIDs are stable within a run but not across runs, and two names with the same
        /// hash would share a GUID. The IffFile holds only the file name, for lookups by name.
        /// </summary>
        private static VMEntity Obj(VM vm, string file, int x, int y, OBJfFunctionEntry[] entries = null)
        {
            var obj = new GameObject
            {
                GUID = (uint)file.GetHashCode(),
                OBJ = new OBJD { GUID = (uint)file.GetHashCode(), ChunkLabel = file, EntryPoints = entries ?? new OBJfFunctionEntry[0] },
                Resource = new GameObjectResource(new IffFile { Filename = file }, null)
            };
            return vm.Context.CreateObjectInstance(obj, LotTilePos.FromBigTile((short)x, (short)y, 1), Direction.NORTH, false).BaseObject;
        }

        private static VMAvatar Sim(VM vm, uint pid, int x, int y)
        {
            // The PersistID is set after creation, so commands and the stub match the sim by the
            // pid given here.
            var sim = (VMAvatar)vm.Context.CreateObjectInstance(VMAvatar.TEMPLATE_PERSON, LotTilePos.FromBigTile((short)x, (short)y, 1), Direction.NORTH).BaseObject;
            sim.PersistID = pid;
            return sim;
        }

        [Fact]
        public void StaffCommandsOnlyFromTheServerTickAndRunBeforeTheNextTick()
        {
            var vm = NewVM(7, true);
            var laptop = Obj(vm, "computerslaptop.iff", 10, 10);
            var admin = Sim(vm, 7, 2, 2);
            // A player's own staff order is refused by Verify.
            vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 0, Target = laptop.ObjectID });
            vm.Tick();
            Assert.Equal(1, vm.Driver.Unverified);

            // An admin hires a cashier; that tick's staff rules send the spawn, which the next
            // tick's driver runs before anything else.
            admin.AvatarState.Permissions = VMTSOAvatarPermissions.Admin;
            vm.SendCommand(new VMNetPellenorCashierCmd { Laptop = laptop.ObjectID, LookA = PellenorStaff.Set, LookB = 0, NameIdx = 1 });
            // The hire's first tick sets the laptop's look, but the staff avatar only appears on
            // the following tick.
            vm.Tick();
            Assert.True(PellenorStaff.HasLook(laptop));
            Assert.DoesNotContain(vm.Entities, e => e is VMAvatar && e != admin);
            vm.Tick();
            var staff = vm.Entities.OfType<VMAvatar>().Single(a => a != admin);
            Assert.True(PellenorStaff.IsStaff(staff));
            Assert.Equal(laptop.ObjectID, staff.PellenorStaffOf);
            // One more tick sets the laptop's graphic to OpenGraphic.
            vm.Tick();
            Assert.Equal(PellenorStaff.OpenGraphic, laptop.GetValue(VMStackObjectVariable.Graphic));

            // Letting the worker go clears the look, and the next staff tick dismisses him.
            vm.SendCommand(new VMNetPellenorCashierCmd { Laptop = laptop.ObjectID, Clear = true });
            // Two ticks: the first clears the look, and on the second the staff rules dismiss the
            // worker.
            vm.Tick();
            vm.Tick();
            Assert.DoesNotContain(vm.Entities, e => e is VMAvatar && e != admin);
        }

        [Fact]
        public void ChefTableNeedsAnAdmin()
        {
            var vm = NewVM(5, true);
            var me = Sim(vm, 5, 2, 2);
            // Only entries 19 and 14 of these tables get action functions. The others keep default
            // values.
            var cook = new OBJfFunctionEntry[20];
            cook[19].ActionFunction = 4096;
            var stove = Obj(vm, "stove.iff", 8, 8, cook);
            // Writing a look onto the stove marks it as staffed before the table is linked.
            PellenorStaff.WriteLook(stove, PellenorStaff.Set, 0);
            var serve = new OBJfFunctionEntry[15];
            serve[14].ActionFunction = 4097;
            var table = Obj(vm, "table.iff", 9, 8, serve);

            // While the sender is not an admin, the command is refused and Surface stays null.
            vm.SendCommand(new VMNetPellenorChefTableCmd { Stove = stove.ObjectID, Surface = table.ObjectID });
            vm.Tick();
            Assert.Null(PellenorChef.Surface(vm, stove));

            me.AvatarState.Permissions = VMTSOAvatarPermissions.Admin;
            vm.SendCommand(new VMNetPellenorChefTableCmd { Stove = stove.ObjectID, Surface = table.ObjectID });
            vm.Tick();
            Assert.Same(table, PellenorChef.Surface(vm, stove));
        }

        [Fact]
        public void GrowersStandBuysSeedsAndSellsCropsAndIsLockedByTheRepoMan()
        {
            var vm = NewVM(3);
            vm.TSOState.OwnerID = 3;
            var farmer = Sim(vm, 3, 2, 2);
            farmer.SetPersonData((VMPersonDataVariable)PellenorProfession.First, 2);
            var stand = Obj(vm, "cartunleashed.iff", 6, 6);
            ((VMTSOObjectState)stand.PlatformState).OwnerID = 3;
            Link.Budgets[3] = 1000;

            vm.SendCommand(new VMNetPellenorStandCmd { ObjectID = stand.ObjectID, Action = VMNetPellenorStandCmd.BuySeeds, Kind = 0, Count = 2 });
            vm.Tick();
            // Token keys put the owner pid in the upper 32 bits and the token GUID in the lower
            // 32. For pid 3 the key is (3 << 32) | GUID, and the seed token's first attribute
            // reads 2.
            var seeds = Link.Tokens[((ulong)3 << 32) | VMNetPellenorStandCmd.Seeds[0]];
            Assert.Equal(2, seeds[0]);
            uint afterSeeds = Link.Budget(3);
            Assert.True(afterSeeds < 1000);

            // Gives pid 3 five crops. Selling all five brings the crop count to 0 and raises the
            // budget above what was left after buying seeds.
            Link.TokenRequest(vm, 3, VMNetPellenorStandCmd.Crops[0], VMTokenRequestMode.ModifyAttribute, new System.Collections.Generic.List<int> { 0, 5 }, null);
            vm.SendCommand(new VMNetPellenorStandCmd { ObjectID = stand.ObjectID, Action = VMNetPellenorStandCmd.SellToGame, Kind = 0, Count = 5 });
            vm.Tick();
            Assert.Equal(0, Link.Tokens[((ulong)3 << 32) | VMNetPellenorStandCmd.Crops[0]][0]);
            Assert.True(Link.Budget(3) > afterSeeds);

            // While the Repo Man is on the lot, trades are refused (reason 2) and no money moves.
            int why = -1;
            // The static hook records the refusal reason. It is cleared again once the refused
            // tick has run.
            VMNetPellenorStandCmd.PellenorRefused = w => why = w;
            vm.TSOState.Bills.RepoActive = true;
            uint before = Link.Budget(3);
            vm.SendCommand(new VMNetPellenorStandCmd { ObjectID = stand.ObjectID, Action = VMNetPellenorStandCmd.BuySeeds, Kind = 0, Count = 1 });
            vm.Tick();
            VMNetPellenorStandCmd.PellenorRefused = null;
            // With RepoActive set, Locked reports the lot as locked, the reason is 2 and the
            // budget does not move.
            Assert.True(PellenorBills.Locked(vm));
            Assert.Equal(2, why);
            Assert.Equal(before, Link.Budget(3));
        }

        [Fact]
        public void AStockThatFindsNoFreeSlotGoesBackToTheSeller()
        {
            var vm = NewVM(3);
            vm.TSOState.OwnerID = 3;
            vm.TSOState.Roommates.Add(4);
            var stand = Obj(vm, "cartunleashed.iff", 6, 6);
            // Seven of the eight seller slots hold residents' stock; two more residents stock at once for the last.
            for (int i = 0; i < VMNetPellenorStandCmd.SlotCount - 1; i++)
            {
                // Each filler resident's pid goes into its seller slot at AttrSlots + i ×
                // SlotSize, with one unit of stock. Only the last slot is left free.
                vm.TSOState.Roommates.Add((uint)(100 + i));
                stand.SetAttribute(VMNetPellenorStandCmd.AttrSlots + i * VMNetPellenorStandCmd.SlotSize, (short)(100 + i));
                stand.SetAttribute(VMNetPellenorStandCmd.StockAttr(i, 0, 0), 1);
            }
            foreach (uint pid in new uint[] { 3, 4 })
            {
                Sim(vm, pid, 2, (int)pid).SetPersonData((VMPersonDataVariable)PellenorProfession.First, 2);
                Link.TokenRequest(vm, pid, VMNetPellenorStandCmd.Crops[0], VMTokenRequestMode.ModifyAttribute, new System.Collections.Generic.List<int> { 0, 5 }, null);
                // Both stock orders of 5 are sent before any tick, so they reach the stand in the
                // same tick and compete for the one free slot.
                vm.SendCommand(new VMNetPellenorStandCmd { ActorUID = pid, ObjectID = stand.ObjectID, Action = VMNetPellenorStandCmd.Stock, Kind = 0, Count = 5 });
            }
            for (int i = 0; i < 3; i++) vm.Tick();
            // The stand holds the seven fillers' stock plus one order of 5: 7 + 5 = 12.
            Assert.Equal(VMNetPellenorStandCmd.SlotCount - 1 + 5, VMNetPellenorStandCmd.StockOf(stand, 0));
            // The order that found no slot had its 5 crops returned, and here that is pid 4.
            Assert.Equal(5, Link.Tokens[((ulong)4 << 32) | VMNetPellenorStandCmd.Crops[0]][0]);
        }

        [Fact]
        public void TiredPayoutsShrinkAndResetOnANewDay()
        {
            var vm = NewVM(1);
            var sim = Sim(vm, 1, 2, 2);
            var day = new DateTime(2026, 1, 5, 12, 0, 0, DateTimeKind.Utc);
            // The lambda reads day each time, so moving day forward below also moves the VM's
            // clock.
            vm.Context.Clock.Now = () => day;
            var kind = VMTransferFundsExpenseType.JobPayout1;
            // Of the payouts of one kind on one day, the 1st pays 100, the 5th pays 80 and the
            // 16th pays 50.
            Assert.Equal(100, PellenorTired.Apply(vm, sim, kind, 100));
            for (int i = 1; i < 4; i++) PellenorTired.Apply(vm, sim, kind, 100);
            Assert.Equal(80, PellenorTired.Apply(vm, sim, kind, 100));
            for (int i = 0; i < 10; i++) PellenorTired.Apply(vm, sim, kind, 100);
            Assert.Equal(50, PellenorTired.Apply(vm, sim, kind, 100));
            // Another kind keeps its own tally.
            Assert.Equal(100, PellenorTired.Apply(vm, sim, VMTransferFundsExpenseType.JobPayout2, 100));
            day = day.AddDays(1);
            // One day later the tally for the kind has reset, and a payout pays 100 again.
            Assert.Equal(100, PellenorTired.Apply(vm, sim, kind, 100));
        }

        [Fact]
        public void ProfessionStarsComeFromDistinctCustomers()
        {
            var vm = NewVM(1);
            var pro = Sim(vm, 1, 2, 2);
            pro.SetPersonData((VMPersonDataVariable)PellenorProfession.First, 7);
            // No customer counts until the linked skill is maxed.
            Assert.False(PellenorProfession.RecordCustomerPid(vm, pro, 99, 7));
            pro.SetPersonData(VMPersonDataVariable.LogicSkill, 2000);
            for (uint c = 100; c < 124; c++) PellenorProfession.RecordCustomerPid(vm, pro, c, 7);
            // The same customer again on the same day does not count.
            PellenorProfession.RecordCustomerPid(vm, pro, 100, 7);
            // Pids 100 to 123 are 24 distinct customers, and the repeat of pid 100 is ignored. 24
            // customers earn no star and the 25th earns one.
            Assert.Equal(24, PellenorProfession.Customers(pro, 7));
            Assert.Equal(0, PellenorProfession.Stars(vm, pro, 7));
            PellenorProfession.RecordCustomerPid(vm, pro, 124, 7);
            Assert.Equal(1, PellenorProfession.Stars(vm, pro, 7));
        }

        [Fact]
        public void BoostsAreFedExtendedAndExpire()
        {
            var vm = NewVM(1);
            var sim = Sim(vm, 1, 2, 2);
            var now = new DateTime(2026, 1, 5, 12, 0, 0, DateTimeKind.Utc);
            vm.Context.Clock.Now = () => now;
            int need = PellenorBoost.ModeDrinkNorm;
            // need is the value of ModeDrinkNorm and is used as the need index. Each need's record
            // spans PerNeed entries of Read, and entry 2 holds the length.
            PellenorBoost.Feed(vm, sim, need, PellenorBoost.Drink, 0, 20);
            Assert.Equal(PellenorBoost.ModeFed, PellenorBoost.Mode(sim, need));
            int len = PellenorBoost.Read(sim)[need * PellenorBoost.PerNeed + 2];
            Assert.Equal(20, len);
            // Extend with 150 takes the length from 20 to 30.
            PellenorBoost.Extend(vm, sim, need, 150);
            Assert.Equal(30, PellenorBoost.Read(sim)[need * PellenorBoost.PerNeed + 2]);
            // Not fed again within the window: the boost lapses.
            now = now.AddMinutes(121);
            // 121 minutes with no feeding: the next boost Tick sets the need's mode back to
            // ModeNone.
            PellenorBoost.Tick(vm, sim);
            Assert.Equal(PellenorBoost.ModeNone, PellenorBoost.Mode(sim, need));
        }
    
        [Fact]
        public void WallsAndQuarterWallsMakeRooms()
        {
            var vm = NewVM(1);
            var arch = vm.Context.Architecture;
            // A fence down x = 5, a tile wall down x = 10 and a solid quarter wall through column 20.
            for (short y = 0; y < 32; y++)
            {
                arch.SetWall(10, y, 1, new WallTile { Segments = WallSegments.TopLeft, TopLeftStyle = 1 });
                arch.PellenorQWalls[0][y * 32 + 20] = new PellenorQWall { Mask = 0xFu << 24, Style = 1 };
                arch.SetWall(5, y, 1, new WallTile { Segments = WallSegments.TopLeft, TopLeftStyle = 2 });
            }
            // Flags the quarter walls as changed, so the tick below rebuilds the rooms with them
            // included.
            arch.PellenorQChanged(true);
            vm.Tick();
            ushort a = vm.Context.GetRoomAt(LotTilePos.FromBigTile(2, 2, 1));
            ushort b = vm.Context.GetRoomAt(LotTilePos.FromBigTile(15, 2, 1));
            ushort c = vm.Context.GetRoomAt(LotTilePos.FromBigTile(25, 2, 1));
            Assert.NotEqual(a, b);
            Assert.NotEqual(b, c);
            Assert.Equal(b, vm.Context.GetRoomAt(LotTilePos.FromBigTile(15, 30, 1)));
            // Column 7 lies between the fence at x = 5 and the wall at x = 10. Its room differs
            // from the one at column 2 but stays adjacent to it across the fence.
            ushort f = vm.Context.GetRoomAt(LotTilePos.FromBigTile(7, 2, 1));
            Assert.NotEqual(a, f);
            Assert.Contains(a, vm.Context.RoomInfo[f].Room.AdjRooms);
            // A solid wall parts rooms that are not adjacent; a fence would leave them adjacent.
            Assert.DoesNotContain(a, vm.Context.RoomInfo[b].Room.AdjRooms);
        }
    }
}
