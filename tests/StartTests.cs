/*
 * Starts the shipped lot directly with a stub global link, without the game harness. It checks the
 * player's budget and that the four posts with a stored look have no workers yet. It then checks
 * that two ticks spawn one worker per post, with the cashier named and standing at its laptop's
 * Front.
 */
using System.Linq;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using Xunit;

namespace CYVEFEN.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheShippedLotsHiredPostsSpawnTheirWorkersOnTheNextTicks()
        {
            var link = new VMTSOGlobalLinkStub();
            var vm = CoreGameScreen.StartLot(CoreGameScreen.ContentFolder, link);
            var me = vm.GetAvatarByPersist(vm.MyUID);
            Assert.Equal(5000u, link.Budget(me.PersistID));
            var posts = vm.Entities.Where(PellenorStaff.HasLook).ToList();
            Assert.Equal(4, posts.Count);
            Assert.DoesNotContain(vm.Entities, PellenorStaff.IsStaff);

            // The first tick's staff rules send the hires, which the second tick's driver runs.
            vm.Tick();
            vm.Tick();
            var staff = vm.Entities.Where(PellenorStaff.IsStaff).Cast<VMAvatar>().ToList();
            // Both lists of ids are sorted before comparing, so each post must have exactly one
            // worker and no worker may belong to any other object.
            Assert.Equal(posts.Select(p => p.ObjectID).OrderBy(i => i), staff.Select(s => s.PellenorStaffOf).OrderBy(i => i));
            // Single throws unless exactly one worker belongs to a laptop.
            var cashier = staff.Single(s => PellenorStaff.IsLaptop(vm.GetObjectById(s.PellenorStaffOf)));
            Assert.Equal("Ana the Cashier", cashier.Name);
            Assert.Equal(PellenorStaff.Front(vm.GetObjectById(cashier.PellenorStaffOf)), cashier.Position);
        }
    }
}
