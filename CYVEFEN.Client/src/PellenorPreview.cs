/*
 * Turns a live setting into an on-screen preview. Tick polls the "ui.preview" value, and when it
 * changes it hands the trimmed, lower-cased name to Open. Open first tears down whatever the
 * previous preview showed. It removes the dialog held in Shown, clears the net-status and
 * needs-tip previews, and always calls OpenEod, with the name after "eod:" or with null, so a
 * stale object panel is closed even when the next preview is a plain dialog. Plain dialogs are
 * built in one switch from hard-coded values, with Sample supplying candidate lists. Object panels
 * are looked up in the Eods table, opened through a synthetic enter message to the lot's panel
 * controller, and then filled by the panel's own sample method. Shown and EodShown are the only
 * record of what is open, so any path that opens or fails to open something must keep them in
 * step.
 */
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using Ninject;
using System.Collections.Generic;

namespace CYVEFEN.Client.UI.Panels
{
    // Proof and design tool, only on a design-mode install (see PellenorUI.DesignOn). When the live setting
    // "ui.preview" names a dialog, that dialog opens with sample data, ready for a screenshot.
    // Names: vote nominate freevote rate run ratings hintalert hintwindow chatchannel jobinfo credits login
    // netstatus needstip money banner lotbuy lotcategory stand fridge skillmode bonus timeout modmenu join
    // donate colorpicker, or eod:<name> (see OpenEod).
    public static class PellenorPreview
    {
        /// <summary>
        /// The dialog the last preview put on screen; the next Open removes it. Cases that show no
        /// dialog leave it null, so nothing is removed for them. These are netstatus, needstip, any
        /// eod: name, a hint file that fails to load, and timeout or donate when no lot is loaded.
        /// </summary>
        static CYVEFEN.Client.UI.Framework.UIElement Shown;
        /// <summary>
        /// True once OpenEod has sent a preview enter message. OpenEod checks it first, to close
        /// that panel and reset the controller's preview fields. It is set before the message is
        /// sent and cleared again if the controller leaves no panel open.
        /// </summary>
        static bool EodShown;
        /// <summary>
        /// Sample names shared by Sample, which indexes them modulo the array length so any
        /// candidate count works, and by the ratings preview.
        /// </summary>
        static string[] Names = new string[] { "Mortimer Goth", "Bella Goth", "Bob Newbie", "Betty Newbie", "Don Lothario",
                                                "Nina Caliente", "Dina Caliente", "Daniel Pleasant", "Mary-Sue Pleasant" };
        /// <summary>
        /// Meant to be called repeatedly. It does nothing unless design mode is on, and acts only
        /// when the raw setting differs from the last value seen in Was. The comparison uses the
        /// untrimmed text, so changing only case or spaces reopens the same preview. Clearing the
        /// setting to empty calls Open(""), which closes the current preview and matches no case.
        /// </summary>
        public static void Tick()
        {
            if (!PellenorUI.DesignOn) return;
            // S gets "" as the default when the setting is absent, and ?? catches a null result,
            // so name is never null and the Trim below cannot throw.
            var name = PellenorLive.S("ui.preview", "") ?? "";
            if (name == Was) return;
            // Was is updated before Open runs, so a name whose Open throws is not retried on every
            // tick; it reopens only after the setting changes again.
            Was = name;
            // Any exception from building a preview is swallowed here, so a broken sample cannot
            // escape Tick.
            try { Open(name.Trim().ToLowerInvariant()); }
            catch (System.Exception) { }
            // Set on every change, whether Open succeeded, failed, or only closed the last
            // preview.
            PellenorUI.ShotIn = 150;
        }

        /// <summary>
        /// Builds a list of n candidates. With hoods set they are numbered neighborhoods 1..n, all
        /// unrated. Otherwise they are characters. For example, Sample(4, 123, false) gives IDs
        /// 123, 900001, 900002 and 900003, and ratings 150, 230, 310 and unrated (i % 4 == 3). With
        /// me = 0 the first ID falls back to 900000.
        /// </summary>
        static CYVEFEN.Server.Protocol.Electron.Packets.NhoodCandidateList Sample(int n, uint me, bool hoods)
        {
            // Candidates is created here because the loop adds to it at once; n = 0 returns an
            // empty list.
            var r = new CYVEFEN.Server.Protocol.Electron.Packets.NhoodCandidateList { Candidates = new System.Collections.Generic.List<CYVEFEN.Server.Protocol.Electron.Packets.NhoodCandidate>() };
            // Only the first entry gets term number 1, and only the second gets a previous
            // neighborhood ID of 3. Messages alternate long and short, starting with the long one
            // at index 0. The -1 rating is cast to uint at run time, so under default unchecked
            // arithmetic it becomes uint.MaxValue.
            for (int i = 0; i < n; i++)
                r.Candidates.Add(new CYVEFEN.Server.Protocol.Electron.Packets.NhoodCandidate
                {
                    // one id per candidate; the first is the player's own character when known
                    ID = hoods ? (uint)(i + 1) : (i == 0 && me != 0 ? (uint)me : (uint)(900000 + i)),
                    Name = hoods ? ("Neighborhood " + (i + 1)) : Names[i % Names.Length],
                    // -1 is unrated
                    Rating = (uint)(hoods ? -1 : ((i % 4) == 3 ? -1 : (150 + i * 80))),
                    TermNumber = (uint)(i == 0 ? 1 : 0),
                    LastNhoodID = (uint)(i == 1 ? 3 : 0),
                    LastNhoodName = "Old Town",
                    Message = (i % 2 == 0) ? ("If you vote for me, I promise new benches, a bigger park and a party every Friday. " +
                                               "Nobody will be bored again.") : "More trees. Less noise."
                });
            return r;
        }

        /// The object panels that can be previewed by name. An owner's variant shares the player's plugin id.
        static System.Collections.Generic.Dictionary<string, object[]> Eods = new System.Collections.Generic.Dictionary<string, object[]>
        {
            //                    PluginID    Height Length Tips Timer Buttons Expandable Expanded TopPanelButtons
            { "trade",      new object[]{ 2306835189u, 4, 3, 0, 0, 0x00, 0, 0, 0 } },
            { "dresser",    new object[]{ 2335178856u, 1, 2, 0, 0, 0x02, 0, 0, 0 } },
            { "door",       new object[]{ 174715551u, 0, 0, 0, 0, 0x00, 0, 0, 0 } },
            { "pizza",      new object[]{ 3930566201u, 1, 2, 1, 1, 0x00, 0, 0, 0 } },
            { "makeover",   new object[]{ 118798891u, 1, 2, 1, 0, 0x00, 0, 0, 0 } },
            { "cashier",    new object[]{ 118798892u, 1, 2, 0, 0, 0x00, 0, 0, 0 } },
            { "slots",      new object[]{ 3408402891u, 2, 2, 1, 0, 0x01, 1, 1, 0 } },
            { "slotsowner", new object[]{ 3408402891u, 0, 2, 1, 0, 0x00, 0, 0, 0 } },
            { "signs",      new object[]{ 711153312u, 1, 2, 0, 0, 0x00, 0, 0, 0 } },
            { "dance",      new object[]{ 1247537323u, 1, 2, 0, 0, 0x00, 0, 0, 0 } },
            { "paper",      new object[]{ 3393290758u, 0, 2, 2, 0, 0x00, 0, 0, 0 } },
            { "rackowner",  new object[]{ 727187979u, 1, 2, 1, 0, 0x02, 0, 0, 0 } },
            { "rack",       new object[]{ 3410568837u, 1, 2, 1, 0, 0x02, 0, 0, 0 } },
            { "scoreboard", new object[]{ 155838104u, 0, 2, 0, 0, 0x00, 0, 0, 0 } },
            { "trunk",      new object[]{ 2858301148u, 1, 2, 0, 0, 0x01, 0, 0, 0 } },
            { "war",         new object[]{ 761539897u, 1, 2, 0, 0, 0x00, 0, 0, 0 } },
            { "timer",       new object[]{ 2858811038u, 0, 2, 0, 0, 0x00, 0, 0, 0 } },
            { "card",        new object[]{ 2304515307u, 1, 2, 1, 0, 0x00, 0, 0, 0 } },
            { "band",        new object[]{ 2329921442u, 2, 2, 1, 1, 0x02, 0, 1, 0 } },
            { "roulette",    new object[]{ 187329411u, 1, 2, 1, 1, 0x01, 0, 0, 0 } },
            { "rouletteowner", new object[]{ 187329411u, 0, 2, 1, 0, 0x00, 0, 0, 0 } },
            { "blackjack",   new object[]{ 724550932u, 2, 2, 1, 1, 0x02, 0, 1, 0 } },
            { "blackjackowner", new object[]{ 724550932u, 0, 2, 1, 0, 0x00, 0, 0, 0 } },
            { "maze",       new object[]{ 1243896354u, 1, 2, 0, 1, 0x00, 0, 0, 0 } },
            { "ncdance",     new object[]{ 3965048581u, 1, 2, 0, 0, 0x00, 0, 0, 0 } },
            { "dj",          new object[]{ 1817998677u, 1, 2, 0, 0, 0x00, 0, 0, 0 } },
            { "news",        new object[]{ 4096u, 2, 2, 0, 0, 0x00, 1, 0, 0 } },
            { "holdem",      new object[]{ 4097u, 2, 2, 1, 1, 0x02, 0, 1, 0 } },
            { "holdemowner", new object[]{ 4097u, 0, 2, 1, 0, 0x00, 0, 0, 0 } },
            { "bulletin",    new object[]{ 4099u, 0, 3, 0, 0, 0x00, 0, 0, 0 } },
            { "buzzer",      new object[]{ 4101u, 1, 2, 1, 1, 0x00, 0, 0, 0 } },
            { "buzzerhost", new object[]{ 4102u, 3, 2, 1, 1, 0x00, 0, 0, 0 } },
            { "property",    new object[]{ 8192u, 3, 1, 1, 0, 0x00, 0, 1, 0 } }
        };

        // The panel by name, with optional suffixes: ":fold", ":them" (the trade partner's side),
        // ":perm"/":read"/":write" for the signs panel, and ":code"/":pay" for the door panel.
        // A null name only closes the previous preview panel.
        static void OpenEod(string name)
        {
            // Works only on the in-game screen with a lot loaded. Anywhere else it returns before
            // closing anything and leaves EodShown as it was.
            var screen = CYVEFEN.Client.UI.Framework.UIScreen.Current as CYVEFEN.Client.UI.Screens.CoreGameScreen;
            var lot = screen?.LotControl;
            if (lot == null || lot.EODs == null) return;
            var ctrl = lot.EODs;
            // close whatever the last preview opened
            if (EodShown)
            {
                // The flag and the controller's preview fields, message text and time text are
                // reset even if CloseEOD throws, so the next panel starts from blank texts.
                EodShown = false;
                // CloseEOD is called only while the controller's own preview flag is set;
                // otherwise only the fields below are reset.
                if (ctrl.PellenorPreview)
                {
                    try { ctrl.CloseEOD(); }
                    catch (System.Exception) { }
                }
                ctrl.PellenorPreview = false;
                ctrl.PellenorPreviewFold = false;
                ctrl.EODMessage = "";
                ctrl.EODTime = "";
            }
            // Open passes null for every non-eod preview, so for those the call stops after the
            // close.
            if (name == null) return;
            // Suffixes are stripped from the end in a fixed order: ":fold", then ":them", then one
            // of ":perm"/":read"/":write", then one of ":code"/":pay". A name must carry them in
            // the reverse order. For example, "signs:perm:fold" gives signs with fold set and full
            // = 3. By contrast, "trade:fold:them" strips ":them", leaves "trade:fold" and finds no
            // table entry.
            var fold = name.EndsWith(":fold");
            if (fold) name = name.Substring(0, name.Length - 5);
            var prefix = name.EndsWith(":them");
            if (prefix) name = name.Substring(0, name.Length - 5);
            // full is read only by the signs sample: 4 with no suffix, 3 for ":perm", 2 for
            // ":read" and 1 for ":write".
            var full = 4;
            if (name.EndsWith(":perm")) { full = 3; name = name.Substring(0, name.Length - 5); }
            else if (name.EndsWith(":read")) { full = 2; name = name.Substring(0, name.Length - 5); }
            else if (name.EndsWith(":write")) { full = 1; name = name.Substring(0, name.Length - 6); }
            // code is read only by the door sample: 0 with no suffix, 1 for ":code" and 2 for
            // ":pay". Suffixes are not checked against the panel, so "trade:code" opens the trade
            // panel and the value is never used.
            var code = 0;
            if (name.EndsWith(":code")) { code = 1; name = name.Substring(0, name.Length - 5); }
            else if (name.EndsWith(":pay")) { code = 2; name = name.Substring(0, name.Length - 4); }
            object[] row;
            // The lookup uses the fully stripped name. An object panel that is already open blocks
            // the preview, whether it is a real panel or an earlier preview that was not closed
            // above. Table keys must be unique: the collection initializer adds each row, and a
            // duplicate would make the class fail to initialize.
            if (!Eods.TryGetValue(name, out row) || ctrl.ActiveEOD != null) return;
            if (screen.ucp.CurrentPanel != 1) screen.ucp.SetPanel(1);
            // The preview flags are set before the enter message, so they are in place while the
            // controller handles it. EodShown is set now so that the next call closes whatever
            // this message opens.
            ctrl.PellenorPreviewNext = true;
            ctrl.PellenorPreviewFold = fold;
            EodShown = true;
            // A synthetic eod_enter event for the row's plugin id, with empty text data. row[0] is
            // unboxed as uint, so each table entry must keep its u suffix. Otherwise this cast
            // throws, and the exception is swallowed in Open.
            ctrl.OnEODMessage(new CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetEODMessageCmd
            {
                EventName = "eod_enter",
                PluginID = (uint)row[0], Binary = false, TextData = ""
            });
            // A message the controller just dropped leaves nothing open to fill in.
            if (ctrl.ActiveEOD == null)
            {
                // All three flags are cleared, so the next call neither tries to close a panel nor
                // leaves the controller marked as previewing.
                ctrl.PellenorPreview = false;
                ctrl.PellenorPreviewNext = false;
                EodShown = false;
                return;
            }
            // The sample message and time text are filled only when the row's Tips or Timer column
            // is non-zero, matching the modes set below. These columns are unboxed as int, so
            // table values other than the plugin id must stay plain int literals.
            ctrl.EODMessage = ((int)row[3] != 0) ? "A line of text from the object." : "";
            ctrl.EODTime = ((int)row[4] != 0) ? " 1:30" : "";
            // Each option is cast from the row's int column in table order. TopPanelLength is
            // always Full whatever the row holds, while TopPanelButtons still comes from the last
            // column.
            ctrl.ShowEODMode(new CYVEFEN.Client.UI.Panels.EODs.EODLiveModeOpt
            {
                Height = (CYVEFEN.Client.UI.Panels.EODs.EODHeight)(int)row[1],
                Length = (CYVEFEN.Client.UI.Panels.EODs.EODLength)(int)row[2],
                Tips = (CYVEFEN.Client.UI.Panels.EODs.EODTextTips)(int)row[3],
                Timer = (CYVEFEN.Client.UI.Panels.EODs.EODTimer)(int)row[4],
                Buttons = (byte)(int)row[5],
                Expandable = (int)row[6] != 0,
                Expanded = (int)row[7] != 0,
                TopPanelLength = CYVEFEN.Client.UI.Panels.EODs.EODLength.Full,
                TopPanelButtons = (byte)(int)row[8]
            });
            // each panel is filled with its own sample data
            (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIDresserEOD)?.PellenorPreviewSample();
            (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIPermissionDoorEOD)?.PellenorPreviewSample(code);
            (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIPizzaMakerEOD)?.PellenorPreviewSample();
            // Dresser, door and pizza above are matched by panel type alone. From here on the name
            // is checked as well, because an owner variant opens the same panel type with the same
            // plugin id and needs a different call. For example, "slots" calls
            // PellenorPreviewSample on a UISlotsEOD, while "slotsowner" calls PellenorPreviewOwner
            // on the same type. If the open panel is of another type, the cast yields null and the
            // call is skipped.
            if (name == "signs") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UISignsEOD)?.PellenorPreviewSample(full);
            if (name == "slots") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UISlotsEOD)?.PellenorPreviewSample();
            if (name == "slotsowner") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UISlotsEOD)?.PellenorPreviewOwner();
            if (name == "roulette") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIRouletteEOD)?.PellenorPreviewSample();
            if (name == "rouletteowner") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIRouletteEOD)?.PellenorPreviewOwner();
            if (name == "blackjack") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIBlackjackEOD)?.PellenorPreviewSample();
            if (name == "blackjackowner") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIBlackjackEOD)?.PellenorPreviewOwner();
            if (name == "holdem") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIHoldEmCasinoEOD)?.PellenorPreviewSample();
            if (name == "holdemowner") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIHoldEmCasinoEOD)?.PellenorPreviewOwner();
            // The two rack rows carry different plugin ids but get the same sample call.
            if (name == "rack" || name == "rackowner") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIAbstractRackEOD)?.PellenorPreviewSample();
            if (name == "property") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIPropertySelectEOD)?.PellenorPreviewSample();
            if (name == "buzzerhost") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIGameshowBuzzerHostEOD)?.PellenorPreviewSample();
            if (name == "buzzer") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIGameshowBuzzerPlayerEOD)?.PellenorPreviewSample();
            if (name == "bulletin") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIBulletinEOD)?.PellenorPreviewSample();
            if (name == "news") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UINewspaperEOD)?.PellenorPreviewSample();
            if (name == "dj") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIDJStationEOD)?.PellenorPreviewSample();
            if (name == "ncdance") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UINCDanceFloorEOD)?.PellenorPreviewSample();
            if (name == "maze") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UITwoPersonJobObjectMazeEOD)?.PellenorPreviewSample();
            if (name == "band") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIBandEOD)?.PellenorPreviewSample();
            if (name == "card") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIGameCompDrawACardPluginEOD)?.PellenorPreviewSample();
            if (name == "timer") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UITimerPluginEOD)?.PellenorPreviewSample();
            if (name == "scoreboard") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIScoreboardEOD)?.PellenorPreviewSample();
            if (name == "trunk") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UITrunkEOD)?.PellenorPreviewSample();
            if (name == "war") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIWarGameEOD)?.PellenorPreviewSample();
            if (name == "paper") (ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UIPaperChaseEOD)?.PellenorPreviewSample();
            // ":them" shows the trade from the partner's side, with the player's own character as the partner
            if (prefix)
            {
                // Only the trade panel acts on ":them"; on any other panel the flag has no effect.
                var trade = ctrl.ActiveEOD as CYVEFEN.Client.UI.Panels.EODs.UISecureTradeEOD;
                {
                    uint me = 0;
                    // If the character id cannot be read it stays 0, and PellenorPreviewThem is
                    // not called.
                    try { me = CYVEFEN.Client.CYVEFENFacade.Kernel.Get<CYVEFEN.Client.Network.Network>().MyCharacter; } catch (System.Exception) { }
                    if (trade != null && me != 0) trade.PellenorPreviewThem(me);
                }
            }
        }

        /// Opens a dialog by name with sample data; eod:<name> opens an object panel instead (see OpenEod).
        public static void Open(string what)
        {
            // Whatever the last preview opened is closed first
            if (Shown != null)
            {
                // Shown is cleared even if RemoveDialog throws, so the next preview never tries to
                // remove the same dialog again.
                try { CYVEFEN.Client.UI.Framework.UIScreen.RemoveDialog(Shown); } catch (System.Exception) { }
                Shown = null;
            }
            // The net-status text and the needs tip are cleared on every call, because those
            // previews show no dialog that Shown could track.
            UINetStatusTray.PellenorPreview = null;
            try { (CYVEFEN.Client.UI.Framework.UIScreen.Current as CYVEFEN.Client.UI.Screens.CoreGameScreen)?.ucp?.PellenorLivePanel?.PellenorPreviewTip(null); } catch (System.Exception) { }
            // OpenEod runs on every call. With the name after "eod:" it closes the old panel and
            // opens the new one. With null it only closes, so switching from a panel preview to a
            // dialog preview removes the panel.
            try { OpenEod(what.StartsWith("eod:") ? what.Substring(4) : null); } catch (System.Exception) { }
            // An eod: name shows no dialog, so Shown stays null for it.
            if (what.StartsWith("eod:")) return;
            // me stays 0 if the network service or character id cannot be fetched; Sample and
            // UIRatingList receive that value unchanged.
            uint me = 0; try { me = CYVEFEN.Client.CYVEFENFacade.Kernel.Get<CYVEFEN.Client.Network.Network>().MyCharacter; } catch (System.Exception) { }
            // An alert holding the given container, with OK and Cancel or no buttons.
            System.Func<string, string, int, UIContainer, bool, UIAlert> Alert = (title, text, width, inside, okCancel) =>
            {
                // d is declared before the call so the button callbacks capture the variable,
                // which holds the alert by the time any button is clicked. OK and Cancel both only
                // remove it.
                UIAlert d = null;
                d = UIScreen.GlobalShowAlert(new UIAlertOptions
                {
                    Title = title, Message = text, Width = width, GenericAddition = inside,
                    Buttons = okCancel ? new[] { new UIAlertButton(UIAlertButtonType.OK, (b) => UIScreen.RemoveDialog(d)), new UIAlertButton(UIAlertButtonType.Cancel, (b) => UIScreen.RemoveDialog(d)) } : new UIAlertButton[] { }
                }, false);
                d.Opacity = 1.0f;
                return d;
            };
            switch (what)
            {
                case "vote":
                {
                    CYVEFEN.Client.UI.Panels.Neighborhoods.UIVoteContainer vc;
                    {
                        // Four candidates in a button-less alert 600 wide. Casting a vote removes
                        // the dialog through OnVote.
                        vc = new CYVEFEN.Client.UI.Panels.Neighborhoods.UIVoteContainer(Sample(4, me, false));
                        var d = Alert(CYVEFEN.Client.GameFacade.Strings.GetString("f118", "4"), CYVEFEN.Client.GameFacade.Strings.GetString("f118", "5"), 600, vc, false);
                        vc.OnVote += (id) => UIScreen.RemoveDialog(d);
                        vc.InjectClose();
                        Shown = d;
                    }
                    break;
                }
                case "nominate":
                    // Nine candidates, so the nine shared names are each used once. The container
                    // sits in an OK/Cancel alert whose message string is filled with a fixed
                    // neighborhood wording.
                    Shown = Alert(CYVEFEN.Client.GameFacade.Strings.GetString("f118", "12"), CYVEFEN.Client.GameFacade.Strings.GetString("f118", "13", new[] { "your neighborhood" }), 440, new CYVEFEN.Client.UI.Panels.Neighborhoods.UINominationSelectContainer(Sample(9, me, false)), true);
                    break;
                case "freevote":
                    // The same selection container as nominate, but over numbered neighborhoods
                    // from Sample with hoods set, and with its extra flag set.
                    Shown = Alert(CYVEFEN.Client.GameFacade.Strings.GetString("f118", "25"), CYVEFEN.Client.GameFacade.Strings.GetString("f118", "26"), 440, new CYVEFEN.Client.UI.Panels.Neighborhoods.UINominationSelectContainer(Sample(9, me, true), true), true);
                    break;
                case "rate":
                    // rate and run share UIRatingContainer and differ only in its flag and the
                    // strings used.
                    Shown = Alert(CYVEFEN.Client.GameFacade.Strings.GetString("f115", "53"), CYVEFEN.Client.GameFacade.Strings.GetString("f115", "54"), 450, new CYVEFEN.Client.UI.Panels.Neighborhoods.UIRatingContainer(true), true);
                    break;
                case "run":
                    Shown = Alert(CYVEFEN.Client.GameFacade.Strings.GetString("f118", "17"), CYVEFEN.Client.GameFacade.Strings.GetString("f118", "18"), 450, new CYVEFEN.Client.UI.Panels.Neighborhoods.UIRatingContainer(false), true);
                    break;
                case "ratings":
                    {
                        var rl = new CYVEFEN.Client.UI.Panels.Neighborhoods.UIRatingList(me);
                        // Seven scores are handed in with the nine shared names, on a rating list
                        // built for the player's id.
                        rl.PellenorSample(new[] { 10, 7, 3, 9, 5, 8, 1 }, Names);
                        Shown = UIScreen.GlobalShowAlert(new UIAlertOptions { Title = CYVEFEN.Client.GameFacade.Strings.GetString("f118", "23", new[] { "Mortimer Goth" }), Message = CYVEFEN.Client.GameFacade.Strings.GetString("f118", "24", new[] { "Mortimer Goth" }), GenericAddition = rl, Width = 530 }, false);
                        break;
                    }
                case "hintalert":
                    {
                        // If the hint file does not load, nothing is shown and Shown stays null.
                        var hint = CYVEFEN.Client.CYVEFENFacade.Hints.LoadHint("ui_buildmode.json");
                        if (hint != null)
                        {
                            var a = new CYVEFEN.Client.UI.Hints.UIHintAlert(hint);
                            UIScreen.GlobalShowDialog(a, true);
                            Shown = a;
                        }
                        break;
                    }
                case "hintwindow":
                    {
                        var w = new CYVEFEN.Client.UI.Hints.UIHintWindow();
                        UIScreen.GlobalShowDialog(w, true);
                        Shown = w;
                        break;
                    }
                case "chatchannel":
                    {
                        var chat = new CYVEFEN.Client.UI.Panels.Chat.UIChatCategoryDialog(new CYVEFEN.SimAntics.Model.TSOPlatform.VMTSOChatChannel
                        {
                            ID = 3, Name = CYVEFEN.Client.GameFacade.Strings.GetString("f113", "41"), Description = CYVEFEN.Client.GameFacade.Strings.GetString("f113", "42")
                        }, true);
                        UIScreen.GlobalShowDialog(chat, true);
                        Shown = chat;
                        break;
                    }
                case "jobinfo":
                    {
                        var ji = new CYVEFEN.Client.UI.Panels.Profile.UIJobInfo(new CYVEFEN.Client.UI.Panels.Profile.JobInformation(3, 1, 40));
                        // The job window opens through its own Show method rather than
                        // GlobalShowDialog. The next Open still removes it through RemoveDialog,
                        // like the others.
                        ji.Show();
                        Shown = ji;
                        break;
                    }
                // The credits window, centred on the screen and left open.
                case "credits":
                    {
                        CYVEFEN.Client.UI.Screens.PellenorCreditsPanel panel = null;
                        // panel is declared first so the close callback can refer to it.
                        panel = new CYVEFEN.Client.UI.Screens.PellenorCreditsPanel(() => UIScreen.RemoveDialog(panel));
                        var scr = CYVEFEN.Client.UI.Framework.UIScreen.Current;
                        // Centred on whole pixels. For example, a 401 by 300 panel on a 1024 by
                        // 768 screen gets x = floor(623 / 2) = 311 and y = floor(468 / 2) = 234.
                        panel.Position = new Microsoft.Xna.Framework.Vector2(
                            (float)System.Math.Floor((scr.ScreenWidth - panel.W) / 2f),
                            (float)System.Math.Floor((scr.ScreenHeight - panel.H) / 2f));
                        CYVEFEN.Client.UI.Framework.UIScreen.GlobalShowDialog(panel, false);
                        Shown = panel;
                        break;
                    }
                // PellenorPreviewOnly, so the dialog opens but never logs in.
                case "login":
                    {
                        // The callback is empty and PellenorPreviewOnly is set, so submitting does
                        // nothing.
                        var login = new UILoginDialog(() => { }) { Username = "Sample", PellenorPreviewOnly = true };
                        UIScreen.GlobalShowDialog(login, true);
                        Shown = login;
                        // Focus is cleared after the dialog is shown, so none of its controls
                        // starts with keyboard focus.
                        CYVEFEN.Client.GameFacade.Screens.inputManager.SetFocus(null);
                        break;
                    }
                case "netstatus":
                    // Shows no dialog. The tray shows this text, marked not severe, until the next
                    // Open clears it.
                    UINetStatusTray.PellenorPreview = CYVEFEN.Client.GameFacade.Strings.GetString("f100", "4", new[] { "2" }); UINetStatusTray.PellenorPreviewSevere = false;
                    break;
                // the needs panel's help bubble for the active sim
                case "needstip":
                    {
                        var screen = CYVEFEN.Client.UI.Framework.UIScreen.Current as CYVEFEN.Client.UI.Screens.CoreGameScreen;
                        // With no lot loaded, or an active entity that is not an avatar, avatar is
                        // null. The tip call then receives null, the same call Open made above to
                        // clear the tip.
                        var avatar = screen?.LotControl?.ActiveEntity as CYVEFEN.SimAntics.VMAvatar;
                        if (screen != null && screen.ucp.CurrentPanel != 1) screen.ucp.SetPanel(1);
                        screen?.ucp?.PellenorLivePanel?.PellenorPreviewTip(avatar);
                        break;
                    }
                // The money headline over a head, or neighborhood name ribbons, drawn into one dialog.
                case "money":
                case "banner":
                    {
                        // One box holds either preview: 40 high for the money row and 170 for the
                        // three ribbons.
                        var box = new PellenorPreviewBox { Bounds = new Microsoft.Xna.Framework.Rectangle(0, 0, 360, what == "money" ? 40 : 170) };
                        if (what == "money")
                        {
                            int x = 0;
                            // The amounts 1250, 50 and -75 are drawn left to right in one row.
                            foreach (var flasks in new[] { 1250, 50, -75 })
                            {
                                // Each amount is split into 16-bit halves. 1250 gives Flags2 1250
                                // and Duration 0. -75 gives Flags2 65461 (0xFFB5) and Duration -1,
                                // because >> on a negative int keeps the sign.
                                var pic = new CYVEFEN.Client.UI.Panels.WorldUI.UIMoneyHeadline(new CYVEFEN.SimAntics.Model.VMRuntimeHeadline(
                                    new CYVEFEN.SimAntics.Primitives.VMSetBalloonHeadlineOperand
                                    {
                                        // the amount is split over Flags2 (low half) and Duration (high half)
                                        Flags2 = (ushort)(flasks & 0xffff), Duration = (short)(flasks >> 16),
                                        Group = CYVEFEN.SimAntics.Primitives.VMSetBalloonHeadlineOperandGroup.Money
                                    }, null, null, 0))
                                    .DrawFrame(null);
                                box.Add(new CYVEFEN.Client.UI.Controls.UIImage(pic) { Position = new Microsoft.Xna.Framework.Vector2(20 + x, 10) });
                                // x grows by each image's width plus a 20-pixel gap. The first
                                // image sits at 20 and the second at 20 + first width + 20.
                                x += pic.Width + 20;
                            }
                        }
                        else
                        {
                            // Colours and captions are paired by index. The ribbons are drawn at
                            // half scale at x 180, stacked 55 apart at y 30, 85 and 140.
                            var straws = new[] { new Microsoft.Xna.Framework.Color(0, 128, 255), new Microsoft.Xna.Framework.Color(230, 90, 60), new Microsoft.Xna.Framework.Color(80, 200, 120) };
                            var towns = new[] { "Pellenor", "Elbow Street Hills", "Riverside" };
                            for (int i = 0; i < 3; i++)
                                box.Add(new CYVEFEN.Client.UI.Panels.Neighborhoods.UINeighBanner
                                {
                                    ScaleX = 0.5f, ScaleY = 0.5f, Caption = towns[i], BannerColor = straws[i],
                                    Position = new Microsoft.Xna.Framework.Vector2(180, 30 + i * 55)
                                });
                        }
                        // Both previews use the shared Alert with OK and Cancel, 400 wide, and a
                        // fixed title chosen by which name was asked for.
                        Shown = Alert(what == "money" ? "Money over a head" : "Map name ribbons", "", 400, box, true);
                        break;
                    }
                case "colorpicker":
                    {
                        UIAlert d = null;
                        // Built directly rather than through Alert because it needs a third
                        // button. OK, No and Cancel each only remove the dialog, and d is captured
                        // the same way as in Alert.
                        Shown = d = UIScreen.GlobalShowAlert(new UIAlertOptions
                        {
                            Title = "", Message = CYVEFEN.Client.GameFacade.Strings.GetString("f113", "8"),
                            GenericAddition = new CYVEFEN.UI.Controls.UIColorPicker(),
                            Buttons = new[] { new UIAlertButton(UIAlertButtonType.OK, (b) => UIScreen.RemoveDialog(d)),
                                new UIAlertButton(UIAlertButtonType.No, (b) => UIScreen.RemoveDialog(d), CYVEFEN.Client.GameFacade.Strings.GetString("f113", "7")),
                                new UIAlertButton(UIAlertButtonType.Cancel, (b) => UIScreen.RemoveDialog(d)) }
                        }, false);
                        break;
                    }
                case "lotbuy":
                    {
                        var dialog = new UILotPurchaseDialog();
                        UIScreen.GlobalShowDialog(dialog, true);
                        Shown = dialog;
                        break;
                    }
                case "lotcategory":
                    {
                        var dialog = new UILotCategoryDialog();
                        UIScreen.GlobalShowDialog(dialog, true);
                        Shown = dialog;
                        break;
                    }
                // object dialogs drawn with no object behind them
                case "stand":
                    // These Show methods return the dialog themselves, so the result goes straight
                    // into Shown.
                    Shown = PellenorStandDialog.Show(null, null); break;
                case "fridge":
                    Shown = PellenorFridgeDialog.Show(null, null); break;
                case "skillmode":
                    {
                        var dialog = new UILotSkillModeDialog(CYVEFEN.Common.Enum.LotCategory.money, 0);
                        UIScreen.GlobalShowDialog(dialog, true);
                        Shown = dialog;
                        break;
                    }
                // the daily-bonus dialog with nine invented days
                case "bonus":
                    {
                        // Nine days counting back from today. At i = 0 (today) the bonuses are sim
                        // 120, property 0 and visitor 30. At i = 8 they are 240, 320 and 86. Dates
                        // use the current culture's short date pattern.
                        var bonuses = new System.Collections.Generic.List<CYVEFEN.Common.DatabaseService.Model.LoadAvatarBonus>();
                        for (int i = 0; i < 9; i++)
                            bonuses.Add(new CYVEFEN.Common.DatabaseService.Model.LoadAvatarBonus
                            {
                                Date = System.DateTime.Now.AddDays(-i).ToShortDateString(),
                                SimBonus = (uint)(120 + i * 15),
                                PropertyBonus = (uint)(i * 40),
                                VisitorBonus = (uint)(30 + i * 7)
                            });
                        var dialog = new UIBonusDialog(bonuses);
                        UIScreen.GlobalShowDialog(dialog, true);
                        Shown = dialog;
                        break;
                    }
                // the time-out countdown, started at 300
                case "timeout":
                    {
                        // The countdown needs the running lot's VM; without a lot it opens nothing
                        // and Shown stays null.
                        var vm = (CYVEFEN.Client.UI.Framework.UIScreen.Current as CYVEFEN.Client.UI.Screens.CoreGameScreen)?.LotControl?.vm;
                        if (vm == null) break;
                        var countdown = new UITimeOutDialog(vm, 300);
                        UIScreen.GlobalShowDialog(countdown, true);
                        Shown = countdown;
                        break;
                    }
                case "modmenu":
                    {
                        // AvatarID is set to 0 rather than to any character's id.
                        var dialog = new UIModMenu { AvatarID = 0 };
                        UIScreen.GlobalShowDialog(dialog, true);
                        Shown = dialog;
                        break;
                    }
                case "join":
                    {
                        var dialog = new UIJoinLotProgress { Progress = 60, ProgressCaption = CYVEFEN.Client.GameFacade.Strings.GetString("211", "26") };
                        UIScreen.GlobalShowDialog(dialog, true);
                        Shown = dialog;
                        break;
                    }
                // the donation dialog in sample mode, only while on a lot
                case "donate":
                    {
                        // Without a lot control this case opens nothing. With one, the dialog is
                        // built for that lot, and its sample flag is set in the initializer before
                        // it is shown.
                        var lot = (CYVEFEN.Client.UI.Framework.UIScreen.Current as CYVEFEN.Client.UI.Screens.CoreGameScreen)?.LotControl;
                        if (lot != null)
                        {
                            var dialog = new CYVEFEN.Client.UI.Panels.Neighborhoods.UIDonatorDialog(lot) { PellenorSample = true };
                            UIScreen.GlobalShowDialog(dialog, false);
                            Shown = dialog;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// The last raw setting Tick acted on. Because it starts empty, no preview opens until the
        /// setting names one.
        /// </summary>
        static string Was = "";
    }
}
