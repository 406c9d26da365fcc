using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using Xunit;

namespace CYVEFEN.Tests
{
    [Collection("Game")]
    public class LayoutTests
    {
        /// <summary>A panel of the game with one button, as the layout finds it by name.</summary>
        private class TestPanel : UIContainer
        {
            public UIButton Go = new UIButton();
            public int Pressed;

            public TestPanel()
            {
                Go.OnButtonClick += b => Pressed++;
                Add(Go);
            }
        }

        private static PellenorUI.Line Line(string verb, string target, params string[] args)
        {
            var l = new PellenorUI.Line { Verb = verb, Target = target };
            foreach (var a in args) l.Args[a.Split('=')[0]] = a.Split('=')[1];
            return l;
        }

        [Fact]
        public void AToastShowsOnTheCurrentScreenAndGoesAfterItsTime()
        {
            using (var g = new GameHarness())
            {
                // Handed over from another thread, as the layout's reload does.
                System.Threading.Tasks.Task.Run(() => PellenorUI.Toast("Layout reloaded")).Wait();
                g.Step();
                var shown = g.Screen.GetChildren().OfType<UILabel>().SingleOrDefault(l => l.Caption == "Layout reloaded");
                Assert.NotNull(shown);
                for (int i = 0; i < CYVEFEN.Common.CYVEFENEnvironment.RefreshRate * 3; i++) g.Step();
                Assert.Null(shown.Parent);
            }
        }

        [Fact]
        public void APressLineClicksItsButtonOnlyWhenItsValueChanges()
        {
            using (var g = new GameHarness())
            {
                var panel = new TestPanel();
                g.Screen.Add(panel);
                PellenorUI.RegisterAs(panel, "testpress");
                var lines = new List<PellenorUI.Line> { Line("set", null, "on=1"), Line("press", "Go", "n=1") };
                PellenorUI.Sections["testpress"] = lines;
                PellenorUI.Version++;
                g.Step();
                g.Step();
                // The first value is only remembered.
                Assert.Equal(0, panel.Pressed);

                lines[1].Args["n"] = "2";
                PellenorUI.Version++;
                g.Step();
                g.Step();
                Assert.Equal(1, panel.Pressed);
                PellenorUI.Sections.Remove("testpress");
            }
        }
    }
}
