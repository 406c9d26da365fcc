/*
 * Runs the whole game through a GameHarness while the game server serves files from a fresh
 * temporary folder. The tests cover the F9 reload of the served layout and live settings, the
 * fetching of an icon missing locally, the city's answer to an inventory request and the away flag
 * after idle minutes. The constructor creates the folder and points PellenorServerFolder at it.
 * Dispose clears that setting, loads the layout and live settings back from the text captured when
 * the test began, and deletes the folder, so changes made in one test don't carry into the next.
 * Tests in the "Game" collection run one at a time, because the settings and layout they change
 * are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.Server;
using CYVEFEN.Server.Protocol.Electron.Packets;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Ninject;
using Xunit;
using static CYVEFEN.Tests.GameHarness;

namespace CYVEFEN.Tests
{
    /// <summary>The game server (served files), the city connection and the city's data, as the game reaches them.</summary>
    [Collection("Game")]
    public class ServerTests : IDisposable
    {
        /// <summary>The folder the game server serves during a test.</summary>
        private string Served = Path.Combine(Path.GetTempPath(), "cyvefen-served-" + Guid.NewGuid().ToString("N"));
        /// <summary>The built-in layout and live settings, put back after each test.</summary>
        private string Layout = Text(typeof(PellenorUI)), Live = Text(typeof(PellenorLive));

        public ServerTests()
        {
            Directory.CreateDirectory(Served);
            GlobalSettings.Default.PellenorServerFolder = Served;
        }

        public void Dispose()
        {
            GlobalSettings.Default.PellenorServerFolder = "";
            PellenorUI.Load(Layout);
            PellenorLive.Load(Live);
            Directory.Delete(Served, true);
        }

        /// <summary>
        /// Reads the non-public static LastText field by reflection. Dispose passes these captured
        /// values back to Load.
        /// </summary>
        private static string Text(Type t)
        {
            return (string)t.GetField("LastText", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Looks only at the screen's direct children. It returns null until the toast exists,
        /// which is what StepUntil waits on.
        /// </summary>
        private static UILabel Toast(GameHarness g, string text)
        {
            return g.Screen.GetChildren().OfType<UILabel>().FirstOrDefault(l => l.Caption == text);
        }

        /// <summary>
        /// Walks depth-first, yielding each element before its descendants, because the served
        /// label sits nested inside ucp rather than directly under it.
        /// </summary>
        private static IEnumerable<UIElement> All(UIContainer c)
        {
            foreach (var e in c.GetChildren())
            {
                yield return e;
                if (e is UIContainer inner) foreach (var x in All(inner)) yield return x;
            }
        }

        [Fact]
        public void F9AppliesTheServedLayout()
        {
            using (var g = new GameHarness())
            {
                // Appends a [ucp] section to the built-in layout, so the served file differs from
                // the current one and adds a label whose presence proves it was applied.
                File.WriteAllText(Path.Combine(Served, "pellenor-ui.txt"),
                    Layout + "\n[ucp]\nlabel served in=bar x=c0 y=-20 w=200 h=16 text=\"Served layout\"\n");
                // Version is compared before and after to tell an applied layout from one left as
                // it was.
                int was = PellenorUI.Version;
                g.Step(Keys.F9);
                StepUntil(g, () => Toast(g, "Layout reloaded") != null);

                Assert.NotEqual(was, PellenorUI.Version);
                Assert.Contains(PellenorUI.Sections["ucp"], l => l.Verb == "label" && l.Target == "served");
                Assert.Contains(All(g.Screen.ucp).OfType<UILabel>(), l => l.Caption == "Served layout");
            }
        }

        [Fact]
        public void F9SaysWhenNothingIsServed()
        {
            using (var g = new GameHarness())
            {
                int was = PellenorUI.Version;
                g.Step(Keys.F9);
                // No file is served here, so the fetch fails, the toast says so and the version is
                // unchanged.
                StepUntil(g, () => Toast(g, "Could not reach the server") != null);
                Assert.Equal(was, PellenorUI.Version);
            }
        }

        [Fact]
        public void AnOversizedServedLayoutIsRefused()
        {
            using (var g = new GameHarness())
            {
                // Over the 200,000 bytes the layout may have; the live settings beside it are taken.
                File.WriteAllText(Path.Combine(Served, "pellenor-ui.txt"), Layout + "\n#" + new string('x', 200000) + "\n");
                // The served live settings differ from the built-in ones by afk.minutes=7.
                File.WriteAllText(Path.Combine(Served, "pellenor-panel.txt"), Live + "\nafk.minutes=7\n");
                int was = PellenorUI.Version;
                g.Step(Keys.F9);
                // The toast reports no change because the layout was refused. Reading back 7
                // rather than the default 5 shows the settings file was still applied.
                StepUntil(g, () => Toast(g, "Layout reloaded (no change)") != null);
                Assert.Equal(was, PellenorUI.Version);
                Assert.Equal(7f, PellenorLive.F("afk.minutes", 5f));
            }
        }

        [Fact]
        public void AnIconMissingHereIsFetchedFromTheServerSavedAndUsed()
        {
            using (var g = new GameHarness())
            {
                // A random name ensures the icon cannot already be in the local content folder, so
                // the first lookup misses.
                string name = "served-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Directory.CreateDirectory(Path.Combine(Served, "pellenor-icons"));
                using (var tex = new Texture2D(GameFacade.GraphicsDevice, 4, 4))
                using (var f = File.Create(Path.Combine(Served, "pellenor-icons", name + ".png")))
                {
                    // A 4×4 texture has 16 pixels, all set to white.
                    tex.SetData(Enumerable.Repeat(Color.White, 16).ToArray());
                    tex.SaveAsPng(f, 4, 4);
                }
                string saved = Path.Combine(CYVEFEN.Common.CYVEFENEnvironment.ContentDir, "UI/pellenor", name + ".png");
                try
                {
                    // Asking for a button with the unknown icon is what records the miss in
                    // IconMasks and starts the fetch.
                    PellenorUI.MakeButton(24, 24, 6f, name, 16f);
                    // The miss is remembered until the fetched file is in place.
                    Assert.True(PellenorUI.IconMasks.ContainsKey(name));
                    StepUntil(g, () => !PellenorUI.IconMasks.ContainsKey(name));

                    Assert.True(File.Exists(saved));
                    PellenorUI.MakeButton(24, 24, 6f, name, 16f);
                    // Once the file is saved, the same request finds the icon, and its mask has 16
                    // entries, matching the 4×4 image's pixel count.
                    Assert.Equal(16, PellenorUI.IconMasks[name].Length);
                }
                finally
                {
                    // The fetched file lands in the shared content folder, so it is removed even
                    // when an assertion fails.
                    File.Delete(saved);
                }
            }
        }

        [Fact]
        public void TheCityAnswersAnInventoryRequestWithTheAvatarsStacks()
        {
            using (var g = new GameHarness())
            {
                var net = CYVEFENFacade.Kernel.Get<CYVEFEN.Client.Network.Network>();
                // The global link's store is the city's: a stack given there is in the answer.
                var link = (VMTSOGlobalLinkStub)CYVEFENFacade.Kernel.Get<IVMTSOGlobalLink>();
                // Adds a fourth stack to the player's list in the stub link, which is the store
                // the city answers from.
                link.ItemStacks[g.Screen.vm.MyUID].Add(new ItemStack { Slot = 3, ItemID = "gem", Name = "Gem", Quantity = 1, MaxStack = 5 });
                InventoryResponse got = null;
                net.OnInventoryResponse += r => got = r;

                // The answer is not delivered on Write; it arrives during the next harness step,
                // which is why got is still null before g.Step.
                net.CityClient.Write(new InventoryRequest { Type = InventoryRequestType.GET_ITEMS });
                Assert.Null(got);
                g.Step();

                Assert.Equal(InventoryResponseType.ITEMS, got.Type);
                // The first three stacks are already in the player's list; the Gem added above
                // comes last.
                Assert.Equal(new[] { "Clay", "Rope", "Wood plank", "Gem" }, got.Items.Select(i => i.Name));
                Assert.Equal(12u, got.Items[0].Quantity);
                // Quantity and colour are read from the first stack, Clay, showing the existing
                // stacks' fields travel through the response.
                Assert.Equal(0xC0392Bu, got.Items[0].IconColor);
            }
        }

        [Fact]
        public void AfterAfkMinutesWithoutInputThePlayerIsAwayInTheCity()
        {
            using (var g = new GameHarness())
            {
                var city = CYVEFENFacade.Kernel.Get<CityServerStub>();
                uint me = g.Screen.vm.MyUID;
                Assert.Equal(me, g.Screen.gizmo.CurrentAvatar.Value.Avatar_Id);
                // Bit 2 of Avatar_PrivacyMode is the flag under test; it starts clear.
                Assert.Equal(0, city.GetAvatar(me).Avatar_PrivacyMode & 2);

                // 0.0005 minutes is 0.03 seconds, so the idle limit passes within a few steps.
                PellenorLive.Load(Live + "\nafk.minutes=0.0005\n");
                StepUntil(g, () => (city.GetAvatar(me).Avatar_PrivacyMode & 2) != 0);
                // The client's own record of the current avatar follows the city's change.
                Assert.Equal(2, g.Screen.gizmo.CurrentAvatar.Value.Avatar_PrivacyMode & 2);
            }
        }
    }
}
