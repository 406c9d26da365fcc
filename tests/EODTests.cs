/*
 * Opens object windows through the lot's EOD controller and checks where the live panel places
 * them and how they close. It also checks that modal dialogs capture clicks until removed and that
 * alert buttons run their handlers.
 */
using System.Linq;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Client.UI.Panels.EODs;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Xunit;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// The object windows (the lot control's EOD controller and the live panel that hosts them), and the dialogs and
    /// alerts on the screen the game starts.
    /// </summary>
    [Collection("Game")]
    public class EODTests
    {
        private const uint Laptop = 0x4C415054;

        private static VMNetEODMessageCmd Enter(uint plugin)
        {
            // An eod_enter message with no text data, as the lot sends when an object window
            // opens.
            return new VMNetEODMessageCmd { EventName = "eod_enter", PluginID = plugin, Binary = false, TextData = "" };
        }

        /// <summary>A button of our own in the top left corner, under the dialogs, counting its clicks.</summary>
        private static UIButton Probe(GameHarness g, int[] clicks)
        {
            // The probe sits under any dialog at (4, 4). The one-element array lets the click
            // handler count into state the test reads.
            var b = new UIButton(PellenorUI.FlatButton(40, 30, 6, null, 0)) { Position = new Vector2(4, 4) };
            b.OnButtonClick += e => clicks[0]++;
            g.Screen.Add(b);
            return b;
        }

        [Fact]
        public void AnEODMessageOpensItsPanelAboveTheBarAndItsCloseButtonRemovesIt()
        {
            using (var g = new GameHarness())
            {
                var lot = g.Screen.LotControl;
                var eods = lot.EODs;
                // The cashier window is pointed at the lot's first entity with that GUID before it
                // is opened.
                UICashierEOD.Laptop = lot.vm.Entities.First(e => e.Object?.OBJ?.GUID == Laptop);
                eods.OnEODMessage(Enter(1234u));
                // An unknown plugin id opens nothing.
                Assert.Null(eods.ActiveEOD);

                eods.OnEODMessage(Enter(UICashierEOD.PluginID));
                // A full frame lets the panel lay the new window out before its position is read.
                g.Frame();
                var eod = Assert.IsType<UICashierEOD>(eods.ActiveEOD);
                Assert.Same(g.Screen.ucp.LivePanel, eod.Parent);
                Assert.True(g.Screen.ucp.LivePanel.Visible);
                // The tall window's wells end 163 under its top, above the bar (38 high, 10 off the bottom).
                float top = eod.LocalPoint(Vector2.Zero).Y, bottom = eod.LocalPoint(new Vector2(0, 163)).Y;
                // 48 is the bar's 38 pixels plus its 10 from the bottom.
                Assert.True(top > 0 && bottom < g.Screen.ScreenHeight - 48, top + ".." + bottom);
                Assert.True(UILiveMode.PellenorEodTop > 0 && UILiveMode.PellenorEodTop < top);

                // The close button in the box's head line.
                g.Click(g.Screen.ucp.LivePanel.GetChildren().OfType<UIButton>().Single(b => b.Visible && b.Tooltip == "Close"));
                g.Frame();
                // Closing clears the active window and detaches it from the live panel.
                Assert.Null(eods.ActiveEOD);
                Assert.Null(eod.Parent);
            }
        }

        [Fact]
        public void AModalDialogTakesTheClicksUntilRemoved()
        {
            using (var g = new GameHarness())
            {
                var clicks = new int[1];
                var probe = Probe(g, clicks);
                var dialog = new UIDialog(UIDialogStyle.Close, true);
                dialog.SetSize(240, 120);
                int closed = 0;
                dialog.CloseButton.OnButtonClick += b => closed++;
                UIScreen.GlobalShowDialog(dialog, true);
                // One step puts the dialog in place before clicking.
                g.Step();

                g.Click(probe);
                g.Click(dialog.CloseButton);
                // While the dialog is up, the probe's click is taken by the dialog and never
                // counted.
                Assert.Equal(0, clicks[0]);
                Assert.Equal(1, closed);

                UIScreen.RemoveDialog(dialog);
                g.Click(probe);
                // Once removed, the dialog no longer blocks clicks.
                Assert.Equal(1, clicks[0]);
                Assert.Null(dialog.Parent);
                // The window is shared across tests, so the probe is taken off again.
                g.Screen.Remove(probe);
            }
        }

        [Fact]
        public void AnAlertsButtonsCallTheirHandlers()
        {
            using (var g = new GameHarness())
            {
                string said = "";
                UIAlert alert = null;
                // The alert is declared first so the X handler can remove it.
                alert = UIScreen.GlobalShowAlert(new UIAlertOptions
                {
                    Title = "Keep it?",
                    Message = "Keep your progress for $100?",
                    Buttons = new[]
                    {
                        new UIAlertButton(UIAlertButtonType.OK, b => said += "ok "),
                        new UIAlertButton(UIAlertButtonType.Cancel, b => said += "cancel "),
                        new UIAlertButton(UIAlertButtonType.X, b => { said += "x"; UIScreen.RemoveDialog(alert); }),
                    }
                }, true);
                g.Step();
                // The X is the close button and is not among ButtonElements.
                Assert.Equal(new[] { "OK", "Cancel" }, alert.ButtonElements.Select(b => b.Caption));
                g.Click(alert.ButtonElements[0]);
                g.Click(alert.ButtonElements[1]);
                g.Click(alert.CloseButton);
                // OK and Cancel run their handlers without closing the alert, which is why the X
                // click still reaches it.
                Assert.Equal("ok cancel x", said);
                Assert.Null(alert.Parent);

                // A lone OK without a handler closes its alert.
                var ok = UIScreen.GlobalShowAlert(new UIAlertOptions { Title = "Done", Message = "", Buttons = UIAlertButton.Ok() }, false);
                g.Step();
                g.Click(ok.ButtonElements[0]);
                Assert.Null(ok.Parent);
            }
        }
    }
}
