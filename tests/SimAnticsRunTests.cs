/*
 * Loads the game's starting lot through CoreGameScreen.StartLot, wired to a link stub, then ticks
 * the VM and checks what its routines, action queues and staff do. Money and token moves land in
 * the stub, so the tests read budgets and inventories from Link; the assertions take 5000 as the
 * player sim's starting budget. Start builds a fresh VM for each test. File finds an object
 * already on the lot by its main IFF file name. Make adds a hand-written object from its text
 * form, and RunOut ticks until one sim's queue drains.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Xunit;

namespace CYVEFEN.Tests
{
    /// <summary>The routine interpreter and the hooks its primitives and action queue reach, on the lot the game starts.</summary>
    public class SimAnticsRunTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own stub.
        /// The same instance goes to StartLot, so Budget, Budgets, Inventory and TokenRequest all
        /// see what the VM did.
        /// </summary>
        private VMTSOGlobalLinkStub Link = new VMTSOGlobalLinkStub();

        private VM Start()
        {
            // Each call loads the whole lot from the content folder, so every test starts from the
            // same lot state, with nothing carried over from earlier tests.
            return CoreGameScreen.StartLot(CoreGameScreen.ContentFolder, Link);
        }

        private static VMEntity File(VM vm, string name)
        {
            // The null-conditional chain skips entities with no object, resource or main IFF, so
            // they never match and never throw. First throws if nothing matches, so a missing lot
            // object fails the test at once. If several entities share the file, the first in
            // Entities order wins.
            return vm.Entities.First(e => e.Object?.Resource?.MainIff?.Filename == name);
        }

        private static bool Beside(VMEntity a, VMEntity b)
        {
            // Compares tile coordinates only, not the level, and counts the same tile and diagonal
            // neighbours. For example, tiles (5,5) and (6,4) are beside each other, while (5,5)
            // and (7,5) are not.
            return System.Math.Abs(a.Position.TileX - b.Position.TileX) <= 1 && System.Math.Abs(a.Position.TileY - b.Position.TileY) <= 1;
        }

        /// <summary>An object from its text form (IffFile.ReadText), put on the lot.</summary>
        private static VMEntity Make(VM vm, string file, string text, int x, int y)
        {
            // The file name is set before reading because File and the job strings identify
            // objects by MainIff.Filename.
            var iff = new IffFile { Filename = file };
            iff.ReadText(new StringReader(text));
            // The text must define OBJD 1, which supplies both the GUID and the definition the
            // instance is built from.
            var def = iff.Get<OBJD>(1);
            var obj = new GameObject { GUID = def.GUID, OBJ = def, Resource = new GameObjectResource(iff, null) };
            // Places the object on big tile (x, y) of level 1, facing north, and returns the
            // group's base object.
            return vm.Context.CreateObjectInstance(obj, LotTilePos.FromBigTile((short)x, (short)y, 1), Direction.NORTH, false).BaseObject;
        }

        [Fact]
        public void AChefFillsTheBuffetThenCooksAtHisStoveThenClearsThePlates()
        {
            var vm = Start();
            var stove = File(vm, "stove.iff");
            var table = File(vm, "servingtable.iff");
            // Ties the stove to the serving table the chef fills. The chef's first job is the
            // buffet, and the serving table ends up holding food in slot 0.
            PellenorChef.SetSurface(stove, table);
            // Adds a plate at (13,10) for the chef to clear. The loop stops as soon as the plate
            // is dead.
            var plate = vm.Context.CreateObjectInstance(0xBF62F653, LotTilePos.FromBigTile(13, 10, 1), Direction.NORTH).BaseObject;
            var jobs = new List<string>();
            bool atStove = false;
            for (int i = 0; i < 3000 && !plate.Dead; i++)
            {
                vm.Tick();
                // The chef is looked up again on every tick because the staff avatar for the stove
                // does not exist during the first ticks. The loop skips those ticks until he
                // appears and has an active action.
                var chef = vm.Entities.OfType<VMAvatar>().FirstOrDefault(a => a.PellenorStaffOf == stove.ObjectID);
                var act = chef?.Thread.ActiveAction;
                if (act == null) continue;
                // Builds a job key of the form callee file:action name, such as fridge.iff:Serve
                // Meal.
                string job = act.Callee.Object.Resource.MainIff.Filename + ":" + act.Name;
                // Only changes are recorded, so an action that lasts many ticks adds one entry.
                // Going back to an earlier job after something else adds it again.
                if (jobs.LastOrDefault() != job) jobs.Add(job);
                if (act.Name == "Serve Meal" && Beside(chef, stove)) atStove = true;
            }
            // Entries whose callee file begins with goto are routing steps and are dropped, so
            // only the three work jobs and their order are compared.
            Assert.Equal(new[] { "buffettable.iff:Fill", "fridge.iff:Serve Meal", "foodplate.iff:Clean Up" }, jobs.Where(j => !j.StartsWith("goto")));
            Assert.True(atStove);
            // Filling the buffet leaves attribute 0 of the buffet table at 1.
            Assert.Equal(1, File(vm, "buffettable.iff").GetAttribute(0));
            Assert.True(PellenorChef.IsFood(table.GetSlot(0)));
            Assert.True(plate.Dead);
        }
            /// <summary>
            /// Ticks until the sim's queue is empty or max ticks pass. It does not fail on a
            /// timeout, so a routine that never ends shows up as a failed assertion after it.
            /// </summary>
            private static void RunOut(VM vm, VMAvatar sim, int max = 600)
        {
            for (int i = 0; i < max && sim.Thread.Queue.Count > 0; i++) vm.Tick();
        }

        [Fact]
        public void ASaleStepPaysOutLessEachTimeThroughTheTiredRules()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            var easel = File(vm, "easel.iff");
            for (int sale = 0; sale < 2; sale++)
            {
                // Attribute 0 and the maker are set again before each pass so that both sales find
                // a finished painting made by the player.
                easel.SetAttribute(0, 10);
                PellenorMoney.SetMaker(easel, me.PersistID);
                easel.PushUserInteraction(1, me, vm.Context, false, new short[4]);
                RunOut(vm, me);
            }
            // 50, then 5% less for the second payout of the same kind on the same day.
            Assert.Equal(5000u + 50 + 48, Link.Budget(me.PersistID));
        }

        [Fact]
        public void ANonArtistsFinishedPaintingSellsOnce()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            // Both profession slots, First and First + 1, are cleared so the player has no
            // profession at all.
            me.SetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)PellenorProfession.First, 0);
            me.SetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)(PellenorProfession.First + 1), 0);
            var easel = File(vm, "easel.iff");
            // Interaction 0 paints, and the finished painting leaves attribute 0 at 10.
            // Interaction 1 sells.
            easel.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            Assert.Equal(10, easel.GetAttribute(0));
            for (int sale = 0; sale < 2; sale++)
            {
                easel.PushUserInteraction(1, me, vm.Context, false, new short[4]);
                RunOut(vm, me);
            }
            // Only the first of the two sales pays: 5000 + 50 = 5050. The sale sets attribute 0 to
            // 0, so the second sale finds nothing to sell.
            Assert.Equal(5000u + 50, Link.Budget(me.PersistID));
            Assert.Equal(0, easel.GetAttribute(0));
        }

        [Fact]
        public void AnActionRefusedOnQueueingNeverStarts()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            // Two ticks give the lot's staff time to appear, and the plate check below needs the
            // maid on the lot.
            vm.Tick();
            vm.Tick();
            // A staffed till is for admins only.
            var laptop = File(vm, "computerslaptop.iff");
            me.AvatarState.Permissions = CYVEFEN.SimAntics.Model.TSOPlatform.VMTSOAvatarPermissions.Visitor;
            laptop.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            // The queue is empty right after PushUserInteraction, with no tick, so the refusal
            // happens while queueing rather than by starting and then cancelling the action.
            Assert.Empty(me.Thread.Queue);
            // With the maid on the lot, cleaning up a plate is hers, not a player's; eating it is his.
            var plate = vm.Context.CreateObjectInstance(0xBF62F653, LotTilePos.FromBigTile(8, 9, 1), Direction.NORTH).BaseObject;
            // Interaction 1 on the plate is clean-up, which is refused for the player. Interaction
            // 0 is Eat, which queues as the only entry and kills the plate once it has run.
            plate.PushUserInteraction(1, me, vm.Context, false, new short[4]);
            Assert.Empty(me.Thread.Queue);
            plate.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            Assert.Equal("Eat", me.Thread.Queue.Single().Name);
            RunOut(vm, me);
            Assert.True(plate.Dead);
        }

        [Fact]
        public void AnArtistStartingAPaintingIsTheMakerAndIsAskedForAPicture()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            me.SetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)PellenorProfession.First, PellenorArt.ArtistProf);
            var easel = File(vm, "easel.iff");
            VMEntity asked = null;
            // The hook is a static on VMThread, so it is cleared in finally whatever happens. A
            // leftover hook would fire in any other test that starts a painting.
            VMThread.PellenorAskPicture = (v, who, e) => asked = e;
            try
            {
                easel.PushUserInteraction(0, me, vm.Context, false, new short[4]);
                // One tick is enough for the painting action to call the hook with the easel.
                vm.Tick();
            }
            finally
            {
                VMThread.PellenorAskPicture = null;
            }
            Assert.Same(easel, asked);
            Assert.Equal(me.PersistID, PellenorMoney.Maker(easel));
        }

        [Fact]
        public void TheJobDegradeHoldsOffAfterTrainingAndDropsByItsTunedAmount()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            var mech = CYVEFEN.SimAntics.Model.VMPersonDataVariable.MechanicalSkill;
            // The skill starts at 5000, so the numbers below read as 5000 + 100 from training,
            // then − 2000 from one degrade pass.
            me.SetPersonData(mech, 5000);
            var bench = Make(vm, "bench.iff", "OBJD 1 Bench\n u32 0x42454E43 u16 0 1 1 0 u16 0\nTTAB 1 Bench\n u16 1 u16 4096 0 u32 0 0\n"
                + "TTAs 1 Bench\n u16 1 \"Train\"\nBHAV 4096 Train\n u8 0 0 u16 1\n u16 1 u8 254 253 u16 12 100 u8 1 6 0 0\n", 5, 8);
            // Main: each sim's mechanical skill -= own tuning 4096 key 6 (7 in the file), then sleep 30 ticks.
            Make(vm, "jobdegrade.iff", "OBJD 1 Degrade\n u32 0x534564D5 u16 0 0 0 0 u16 2 u16 0 0 0 4096\nBCON 4096 Drops\n u16 7 i16 1 1 1 1 1 1 7\n"
                + "BHAV 4096 Main\n u8 0 0 u16 4\n u16 9 u8 1 2 u16 0 0 0 0\n u16 1 u8 0 253 u16 12 6 u8 2 7 11 0\n"
                + " u16 1 u8 3 253 u16 0 0 u8 0 8 0 0\n u16 0 u8 0 255 u16 30 0 0 0\n", 20, 2);
            // Training on the bench sets off the skill's rest. The degrade routine below leaves
            // the skill alone while the rest lasts.
            bench.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            // Trained: the degrade's drops are held off while the skill rests.
            for (int i = 0; i < 90; i++) vm.Tick();
            Assert.Equal(5100, me.GetPersonData(mech));
            // Clearing the skill's rest slot ends the rest at once. Slot maps the skill's
            // person-data index to the slot that holds its rest.
            me.SetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)PellenorSkillRest.Slot((int)mech), 0);
            // 31 ticks are one more than the degrade's 30-tick sleep, so its loop runs at least
            // once more.
            for (int i = 0; i < 31; i++) vm.Tick();
            // The rest is over: it drops by the rules' tuned 2000, not the file's 7.
            Assert.Equal(3100, me.GetPersonData(mech));
        }

        [Fact]
        public void ThePieOffersWhatItsChecksPassWithAChefMealsPrice()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            // A full Chef meal cooked by someone else (pid 77), one star: Eat costs $12. Sniff's check: hunger < 0.
            var meal = Make(vm, "foodmeal.iff", "OBJD 1 Meal\n u32 0xBF630153 u16 0 1 1 0 u16 0\nTTAB 1 Meal\n u16 2 u16 4096 0 u32 0 0 u16 4096 4097 u32 1 0\n"
                + "TTAs 1 Meal\n u16 2 \"Eat\" \"Sniff\"\nBHAV 4096 Eat\n u8 0 0 u16 1\n u16 0 u8 254 255 u16 1 0 0 0\n"
                + "BHAV 4097 Hungry\n u8 0 0 u16 1\n u16 1 u8 254 255 u16 0 0 u8 7 14 0 0\n", 6, 8);
            // Marks the meal as cooked by pid 77, not the player, so eating it is priced.
            meal.SetAttribute(PellenorChefMeal.CookLo, 77);
            meal.SetAttribute(PellenorChefMeal.StarSlot, 2);
            // With hunger at 50, Sniff's check fails and the pie holds Eat alone. At −50 the check
            // passes and Sniff is offered too.
            me.SetMotiveData(CYVEFEN.SimAntics.Model.VMMotive.Hunger, 50);
            // The price is part of the pie entry's name, and Hover ends with the same amount.
            Assert.Equal(new[] { "Eat ($12)" }, VMPieMenu.Build(vm, meal, me).Select(p => p.Name));
            me.SetMotiveData(CYVEFEN.SimAntics.Model.VMMotive.Hunger, -50);
            Assert.Equal(new[] { "Eat ($12)", "Sniff" }, VMPieMenu.Build(vm, meal, me).Select(p => p.Name));
            Assert.EndsWith("- $12", VMPieMenu.Hover(vm, meal, me));
        }

        [Fact]
        public void StaffSentToWorkInPlaceTurnToTheirWorkWithoutGoing()
        {
            var vm = Start();
            // Two ticks let the staff spawn. Single throws unless exactly one avatar is staff of
            // the flower bed.
            vm.Tick();
            vm.Tick();
            var flowers = File(vm, "flowersoutdoor.iff");
            var gardener = vm.Entities.OfType<VMAvatar>().Single(a => a.PellenorStaffOf == flowers.ObjectID);
            // Adds a second plant at (18,15) for the order to target, instead of the lot's flower
            // bed.
            var far = vm.Context.CreateObjectInstance(0x464C5752, LotTilePos.FromBigTile(18, 15, 1), Direction.NORTH).BaseObject;
            // What the server's staff rules order when the plant can't be reached.
            vm.ForwardCommand(new CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorStaffCmd { Kind = 7, Target = gardener.ObjectID, Other = far.ObjectID, Interaction = 0 });
            // OUT_OF_WORLD marks the start position as not yet recorded.
            LotTilePos start = LotTilePos.OUT_OF_WORLD;
            for (int i = 0; i < 900; i++)
            {
                vm.Tick();
                bool queued = gardener.Thread.Queue.Any(q => q.Callee == far);
                // Records where the gardener stands on the first tick his active action targets
                // the far plant. The loop ends once that is recorded and no action on the plant is
                // left in his queue.
                if (start == LotTilePos.OUT_OF_WORLD && gardener.Thread.ActiveAction?.Callee == far) start = gardener.Position;
                else if (start != LotTilePos.OUT_OF_WORLD && !queued) break;
            }
            // His position has not changed since the action began, so he worked without walking,
            // and he ends facing south.
            Assert.Equal(start, gardener.Position);
            Assert.Equal(Direction.SOUTH, gardener.Direction);
        }

        [Fact]
        public void ACommunityBuffetIsFreeAndAPayerWhoCantPayTakesTheFalseBranch()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            // Eat: pay 15 to the buffet; Tip: pay 9999 to the city. Then attribute 0 := 1 if paid, 2 if not.
            string end = " u16 1 u8 254 253 u16 0 1 u8 0 4 0 0\n u16 1 u8 254 253 u16 0 2 u8 0 4 0 0\n";
            var buffet = Make(vm, "buffetsnack.iff", "OBJD 1 Snacks\n u32 0x534E434B u16 0 1 1 0 u16 0\nTTAB 1 Snacks\n u16 2 u16 4096 0 u32 0 0 u16 4097 0 u32 1 0\n"
                + "TTAs 1 Snacks\n u16 2 \"Eat\" \"Tip\"\nBHAV 4096 Eat\n u8 0 0 u16 3\n u16 5 u8 1 2 i16 15 u8 0 2 0 0 0 0\n" + end
                + "BHAV 4097 Tip\n u8 0 0 u16 3\n u16 5 u8 1 2 i16 9999 u8 0 1 0 0 0 0\n" + end, 6, 8);
            // The started lot is a community lot, so Eat's payment of 15 takes the true branch
            // (attribute 0 = 1) while the budget stays at 5000.
            buffet.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            Assert.Equal(1, buffet.GetAttribute(0));
            Assert.Equal(5000u, Link.Budget(me.PersistID));
            // Once the lot is no longer a community lot, payments are real.
            vm.TSOState.CommunityLot = false;
            // Tip asks for 9999, more than the player holds, so the payment takes the false branch
            // and attribute 0 becomes 2.
            buffet.PushUserInteraction(1, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            Assert.Equal(2, buffet.GetAttribute(0));
            buffet.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            // Eat now really charges: 5000 − 15 = 4985.
            Assert.Equal(4985u, Link.Budget(me.PersistID));
        }

        [Fact]
        public void ARoutineThatNeverSleepsIsStoppedAndACheckThatSleepsFails()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            // Spin: attribute 0 += 1, forever; its check sleeps.
            var spinner = Make(vm, "spinner.iff", "OBJD 1 Spinner\n u32 0x5350494E u16 0 1 1 0 u16 0\nTTAB 1 Spinner\n u16 1 u16 4096 4097 u32 0 0\n"
                + "TTAs 1 Spinner\n u16 1 \"Spin\"\nBHAV 4096 Spin\n u8 0 0 u16 1\n u16 1 u8 0 253 u16 0 1 u8 1 4 0 0\n"
                + "BHAV 4097 Wait\n u8 0 0 u16 1\n u16 0 u8 254 255 u16 5 0 0 0\n", 6, 8);
            // The check routine sleeps, and a check that sleeps fails, so the pie is empty. The
            // action can still be pushed directly below.
            Assert.Empty(VMPieMenu.Build(vm, spinner, me));
            spinner.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            // One tick is enough for the endless routine to be stopped and dropped from the queue.
            vm.Tick();
            Assert.Empty(me.Thread.Queue);
            // Each step adds 1 to attribute 0, so the attribute equals the number of steps run
            // before the stop, which is MaxSteps.
            Assert.Equal(VMThread.MaxSteps, spinner.GetAttribute(0));
        }

        [Fact]
        public void APlateEatenFromACounterComesIntoTheHandAndGoesBackWhenStopped()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            var table = File(vm, "servingtable.iff");
            // The plate is made out of world and placed in the serving table's slot 2, so it
            // starts on the counter rather than on a tile.
            var plate = vm.Context.CreateObjectInstance(0xBF62F653, LotTilePos.OUT_OF_WORLD, Direction.NORTH).BaseObject;
            table.PlaceInSlot(plate, 2, false, vm.Context);
            // The sim's position is kept to show he eats where he stands rather than walking to
            // the counter.
            var at = me.Position;
            plate.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            vm.Tick();
            Assert.Same(me, plate.Container);
            Assert.Equal(at, me.Position);
            // Cancelling puts the plate back in slot 2 straight away, without another tick.
            me.Thread.CancelAction(me.Thread.ActiveAction.UID);
            Assert.Same(plate, table.GetSlot(2));
        }

        [Fact]
        public void APlayerChefsMealIsStampedWhenCookedAndPaidForWhenEaten()
        {
            var vm = Start();
            vm.Tuning.SetTuning("pellenor", 0, 97, 0);
            var me = vm.GetAvatarByPersist(vm.MyUID);
            // Gives the player the chef profession, so the fridge's interaction 0 cooks a chef
            // meal stamped with his PersistID.
            me.SetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)PellenorProfession.First, PellenorChefMeal.ChefProf);
            File(vm, "fridge.iff").PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            // Single requires exactly one chef meal cooked by the player, and it is asserted to
            // sit on the serving table.
            var meal = vm.Entities.Single(e => PellenorChefMeal.IsChefMeal(e) && PellenorChefMeal.Cook(e) == me.PersistID);
            Assert.Same(File(vm, "servingtable.iff"), meal.Container);
            // A guest eating it pays the cook the price of a plain full meal.
            var guest = (VMAvatar)vm.Context.CreateObjectInstance(VMAvatar.TEMPLATE_PERSON, LotTilePos.FromBigTile(8, 9, 1), Direction.NORTH).BaseObject;
            guest.PersistID = 1002;
            // The guest's money is set both in the stub and on the avatar, so the payment can be
            // made and its effect seen in the stub.
            Link.Budgets[1002] = 100;
            guest.TSOState.Budget.Value = 100;
            meal.PushUserInteraction(0, guest, vm.Context, false, new short[4]);
            vm.Tick();
            // One tick of eating moves 8: the guest goes from 100 to 92 and the cook from 5000 to
            // 5008.
            Assert.Equal(92u, Link.Budget(1002));
            Assert.Equal(5008u, Link.Budget(me.PersistID));
        }

        [Fact]
        public void APlanterIsPlantedWithASeedGrowsHourByHourAndIsHarvestedIntoThePlantersCrops()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            var plot = File(vm, "farmplot.iff");
            // No carrot seed: nothing is planted.
            plot.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            // Without a seed token, planting leaves the crop attribute at 0.
            Assert.Equal(0, plot.GetAttribute(PellenorFarm.CropAttr));
            // Gives the player one carrot seed through the stub. Planting uses it up, so the seed
            // token's Sum drops to 0.
            Link.TokenRequest(vm, me.PersistID, VMNetPellenorStandCmd.Seeds[0], VMTokenRequestMode.ModifyAttribute, new List<int> { 0, 1 }, null);
            plot.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            Assert.Equal(me.PersistID, PellenorFarm.Planter(plot));
            Assert.Equal(0, PellenorFarm.Sum(vm.MyInventory.First(i => i.GUID == VMNetPellenorStandCmd.Seeds[0]).Attributes));
            Assert.Equal(7, plot.GetAttribute(6));
            // Not ripe yet: nothing to harvest.
            plot.PushUserInteraction(1, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            Assert.Equal(1, plot.GetAttribute(PellenorFarm.CropAttr));
            // Waits 7 × 1800 = 12,600 ticks before harvesting again.
            for (int i = 0; i < 7 * 1800; i++) vm.Tick();
            plot.PushUserInteraction(1, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            Assert.Equal(0, plot.GetAttribute(PellenorFarm.CropAttr));
            // The lot file's 6 plain and 2 one-star carrots, and the 3 harvested.
            Assert.Equal(8 + 3, PellenorFarm.Sum(vm.MyInventory.First(i => i.GUID == VMNetPellenorStandCmd.Crops[0]).Attributes));
        }

        [Fact]
        public void APaintingCutMidwayGoesOnFromItsFrameAndFinishedGoesToTheArtist()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            me.SetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)PellenorProfession.First, PellenorArt.ArtistProf);
            var easel = File(vm, "easel.iff");
            // Attribute 0 and the pick are preset so the painting is already set up to be painted.
            easel.SetAttribute(0, 4);
            PellenorArt.SetPick(easel, PellenorArt.Paintings[0], 120);
            easel.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            for (int i = 0; i < 40; i++) vm.Tick();
            // Painting is cancelled after 40 ticks. The frame counter keeps the 40 frames done, so
            // starting again continues from there.
            me.Thread.CancelAction(me.Thread.ActiveAction.UID);
            RunOut(vm, me);
            Assert.Equal(40, easel.GetAttribute(PellenorMoney.FRAME));
            easel.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            int ticks = 0;
            for (; ticks < 200 && me.Thread.Queue.Count > 0; ticks++) vm.Tick();
            // Continuing takes exactly 50 ticks to empty the queue. The pick is then cleared and
            // the painting is in the artist's inventory.
            Assert.Equal(50, ticks);
            Assert.Equal(0u, PellenorArt.Pick(easel));
            Assert.Contains(Link.Inventory[me.PersistID], i => i.GUID == PellenorArt.Paintings[0]);
            // Selling it pays at once: the payout cheer is left out.
            easel.PushUserInteraction(1, me, vm.Context, false, new short[4]);
            // A single tick empties the queue, so the sale finishes within the tick.
            vm.Tick();
            Assert.Empty(me.Thread.Queue);
        }

        [Fact]
        public void AtACraftingBenchOnlyACrafterRollsTheRareTopValue()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            // Roll 0..1 twenty times, adding the rolls up in temp 1.
            var bench = Make(vm, "craftingworkbench.iff", "OBJD 1 Bench\n u32 0x43524654 u16 0 1 1 0 u16 0\nTTAB 1 Bench\n u16 1 u16 4096 0 u32 0 0\n"
                + "TTAs 1 Bench\n u16 1 \"Craft\"\nBHAV 4096 Craft\n u8 0 1 u16 4\n u16 11 u8 1 253 u16 0 u8 3 0 u16 2 0\n"
                + " u16 1 u8 2 253 u16 1 0 u8 1 3 3 0\n u16 1 u8 3 253 u16 0 1 u8 1 2 0 0\n u16 1 u8 0 254 u16 0 20 u8 7 2 0 0\n", 5, 8);
            bench.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            // For a non-crafter the 20 rolls add up to 0, so every roll came out as 0.
            Assert.Equal(0, me.Thread.TempRegisters[1]);
            me.SetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)PellenorProfession.First, PellenorCraft.CrafterProf);
            bench.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            // As a crafter the total is above 0, so at least one roll reached the top value.
            Assert.True(me.Thread.TempRegisters[1] > 0);
        }

        [Fact]
        public void TheMaidsJobIsNotOfferedToThePlayerAndSheStillFindsIt()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            var bin = File(vm, "trashcan.iff");
            // The player's pie for the trash can holds Empty Trash alone.
            Assert.Equal(new[] { "Empty Trash" }, VMPieMenu.Build(vm, bin, me).Select(p => p.Name));
            vm.Tick();
            vm.Tick();
            var maid = vm.Entities.OfType<VMAvatar>().Single(a => a.PellenorStaffOf == bin.ObjectID);
            // Waits up to 30 ticks for the maid to turn to the bin. The null-conditional in the
            // assertion makes a maid with no action fail the assertion rather than throw.
            for (int i = 0; i < 30 && maid.Thread.ActiveAction?.Callee != bin; i++) vm.Tick();
            Assert.Equal("Empty Trash", maid.Thread.ActiveAction?.Name);
        }

        [Fact]
        public void AMaidSentToFeedAnObjectFeedsItFree()
        {
            var vm = Start();
            vm.Tick();
            vm.Tick();
            // The maid is found as staff of the trash can. Single throws unless there is exactly
            // one.
            var maid = vm.Entities.OfType<VMAvatar>().Single(a => a.PellenorStaffOf == File(vm, "trashcan.iff").ObjectID);
            // Feeding costs 5 (the feeder to the city), then marks the tank fed (attribute 0).
            var tank = Make(vm, "fishtank.iff", "OBJD 1 Tank\n u32 0x46495348 u16 0 1 1 0 u16 0\nTTAB 1 Tank\n u16 1 u16 4096 0 u32 0 0\n"
                + "TTAs 1 Tank\n u16 1 \"Feed Fish\"\nBHAV 4096 Interaction - Feed Fish\n u8 0 0 u16 2\n u16 5 u8 1 255 i16 5 u8 0 1 0 0 0 0\n"
                + " u16 1 u8 254 253 u16 0 1 u8 0 4 0 0\n", 6, 8);
            // Do returns true when the maid takes the order to run interaction 0 on the tank.
            Assert.True(PellenorMaid.Do(vm, maid, tank, 0));
            RunOut(vm, maid);
            // Attribute 0 at 1 means the routine got past the payment step to its end.
            Assert.Equal(1, tank.GetAttribute(0));
        }

        [Fact]
        public void AFishingSpotRollsACatchOfKindFourToSix()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            // Fish until something bites, at most 100 tries.
            var pond = Make(vm, "pond.iff", "OBJD 1 Pond\n u32 0x504F4E44 u16 0 1 1 0 u16 0\nTTAB 1 Pond\n u16 1 u16 4096 0 u32 0 0\n"
                + "TTAs 1 Pond\n u16 1 \"Fish\"\nBHAV 4096 Fish\n u8 0 1 u16 3\n u16 12 u8 254 1 u8 3 0 0 0 0 0 0 0\n"
                + " u16 1 u8 2 253 u16 0 1 u8 1 2 0 0\n u16 1 u8 0 255 u16 0 100 u8 7 2 0 0\n", 16, 14);
            pond.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            RunOut(vm, me);
            // Temp 0 holds the catch kind after the routine ends, and it must lie in 4..6.
            Assert.InRange(me.Thread.TempRegisters[0], 4, 6);
        }

        [Fact]
        public void AWateringCutMidwayCountsThePartPoured()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            var flowers = File(vm, "flowersoutdoor.iff");
            flowers.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            // 15 ticks of watering out of 30 frames, then a cancel.
            for (int i = 0; i < 15; i++) vm.Tick();
            me.Thread.CancelAction(me.Thread.ActiveAction.UID);
            int ticks = 0;
            // Counts the ticks the queue needs to drain after the cancel, up to 100.
            for (; ticks < 100 && me.Thread.Queue.Count > 0; ticks++) vm.Tick();
            // Half of the 30 frames poured; the can is not put down after the cut.
            Assert.Equal(50, flowers.GetAttribute(1));
            // The queue drains in one tick, and the MOVE attribute left at 0 shows the can was not
            // put down.
            Assert.Equal(1, ticks);
            Assert.Equal(0, flowers.GetAttribute(PellenorMoney.MOVE));
        }

        [Fact]
        public void AStoveCatchesFireOnlyWithNoChefHiredToIt()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            var stove = File(vm, "stove.iff");
            // Cooks up to 60 times and returns true as soon as any entity with the fire's GUID
            // exists. Repeated tries give a fire chance to happen.
            System.Func<bool> cookUntilFire = () =>
            {
                for (int i = 0; i < 60; i++)
                {
                    stove.PushUserInteraction(0, me, vm.Context, false, new short[4]);
                    RunOut(vm, me);
                    if (vm.Entities.Any(e => e.Object?.OBJ.GUID == 0x46495245)) return true;
                }
                return false;
            };
            // As loaded, the stove has a chef's look in attribute 40, so 60 cooks start no fire.
            Assert.False(cookUntilFire());
            // Nobody hired to it (no look in attribute 40).
            stove.SetAttribute(40, 0);
            Assert.True(cookUntilFire());
        }
    }
}
