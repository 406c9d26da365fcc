/*
 * Draws and drives several pieces of the lot UI. The first is a two-slot profession section that
 * rebuilds its captions and icons from PellenorProfData every frame while visible. It opens a
 * picker dialog that sends a VMNetPellenorProfessionCmd, first asking by alert whether to pay to
 * keep progress. There is also a static makeover ticker that opens or closes the makeover EOD
 * depending on the chair the active avatar sits in, and a debug logger that appends animation
 * changes to a text file. The last piece is a status tray that draws a rounded pill for reconnect
 * and remesh counts. The two static tickers must be called once per frame with the lot control;
 * they keep their state in static fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// Two rows in your family sidebar: the profession you choose and, when a second one has been
    /// won, the second. Nothing on the screen turns them on; the chosen icon does. Hovering says
    /// what they stand for and how far along it is.
    /// </summary>
    public class PellenorProfSection : UIContainer
    {
        /// <summary>
        /// Controls for one profession slot; Key caches the state the textures were last built for
        /// and starts empty, so the first Refresh always builds them.
        /// </summary>
        private class Row
        {
            public UIButton Btn;
            public UILabel Name;
            public UILabel Line;
            public UIImage[] Stars = new UIImage[3];
            public string Key = "";
        }
        /// <summary>
        /// Index 0 and 1 are the profession slots, and the same index is passed to the dialog as
        /// its slot.
        /// </summary>
        private Row[] Rows = new Row[2];
        private UILabel Note;

        /// <summary>
        /// Both callbacks are called on every Refresh rather than read once, so a change in what
        /// they return shows on the next frame.
        /// </summary>
        private Func<uint> AvatarId;
        private Func<bool> IsMe;

        private const int RowH = 66;
        private const int BtnS = 46;

        public PellenorProfSection(Func<uint> avatarId, Func<bool> isMe)
        {
            AvatarId = avatarId;
            IsMe = isMe;

            for (int i = 0; i < 2; i++)
            {
                // A copy of i for the click lambda: a for loop shares one variable, so capturing i
                // would make both buttons report 2 after the loop ends.
                int slot = i;
                var row = new Row();
                Rows[i] = row;

                // The chosen icon is the switch; nothing on screen turns it on.
                row.Btn = new UIButton(PellenorUI.MakeButton(BtnS, BtnS, 10f, "plus", 26f));
                // Rows are 70 px apart (row 0 at y 0, row 1 at y 70); the name, stars and line
                // below use the same i * 70 offset.
                row.Btn.Position = new Vector2(2, i * 70);
                row.Btn.OnButtonClick += (btn) => Clicked(slot);
                Add(row.Btn);

                row.Name = new UILabel { Position = new Vector2(60, i * 70 + 1), Size = new Vector2(240, 18), CaptionStyle = Style("text", 10), Alignment = TextAlignment.Left | TextAlignment.Middle };
                Add(row.Name);
                // Three stars, filled as the works are read.
                for (int s = 0; s < 3; s++)
                {
                    row.Stars[s] = new UIImage();
                    // Stars sit 17 px apart from x 60, giving x 60, 77 and 94.
                    row.Stars[s].Position = new Vector2(60 + s * 17, i * 70 + 21);
                    Add(row.Stars[s]);
                }
                row.Line = new UILabel { Position = new Vector2(60, i * 70 + 40), Size = new Vector2(240, 16), CaptionStyle = Style("dim", 9), Alignment = TextAlignment.Left | TextAlignment.Middle };

                Add(row.Line);
            }

            // Sits at y 144, below the second row's line label at y 110 to 126.
            Note = new UILabel { Position = new Vector2(2, 144), Size = new Vector2(300, 16), CaptionStyle = Style("dim", 9), Alignment = TextAlignment.Left | TextAlignment.Middle };
            Add(Note);
        }

        private static TextStyle Style(string col, int size)
        {
            // Cloned so that changing size, shadow and colour leaves the shared DefaultLabel
            // untouched.
            TextStyle s = TextStyle.DefaultLabel.Clone();
            s.Size = size;
            s.Shadow = false;
            s.Color = PellenorSkin.Solid(PellenorUI.Col(col, 1f));
            return s;
        }

        /// <summary>
        /// Null when the current screen is not a CoreGameScreen; MyVm handles that through the
        /// null-conditional access.
        /// </summary>
        private static CoreGameScreen Screen { get => GameFacade.Screens.CurrentUIScreen as CoreGameScreen; }

        /// <summary>
        /// The live VM, or null while it's loading or being torn down. A dialog can outlive the
        /// lot it was opened over, so this is checked at the moment it's asked rather than once.
        /// </summary>
        private VM MyVm()
        {
            try
            {
                var vm = Screen?.vm;
                // The VM counts as ready only when the viewer's own avatar is already in it, so
                // callers may look that avatar up without another null check.
                if (vm == null || vm.GetAvatarByPersist(vm.MyUID) == null) return null;
                return vm;
            }
            catch (Exception) { return null; }
        }

        private void Clicked(int slot)
        {
            try
            {
                // Only the viewer's own section opens the picker, and only under the same
                // condition Refresh calls "mine": VM present, own avatar present, PellenorHasProf
                // set.
                if (!IsMe()) return;
                var vm = MyVm();
                if (vm == null) return;
                var me = vm.GetAvatarByPersist(vm.MyUID);
                if (me == null || !me.PellenorHasProf) return;
                UIScreen.GlobalShowDialog(new UIPellenorProfessionDialog(vm, slot), true);
            }
            catch (Exception) { }
        }

        public override void Update(UpdateState state)
        {
            // Refresh failures are swallowed, so a bad frame leaves the previous captions and is
            // retried on the next Update.
            base.Update(state);
            if (!Visible) return;
            try { Refresh(); } catch (Exception) { }
        }

        private void Refresh()
        {
            // Ensure runs before For so the data is ready for this frame's lookup.
            PellenorProfData.Ensure();

            uint id = AvatarId();
            bool me = IsMe();
            var vm = MyVm();
            // An id of 0 gives no info, and every row then falls back to profession 0, 0 stars,
            // not maxed and customers -1.
            var info = id != 0 ? PellenorProfData.For(id, vm) : null;
            // The avatar lookup cannot be null here, because MyVm returns a VM only when that same
            // avatar exists.
            bool mine = me && vm != null && vm.GetAvatarByPersist(vm.MyUID).PellenorHasProf;
            var star = PellenorLive.S("stars.col", "FFD45E");
            var starOff = PellenorLive.S("stars.col.off", "3A4A63");
            var dim = PellenorUI.XColour;

            for (int i = 0; i < 2; i++)
            {
                var row = Rows[i];
                int prof = info == null ? 0 : info.Prof[i];
                int stars = info == null ? 0 : info.Stars[i];
                bool max = info != null && info.Maxed[i];
                int cust = info == null ? -1 : info.Cust[i];

                // For example, with profession 0 the viewer's own row reads "Pick a profession"
                // and someone else's reads a dash.
                var name = prof > 0 ? PellenorProfession.Names[prof] : (me ? "Pick a profession" : "—");
                var line = "";
                // Progress text only for one's own filled slot: before the skill is maxed it asks
                // for that; at 3 stars it says so; otherwise it shows customers against the next
                // star's threshold, e.g. stars 1 and cust 4 gives "4/" + Threshold(vm, 2) + "
                // customers". A cust of -1 leaves the line empty.
                if (me && prof > 0)
                {
                    if (!max) line = "Max " + PellenorProfession.SkillNames[prof] + " first";
                    else if (stars >= 3) line = "3 stars";
                    else if (cust >= 0)
                        line = cust.ToString() + "/" +
                            PellenorProfession.Threshold(vm, stars + 1) + " customers";
                }

                // The tooltip is null for another avatar's empty slot.
                var tip = me
                    ? (mine ? "Click to change" : "Go to a property to change professions")
                    : (prof > 0 ? PellenorProfession.Names[prof] + " — " + PellenorProfession.SkillNames[prof] : null);

                // Captions and tooltip are assigned only when the text differs, so an unchanged
                // frame writes nothing.
                if (row.Name.Caption != name) row.Name.Caption = name;
                if (row.Line.Caption != line) row.Line.Caption = line;
                if (row.Btn.Tooltip != tip) row.Btn.Tooltip = tip;

                // Textures are rebuilt only when this key changes, not every frame. PellenorUI.Version
                // is part of it so a skin change repaints the icon and stars even if the
                // profession and stars stay the same.
                var key = prof + "/" + stars + "/" + (max ? 1 : 0) + "/" + PellenorUI.Version;
                if (row.Key != key)
                {
                    row.Key = key;
                    row.Btn.Texture = PellenorUI.MakeButton(BtnS, BtnS, 10f, prof > 0 ? PellenorProfession.Icons[prof] : "plus", 26f);
                    for (int s = 0; s < 3; s++)
                    {
                        // Slots past the earned count, or any slot with no profession, use the off
                        // colour; earned stars use the star colour once maxed and the dim colour
                        // before. E.g. stars 2 and not maxed gives dim, dim, off.
                        var col = s >= stars || prof == 0 ? starOff : (max ? star : dim);
                        var t = PellenorUI.IconColour("star-filled", 14, col);
                        row.Stars[s].Texture = t;
                        if (t != null) row.Stars[s].SetSize(t.Width, t.Height);
                        // With no profession the stars are hidden entirely, whatever colour was
                        // built.
                        row.Stars[s].Visible = prof > 0;
                    }
                }
            }

            // The hint appears only when viewing oneself without the conditions that let the icon
            // open the picker.
            var msg = !me ? "" : mine ? "" : "Go to a property to change professions";
            if (Note.Caption != msg) Note.Caption = msg;
        }
    }

    /// <summary>
    /// Picking a profession. What it is called, what it does and how close you are are all in the
    /// cursor's way already; this shows the icons and which one is wanted right now.
    /// </summary>
    public class UIPellenorProfessionDialog : UIDialog
    {
        /// <summary>
        /// Fixed at construction; Pick looks the avatar up again through Vm at click time, because
        /// it may have changed since.
        /// </summary>
        private VM Vm;
        private int Slot;

        private const int W = 280;
        private const int Size = 56;
        private const int Gap = 12;
        private const int Cols = 3;

        private static TextStyle Style(string col, int size)
        {
            TextStyle s = TextStyle.DefaultLabel.Clone();
            s.Size = size;
            s.Shadow = false;
            s.Color = PellenorSkin.Solid(PellenorUI.Col(col, 1f));
            return s;
        }

        public UIPellenorProfessionDialog(VM vm, int slot) : base(UIDialogStyle.Close, true)
        {
            Vm = vm;
            Slot = slot;
            Caption = "Profession";

            var me = vm.GetAvatarByPersist(vm.MyUID);
            // 1 - slot maps 0 to 1 and 1 to 0; the other slot's profession is disabled in the grid
            // below, so both slots cannot hold the same one.
            int other = PellenorProfession.Get(me, 1 - slot);
            int current = PellenorProfession.Get(me, slot);
            var wanted = PellenorProfData.Wanted();

            PellenorProfData.Ensure();

            // Top of the icon grid: 40 with no heading, 62 when the "Most wanted" line at y 38
            // needs the room.
            int y = 40;
            if (wanted.Length > 0)
            {
                Add(new UILabel
                {
                    Position = new Vector2(20, 38),
                    Size = new Vector2(W - 40, 18),
                    CaptionStyle = Style("dim", 9),
                    Alignment = TextAlignment.Center | TextAlignment.Middle,
                    Caption = "Most wanted now: " + string.Join(", ", System.Linq.Enumerable.Select(wanted, p => PellenorProfession.Names[p]))
                });
                y = 62;
            }

            // Centres the grid: 3 * 56 + 2 * 12 = 192, and (280 - 192) / 2 = 44.
            int startX = (W - (Cols * Size + (Cols - 1) * Gap)) / 2;
            var dim = Style("text", 8);
            dim.Color = PellenorSkin.Solid(PellenorSkin.Col("stars.col", "FFD45E", 1f));

            // Professions are numbered 1 to 9; 0 means none and has its own button below.
            for (int p = 1; p <= 9; p++)
            {
                int prof = p;
                int idx = p - 1;
                var btn = new UIButton(PellenorUI.MakeButton(Size, Size, 10f, PellenorProfession.Icons[p], 30f));
                // idx % 3 is the column and idx / 3 the row; e.g. p 5 has idx 4, column 1 and row
                // 1, so it sits at x 44 + 68 = 112 and y + 68.
                btn.Position = new Vector2(startX + (idx % Cols) * (Size + Gap), y + (idx / Cols) * (Size + Gap));
                btn.Tooltip = PellenorProfession.Names[p] + " — " + PellenorProfession.SkillNames[p];
                btn.Disabled = p == other;
                btn.Selected = p == current;
                btn.OnButtonClick += (b) => Pick(prof);
                Add(btn);

                if (wanted.Contains(p))
                {
                    // Placed 41 px down, so it overlaps the lower part of the 56 px icon.
                    Add(new UILabel
                    {
                        Position = new Vector2(btn.Position.X, btn.Position.Y + 41),
                        Size = new Vector2(Size, 14),
                        CaptionStyle = dim,
                        Alignment = TextAlignment.Center | TextAlignment.Middle,
                        Caption = "Wanted"
                    });
                }
            }

            // Nine icons make three rows, so Cols also serves as the row count: by = y + 168 + 24
            // + 12, e.g. 266 when y is 62.
            int by = y + Cols * Size + 24 + Gap;
            var none = PellenorUI.WordButton("No profession", 140, 26, "x");
            none.Position = new Vector2((W - 140) / 2, by);
            // Disabled when the slot is already empty, since picking 0 again would only close.
            none.Disabled = current == 0;
            none.OnButtonClick += (b) => Pick(0);
            Add(none);

            // Height is the button's 26 px plus an 18 px bottom margin.
            SetSize(W, by + 26 + 18);

            CloseButton.OnButtonClick += (b) => Close();
        }

        private void Close()
        {
            // Any error while removing is ignored, so closing from several handlers cannot throw.
            try { UIScreen.RemoveDialog(this); } catch (Exception) { }
        }

        private void Send(int prof, bool keep)
        {
            // Slot (0 or 1) and profession (0 to 9) fit in a byte. Keep tells the command whether
            // to carry over the leaving profession's progress.
            Vm.SendCommand(new CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorProfessionCmd
            {
                Slot = (byte)Slot,
                Profession = (byte)prof,
                Keep = keep
            });
            // The dialog closes right after sending; it does not wait for the command's result.
            Close();
        }

        private void Pick(int prof)
        {
            try
            {
                var me = Vm.GetAvatarByPersist(Vm.MyUID);
                if (me == null || !me.PellenorHasProf) return;   // changed since the panel last drew

                int leaving = PellenorProfession.Get(me, Slot);
                // Choosing the profession already in the slot just closes, with no command.
                if (prof == leaving) { Close(); return; }

                int cust = PellenorProfession.Customers(me, leaving);
                // There is nothing to keep when the slot was empty or had no customers, so the
                // change is sent at once without asking.
                if (leaving == 0 || cust <= 0) { Send(prof, false); return; }

                int price = PellenorProfession.Price(Vm);
                int stars = PellenorProfession.Stars(Vm, me, leaving);

                // A builder two nails from three stars paying to keep it is a thing that can
                // happen once by accident and never again. The budget is the player's;
                // what that budget buys is the lot's.
                UIAlert alert = null;
                // The alert is declared null first so the button lambdas can capture it and remove
                // it later.
                alert = UIScreen.GlobalShowAlert(new UIAlertOptions {
                    Title = PellenorProfession.Names[leaving],
                    Message = "Keep your " + PellenorProfession.Names[leaving] + " progress (" +
                        cust + " customers, " + stars + (stars == 1 ? " star" : " stars") + ") for " +
                        PellenorProfData.Money(price) + "? If not, it starts from zero.",
                    Buttons = new UIAlertButton[] {
                        new UIAlertButton(UIAlertButtonType.OK, (btn) => {
                            // The Yes path reads the budget at click time; if the avatar lookup
                            // fails, the budget stays 0 and fails the check.
                            UIScreen.RemoveDialog(alert);
                            long budget = 0;
                            try { budget = Vm.GetAvatarByPersist(Vm.MyUID).TSOState.Budget.Value; } catch (Exception) { }
                            // For example, a price of 500 against a budget of 300 shows a second
                            // alert and sends nothing, leaving the picker open.
                            if (budget < price)
                            {
                                UIScreen.GlobalShowAlert(new UIAlertOptions {
                                    Title = PellenorProfession.Names[leaving],
                                    Message = "You need " + PellenorProfData.Money(price) + " to keep it.",
                                    Buttons = UIAlertButton.Ok()
                                }, true);
                                return;
                            }
                            Send(prof, true);
                        }),
                        new UIAlertButton(UIAlertButtonType.Cancel, (btn) => { UIScreen.RemoveDialog(alert); Send(prof, false); }),
                        new UIAlertButton(UIAlertButtonType.X, (btn) => { UIScreen.RemoveDialog(alert); })
                    }
                }, true);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Opens the makeover mirror while your avatar sits in a makeover chair, and closes it
    /// once you leave the chair.
    /// </summary>
    public static class PellenorMakeoverPanel
    {
        /// <summary>
        /// Guards the static PellenorDone subscription so repeated Ticks add the handler once.
        /// </summary>
        private static bool Hooked;
        /// <summary>
        /// Dismissed is the chair ObjectID the mirror was closed in, so it is not reopened while
        /// the avatar stays in that chair; SittingIn is the chair currently occupied; 0 means none
        /// for both.
        /// </summary>
        private static short Dismissed;
        private static short SittingIn;

        /// <summary>
        /// Marks the current chair as dismissed, so the next Tick does not reopen the mirror there.
        /// </summary>
        public static void Dismiss() { Dismissed = SittingIn; }

        public static void Tick(UILotControl lot)
        {
            try
            {
                if (lot == null || lot.EODs == null) return;
                var eods = lot.EODs;

                if (!Hooked)
                {
                    Hooked = true;
                    CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorMakeoverCmd.PellenorDone += (vm, cmd) =>
                    {
                        // The event fires for every makeover done on the lot; only the local
                        // player's own completion is handled.
                        if (cmd.ActorUID != vm.MyUID) return;
                        // Defers the toast, sound and closing to the next game update instead of
                        // running them inside the event.
                        CYVEFEN.Common.Utils.GameThread.NextUpdate(x =>
                        {
                            try
                            {
                                PellenorUI.Toast(PellenorLive.S("makeover.done", "There you go. Looking sharp!"), false);
                                try { CYVEFEN.HIT.HITVM.Get().PlaySoundEvent(CYVEFEN.Client.UI.Model.UISounds.BuildDragToolUp); }
                                catch (Exception) { }

                                var eds = (UIScreen.Current as CoreGameScreen)?.LotControl?.EODs;
                                var m = eds?.ActiveEOD as UI.Panels.EODs.UIMakeoverEOD;
                                // Left alone while the EOD is in preview mode.
                                if (m != null && !eds.PellenorPreview)
                                {
                                    // Done is set and the chair dismissed before closing, so the
                                    // next Tick does not reopen the mirror in the same chair.
                                    m.Done = true;
                                    Dismiss();
                                    eds.CloseEOD();
                                }
                            }
                            catch (Exception) { }
                        });
                    };
                }

                var chair = CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetPellenorMakeoverCmd
                    .ChairOf(lot.ActiveEntity as VMAvatar);

                var em = eods.ActiveEOD as UI.Panels.EODs.UIMakeoverEOD;

                if (chair == null)
                {
                    // Both reset when out of a chair, so sitting in the same chair again reopens
                    // the mirror.
                    Dismissed = 0;
                    SittingIn = 0;
                    // Being moved away from your own chair (the Move button, or dragging yourself)
                    // closes the mirror the same way getting up does.
                    if (em != null && !eods.PellenorPreview) { em.Restore(); eods.CloseEOD(); }
                    return;
                }
                SittingIn = chair.ObjectID;

                // Opens only when no EOD is active, this chair was not dismissed, and the
                // makeover.on setting is above 0.
                if (em == null && eods.ActiveEOD == null && Dismissed != chair.ObjectID &&
                    PellenorLive.F("makeover.on", 1f) > 0f)
                {
                    var cg = UIScreen.Current as CoreGameScreen;
                    // Switches the control panel to panel 1 first, if it is not already showing.
                    if (cg != null && cg.ucp != null && cg.ucp.CurrentPanel != 1) cg.ucp.SetPanel(1);
                    // Opens the mirror by handing the EOD control an eod_enter message directly,
                    // as if one had arrived.
                    eods.OnEODMessage(new CYVEFEN.SimAntics.NetPlay.Model.Commands.VMNetEODMessageCmd
                    {
                        EventName = "eod_enter",
                        PluginID = 118798891u,
                        Binary = false,
                        TextData = ""
                    });
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Appends a line to pellenor-pose.txt whenever the active avatar's animation state changes.
    /// Off unless the debug.pose setting is turned on.
    /// </summary>
    public static class PellenorPoseLog
    {
        /// <summary>
        /// Last is the previous state key, Lines the count of lines written, Buf the text waiting
        /// to be written, Named whether the bone header is written, and Flush a counter for writes.
        /// </summary>
        private static string Last = "";
        private static int Lines;
        private static StringBuilder Buf = new StringBuilder();
        private static bool Named;
        private static int Flush;

        public static void Tick(UILotControl lot)
        {
            try
            {
                // When the setting is off, the counters reset, so turning it back on writes a
                // fresh header over the old file.
                if (PellenorLive.F("debug.pose", 0f) <= 0) { if (Lines != 0 || Named) { Lines = 0; Named = false; Last = ""; } return; }
                var av = lot == null ? null : lot.ActiveEntity as VMAvatar;
                // Stops after 6001 logged lines.
                if (av == null || av.Avatar == null || Lines > 6000) return;
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pellenor-pose.txt");

                if (!Named)
                {
                    Named = true;
                    var names = new System.Collections.Generic.List<string>();
                    foreach (var b in av.Avatar.Skeleton.Bones) names.Add(b.Name + "<" + b.ParentName);
                    // WriteAllText replaces any earlier file; each bone is written as name<parent.
                    File.WriteAllText(path, "bones: " + string.Join(" ", names) + "\r\n");
                }

                var anims = new StringBuilder(); var names2 = new StringBuilder();
                foreach (var st in av.Animations)
                {
                    string n = st.Anim == null ? "null" : st.Anim.Name;
                    names2.Append(n).Append(st.EndReached ? "E" : "").Append(st.PlayingBackwards ? "<" : "").Append(' ');
                    anims.Append(n).Append('@').Append(st.CurrentFrame.ToString("0.0")).Append(st.EndReached ? "E" : "").Append(st.PlayingBackwards ? "<" : "").Append(" w").Append(st.Weight.ToString("0.0")).Append(' ');
                }
                var pelvis = av.Avatar.Skeleton.GetBone("PELVIS");
                float hip = pelvis != null ? pelvis.AbsolutePosition.Y : -1f;
                string tail = " tail=" + (av.PellenorTailAnim == null ? "-" : av.PellenorTailAnim.Name + (av.PellenorTailOn ? ":ON" : "")) +
                    " pin=" + (av.PellenorPinAnim == null ? "-" : av.PellenorPinAnim.Name) +
                    " blend=" + (av.PellenorBlendLeft > 0 && av.PellenorBlendAnim != null ? av.PellenorBlendAnim.Name : "-") +
                    " chair=" + (av.Container == null ? "-" : "in") +
                    " post=" + av.GetPersonData(default(VMPersonDataVariable)).ToString() +
                    " hip=" + (Math.Round(hip * 4) / 4.0).ToString("0.00");
                // The key leaves out frame numbers and weights, so a playing animation alone adds
                // no line. The hip height is rounded to quarter units and is part of tail, so a
                // change of 0.25 or more does add one.
                string key = names2.ToString() + tail;
                if (key == Last) return;
                Last = key;
                Lines++;
                Buf.Append(Environment.TickCount).Append(' ').Append(anims).Append(tail)
                    .Append(" hipexact=").Append(hip.ToString("0.000")).Append(" blendleft=").Append(av.PellenorBlendLeft)
                    .Append(" q=").Append(av.Thread != null ? av.Thread.Queue.Count : -1).Append("\r\n");
                // Anything % 1 is 0, so the buffer is appended to the file on every logged line.
                if (Flush++ % 1 == 0) { File.AppendAllText(path, Buf.ToString()); Buf.Clear(); }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Shows the reconnect and remesh status in the top right corner of the screen.
    /// </summary>
    public class UINetStatusTray : UIContainer
    {
        public UILabel DCLabel;

        /// <summary>
        /// When non-null, this text is shown in place of the real network status;
        /// PellenorPreviewSevere picks the severe colour for it.
        /// </summary>
        public static string PellenorPreview;

        public static bool PellenorPreviewSevere;

        private CYVEFEN.Client.UI.Controls.UIImage PellenorBg;

        private CYVEFEN.Client.UI.Controls.UIImage PellenorDot;

        /// <summary>
        /// Cache of the last layout, so the pill textures are rebuilt only when text, severity,
        /// size, position or settings change.
        /// </summary>
        private string PellenorKey = "";

        public UINetStatusTray()
        {
            DCLabel = new UILabel();
            DCLabel.CaptionStyle = DCLabel.CaptionStyle.Clone();
            DCLabel.CaptionStyle.Shadow = true;
            DCLabel.Visible = false;
            DCLabel.Alignment = TextAlignment.Right | TextAlignment.Top;
            DCLabel.Size = Vector2.One;
            Add(DCLabel);
        }

        /// <summary>
        /// Returns false when the netstatus.new setting is 0 or below, so the caller falls back to
        /// the plain label.
        /// </summary>
        private bool PellenorShow(string text, bool severe)
        {
            if (PellenorLive.F("netstatus.new", 1f) <= 0f) return false;

            if (PellenorBg == null)
            {
                PellenorBg = new CYVEFEN.Client.UI.Controls.UIImage();
                PellenorDot = new CYVEFEN.Client.UI.Controls.UIImage();
                // The background is inserted as the first child, ahead of the label and dot.
                AddAt(0, PellenorBg);
                Add(PellenorDot);
            }

            // Changes the clone made in the constructor, so other labels keep the default style.
            var st = DCLabel.CaptionStyle;
            st.Shadow = false;
            st.Size = (int)PellenorLive.F("netstatus.font", 10f);
            st.Color = PellenorSkin.Solid(PellenorUI.Col("text", 1f));
            DCLabel.Caption = text;
            DCLabel.Alignment = TextAlignment.Left | TextAlignment.Middle;

            float tw = st.MeasureString(text).X;
            int h = (int)PellenorLive.F("netstatus.h", 30f);
            int ds = (int)PellenorLive.F("netstatus.dot", 8f);
            int pad = (int)PellenorLive.F("netstatus.pad", 12f);
            // Text width plus padding on both sides, the dot and an 8 px gap; e.g. tw 100.3, pad
            // 12 and dot 8 give 101 + 24 + 8 + 8 = 141.
            float w = (float)Math.Ceiling(tw) + pad * 2 + ds + 8;
            // Right-aligned with its right edge 10 px from the screen edge by default.
            float x = UIScreen.Current.ScreenWidth - PellenorLive.F("netstatus.right", 10f) - w;
            float y = PellenorLive.F("netstatus.y", 10f);

            // Includes x, so a change in screen width moves and rebuilds the pill, and
            // PellenorLive.Version, so a changed setting rebuilds it too.
            string key = text + "/" + severe + "/" + w + "/" + x + "/" + PellenorLive.Version;
            if (key != PellenorKey)
            {
                PellenorKey = key;
                // A corner radius of half the height makes the ends fully round.
                float r = h / 2f;
                PellenorSkin.Apply(PellenorBg, PellenorSkin.Panel(r, r, r, r, PellenorUI.Col("body", 0.95f),
                    severe ? PellenorSkin.Col("netstatus.col.severe", "E5484D", 1f) : PellenorUI.Col("edge", 1f), 1f), r, w, h);
                PellenorBg.Position = new Vector2(x, y);
                var col = severe ? PellenorSkin.Col("netstatus.col.severe", "E5484D", 1f) : PellenorSkin.Col("netstatus.col.warn", "E0A23A", 1f);
                PellenorDot.Texture = PellenorSkin.Make("netdot/" + ds + PellenorSkin.Key(col), ds, ds, (buf) =>
                    PellenorSkin.Box(buf, ds, ds, 0, 0, ds, ds, ds / 2f, col));
                PellenorDot.SetSize(ds, ds);
                // Centres the dot vertically: (30 - 8) / 2 = 11 with the defaults.
                PellenorDot.Position = new Vector2(x + pad, y + (h - ds) / 2f);
                DCLabel.Position = new Vector2(x + pad + ds + 8, y);
                DCLabel.Size = new Vector2(tw + 4, h);
            }

            PellenorBg.Visible = true;
            PellenorDot.Visible = true;
            DCLabel.Visible = true;
            return true;
        }


        public override void Update(UpdateState state)
        {
            var ns = CYVEFEN.Client.CYVEFENFacade.NetStatus;

            // The preview takes priority; if PellenorShow returns false because the new style is
            // off, the real status is handled below.
            if (PellenorPreview != null && PellenorShow(PellenorPreview, PellenorPreviewSevere))
            {
                base.Update(state);
                return;
            }

            // Hides the pill when there is nothing to report; the label is hidden in the else
            // branch.
            if (PellenorBg != null && !ns.Any) { PellenorBg.Visible = false; PellenorDot.Visible = false; }

            if (ns.Any)
            {
                DCLabel.Visible = true;

                var parts = new System.Collections.Generic.List<string>();
                // Each nonzero counter adds its own localized string from table f100 with the
                // count filled in, and the parts are joined with commas.
                if (ns.CityReconnectAttempt > 0) parts.Add(CYVEFEN.Client.GameFacade.Strings.GetString("f100", "4", new string[]{ ns.CityReconnectAttempt.ToString() }));
                if (ns.LotReconnectAttempt > 0) parts.Add(CYVEFEN.Client.GameFacade.Strings.GetString("f100", "5", new string[]{ ns.LotReconnectAttempt.ToString() }));
                if (ns.RemeshesInProgress > 0) parts.Add(CYVEFEN.Client.GameFacade.Strings.GetString("f100", "6", new string[]{ ns.RemeshesInProgress.ToString() }));
                string m = string.Join(", ", parts);

                if (PellenorShow(m, ns.Severe))
                {
                    base.Update(state);
                    return;
                }

                // Plain label fallback: right and top aligned with size One at (width - 10, 10),
                // so the text grows leftward from the corner.
                DCLabel.Caption = m;
                DCLabel.CaptionStyle.Color = ns.Severe ? new Color(255, 122, 77) : Color.White;
                DCLabel.Alignment = TextAlignment.Right | TextAlignment.Top;
                DCLabel.Size = Vector2.One;
                // Clearing the key forces a full rebuild when the pill style comes back, because
                // this fallback has moved and resized the shared label.
                if (PellenorBg != null) { PellenorBg.Visible = false; PellenorDot.Visible = false; PellenorKey = ""; }

                var screen = UIScreen.Current;
                DCLabel.Position = new Vector2(screen.ScreenWidth - 10, 10);
            }
            else
            {
                DCLabel.Visible = false;
            }
            base.Update(state);
        }
    }
}
