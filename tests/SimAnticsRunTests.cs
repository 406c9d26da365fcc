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
using Xunit;

namespace CYVEFEN.Tests
{
    /// <summary>The routine interpreter and the hooks its primitives and action queue reach, on the lot the game starts.</summary>
    public class SimAnticsRunTests
    {
        private VMTSOGlobalLinkStub Link = new VMTSOGlobalLinkStub();

        private VM Start()
        {
            return CoreGameScreen.StartLot(CoreGameScreen.ContentFolder, Link);
        }

        private static VMEntity File(VM vm, string name)
        {
            return vm.Entities.First(e => e.Object?.Resource?.MainIff?.Filename == name);
        }

        private static bool Beside(VMEntity a, VMEntity b)
        {
            return System.Math.Abs(a.Position.TileX - b.Position.TileX) <= 1 && System.Math.Abs(a.Position.TileY - b.Position.TileY) <= 1;
        }

        [Fact]
        public void AChefFillsTheBuffetThenCooksAtHisStoveThenClearsThePlates()
        {
            var vm = Start();
            var stove = File(vm, "stove.iff");
            var table = File(vm, "servingtable.iff");
            PellenorChef.SetSurface(stove, table);
            var plate = vm.Context.CreateObjectInstance(0xBF62F653, LotTilePos.FromBigTile(13, 10, 1), Direction.NORTH).BaseObject;
            var jobs = new List<string>();
            bool atStove = false;
            for (int i = 0; i < 3000 && !plate.Dead; i++)
            {
                vm.Tick();
                var chef = vm.Entities.OfType<VMAvatar>().FirstOrDefault(a => a.PellenorStaffOf == stove.ObjectID);
                var act = chef?.Thread.ActiveAction;
                if (act == null) continue;
                string job = act.Callee.Object.Resource.MainIff.Filename + ":" + act.Name;
                if (jobs.LastOrDefault() != job) jobs.Add(job);
                if (act.Name == "Serve Meal" && Beside(chef, stove)) atStove = true;
            }
            Assert.Equal(new[] { "buffettable.iff:Fill", "fridge.iff:Serve Meal", "foodplate.iff:Clean Up" }, jobs.Where(j => !j.StartsWith("goto")));
            Assert.True(atStove);
            Assert.Equal(1, File(vm, "buffettable.iff").GetAttribute(0));
            Assert.True(PellenorChef.IsFood(table.GetSlot(0)));
            Assert.True(plate.Dead);
        }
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
                easel.SetAttribute(0, 10);
                PellenorMoney.SetMaker(easel, me.PersistID);
                easel.PushUserInteraction(1, me, vm.Context, false, new short[4]);
                RunOut(vm, me);
            }
            // 50, then 5% less for the second payout of the same kind on the same day.
            Assert.Equal(5000u + 50 + 48, Link.Budget(me.PersistID));
        }

        [Fact]
        public void AnActionRefusedOnQueueingNeverStarts()
        {
            var vm = Start();
            var me = vm.GetAvatarByPersist(vm.MyUID);
            vm.Tick();
            vm.Tick();
            // A staffed till is for admins only.
            var laptop = File(vm, "computerslaptop.iff");
            me.AvatarState.Permissions = CYVEFEN.SimAntics.Model.TSOPlatform.VMTSOAvatarPermissions.Visitor;
            laptop.PushUserInteraction(0, me, vm.Context, false, new short[4]);
            Assert.Empty(me.Thread.Queue);
            // With the maid on the lot, cleaning up a plate is hers, not a player's; eating it is his.
            var plate = vm.Context.CreateObjectInstance(0xBF62F653, LotTilePos.FromBigTile(8, 9, 1), Direction.NORTH).BaseObject;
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
            VMThread.PellenorAskPicture = (v, who, e) => asked = e;
            try
            {
                easel.PushUserInteraction(0, me, vm.Context, false, new short[4]);
                vm.Tick();
            }
            finally
            {
                VMThread.PellenorAskPicture = null;
            }
            Assert.Same(easel, asked);
            Assert.Equal(me.PersistID, PellenorMoney.Maker(easel));
        }
    }
}
