/*
 * Three popup menus for the chat dialog, each a UIContainer whose own W and H are computed during
 * layout and whose Inside test uses them. The tab menu edits the stored tab list in
 * PellenorChatTabs (load, change, save) and then tells the dialog to redraw the lines or rebuild
 * the tabs. The keys menu rebuilds its rows on every Open and hands the picked command back to the
 * dialog. The name menu keeps the picked sim's UID and name for its buttons. Each menu lays itself
 * out top-down from skin colours and PellenorLive sizes, so Open (or Reskin) must run before the
 * menu is shown or tested with Inside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Panels.Chat
{
    /// <summary>
    /// The menu that opens for a chat tab: which kinds of lines it shows, their colours,
    /// and renaming or removing the tab.
    /// </summary>
    public class PellenorChatTabMenu : UIContainer
    {
        /// <summary>
        /// The owning chat dialog; the menu calls back into it to redraw lines, close itself and
        /// report tab changes.
        /// </summary>
        private UIChatDialog Dialog;

        private UIImage Bg;
        private UILabel Title;
        /// <summary>
        /// Checks, Swatches and Labels are parallel arrays indexed like PellenorChatKind.Offered,
        /// and Reskin and Sync rely on index i meaning the same kind in all three.
        /// </summary>
        private UIButton[] Checks;
        private UIButton[] Swatches;
        private UILabel[] Labels;
        private UIButton Rename;
        private UIButton Delete;

        /// <summary>Which tab this is for</summary>
        public int Tab;
        /// <summary>
        /// Set by Reskin, not taken from the container size; Inside reads them, so before the first
        /// Reskin both are 0 and Inside is false.
        /// </summary>
        public float W, H;

        public PellenorChatTabMenu(UIChatDialog dialog)
        {
            Dialog = dialog;
            Bg = new UIImage();
            Add(Bg);
            Title = new UILabel();
            Add(Title);


            // One row of checkbox, label and colour swatch per offered kind; the controls are made
            // once here, and Reskin only places and skins them.
            var kinds = PellenorChatKind.Offered;
            Checks = new UIButton[kinds.Length];
            Labels = new UILabel[kinds.Length];
            Swatches = new UIButton[kinds.Length];
            for (var i = 0; i < kinds.Length; i++)
            {
                // The kind is copied inside the loop body, so each click handler keeps its own
                // kind rather than the last one.
                var kind = kinds[i];
                var check = new UIButton();
                check.OnButtonClick += (btn) =>
                {
                    // The list is reloaded before editing so the toggle applies to the stored
                    // state; an out-of-range tab or a private tab (With not 0) is left unchanged.
                    PellenorChatTabs.Load();
                    if (Tab < 0 || Tab >= PellenorChatTabs.Tabs.Count) return;
                    if (PellenorChatTabs.Tabs[Tab].With != 0) return;
                    // XOR flips just this kind's bits in the tab's mask, so one click turns it on
                    // and the next turns it off; with Kinds 5 and kind 4 the result is 1.
                    PellenorChatTabs.Tabs[Tab].Kinds = PellenorChatTabs.Tabs[Tab].Kinds ^ kind;
                    PellenorChatTabs.Save();
                    // Sync updates the ticks from the new mask, then the dialog redraws its lines
                    // with the new filter.
                    Sync();
                    Dialog.RenderEvents();
                };
                Checks[i] = check;
                Add(check);

                Labels[i] = new UILabel();
                Add(Labels[i]);

                var sw = new UIButton();
                sw.Tooltip = "Change the colour of these lines";
                sw.OnButtonClick += (btn) => PickColour(kind);
                Swatches[i] = sw;
                Add(sw);
            }

            Rename = new UIButton();
            Add(Rename);
            Delete = new UIButton();
            Add(Delete);
            Rename.OnButtonClick += (btn) =>
            {
                // The tab index is copied now because the prompt answers later, when the Tab field
                // may already point at another tab.
                var tab = Tab;
                UIAlert.Prompt("", "Name of this tab", true, new CYVEFEN.Common.Utils.Callback<string>((name) =>
                {
                    name = PellenorChatTabs.CleanName(name);
                    // The name is cleaned first, and nothing changes if it comes out empty; tab 0
                    // is never renamed, and the count is checked again because the list may have
                    // changed while the prompt was open.
                    if (name.Length == 0 || tab <= 0 || tab >= PellenorChatTabs.Tabs.Count) return;
                    if (PellenorChatTabs.Tabs[tab].With != 0) return;
                    PellenorChatTabs.Tabs[tab].Name = name;
                    PellenorChatTabs.Save();
                    Dialog.PellenorTabsChanged();
                }));
                // The menu closes at once, before the prompt has been answered.
                Dialog.PellenorCloseTabMenu();
            };
            Delete.OnButtonClick += (btn) =>
            {
                // Tab 0 cannot be removed, nor an index past the end of the list.
                if (Tab <= 0 || Tab >= PellenorChatTabs.Tabs.Count) return;
                PellenorChatTabs.Tabs.RemoveAt(Tab);
                // When the active tab is the removed one or any tab after it, Active steps back
                // one, never below 0. With four tabs, Active 3 and tab 2 removed, Active becomes
                // 2, the same tab as before; with Active 2 it becomes 1, the tab before the
                // removed one.
                if (PellenorChatTabs.Active >= Tab)
                    PellenorChatTabs.Active = Math.Max(0, PellenorChatTabs.Active - 1);
                // The shortened list is saved, then the menu closes, then the dialog is told the
                // tabs changed.
                PellenorChatTabs.Save();
                Dialog.PellenorCloseTabMenu();
                Dialog.PellenorTabsChanged();
            };

            Bg.BlockInput();
        }

        /// <summary>
        /// One colour for every line of this kind, picked in an alert with a colour picker.
        /// "Standard" puts the default colour back.
        /// </summary>
        private void PickColour(int kind)
        {
            // Declared before the buttons so their handlers can close the alert; GlobalShowAlert
            // assigns it at the end, before any button can be pressed.
            UIAlert alert = null;
            var options = new UIAlertOptions();
            options.Title = "";
            options.Message = "Colour of these lines in your chat";
            options.GenericAddition = new CYVEFEN.UI.Controls.UIColorPicker();
            options.Buttons = new UIAlertButton[]
            {
                new UIAlertButton(UIAlertButtonType.OK, new ButtonClickDelegate((btn) =>
                {
                    int rgb;
                    // The picker's answer is read as a packed 0xRRGGBB integer and split into
                    // three two-digit hex bytes; 16744448 becomes "FF8000". If it does not parse,
                    // the colour stays as it was, but the alert still closes and the lines redraw.
                    if (int.TryParse(alert.ResponseText, out rgb))
                        PellenorChat.SetKindHex(kind, ((rgb >> 16) & 0xFF).ToString("X2") + ((rgb >> 8) & 0xFF).ToString("X2") + (rgb & 0xFF).ToString("X2"));
                    UIScreen.RemoveDialog(alert);
                    // Reskin runs only while the menu is open, so its swatch shows the new colour
                    // at once.
                    if (Visible) Reskin();
                    Dialog.RenderEvents();
                })),
                new UIAlertButton(UIAlertButtonType.No, new ButtonClickDelegate((btn) =>
                {
                    // Passing null puts back the kind's default colour, which is what the
                    // "Standard" button offers.
                    PellenorChat.SetKindHex(kind, null);
                    UIScreen.RemoveDialog(alert);
                    if (Visible) Reskin();
                    Dialog.RenderEvents();
                }), "Standard"),
                new UIAlertButton(UIAlertButtonType.Cancel)
            };
            alert = UIScreen.GlobalShowAlert(options, true);
        }

        /// <summary>
        /// One size and one colour for every button state, so text does not change colour on hover,
        /// selection or disable.
        /// </summary>
        private static TextStyle Style(Vector4 col, int size)
        {
            var style = TextStyle.DefaultLabel.Clone();
            style.Size = size;
            style.Shadow = false;
            style.Color = PellenorSkin.Solid(col);
            style.SelectedColor = style.Color;
            style.HighlightedColor = style.Color;
            style.DisabledColor = style.Color;
            return style;
        }

        public void Open(int tab)
        {
            // The tab is set before Reskin, which lays the menu out for it.
            Tab = tab;
            Reskin();
            Visible = true;
        }

        public void Reskin()
        {
            // Reloads the tab list and clamps a bad index to 0, so the layout below expects at
            // least one tab to exist.
            PellenorChatTabs.Load();
            if (Tab < 0 || Tab >= PellenorChatTabs.Tabs.Count) Tab = 0;

            var theTab = PellenorChatTabs.Tabs[Tab];
            var privateTab = theTab.With != 0;

            var fill = PellenorSkin.Col("chat.col.menu", "1B222D", 1f);
            var edge = PellenorSkin.Col("chat.col.menu.edge", "364154", 1f);
            var textCol = PellenorSkin.Col("chat.col.text", "E7EAF0", 1f);
            var dimCol = PellenorSkin.Col("chat.col.dim", "8C95A6", 1f);
            var accent = PellenorSkin.ChatAccent();
            var button = PellenorSkin.Col("chat.col.button", "2A3342", 1f);
            var buttonOver = PellenorSkin.Col("chat.col.button.over", "364154", 1f);
            var clear = Vector4.Zero;

            // Sizes come from PellenorLive with the given defaults; everything below is placed by
            // adding to top, and the final top becomes H.
            var font = (int)PellenorLive.F("chat.menu.font", 9);
            var pad = PellenorLive.F("chat.menu.pad", 12);
            var row = PellenorLive.F("chat.tabmenu.row", 24);
            var radius = PellenorLive.F("chat.menu.radius", 8);

            W = PellenorLive.F("chat.tabmenu.w", 230);

            // Each button texture gets four fill colours and four edge colours, one per state; the
            // pill fills with faded accent and gets an accent edge in its second state.
            var pill = PellenorSkin.Button("pill", 30, 20, 10, new[] { button, PellenorSkin.Fade(accent, 0.45f), buttonOver, PellenorSkin.Fade(button, 0.5f) }, new[] { clear, accent, clear, clear });
            //the check box: a bordered square that fills with the accent and shows the tick once selected
            var check = PellenorSkin.Button("check", 16, 16, 4, new[] { button, accent, buttonOver, button }, new[] { edge, accent, edge, edge },
                (buf, bw, ox, state) =>
                {
                    // State 1 is the one drawn while the checkbox is selected, so the other states
                    // stay empty squares.
                    if (state != 1) return; //the tick only shows once the kind is on
                    var tick = new Vector4(1f, 1f, 1f, 1f);
                    // Two strokes of 1.8px make the tick inside the 16px cell; ox shifts the
                    // drawing to the frame of the state being painted.
                    PellenorSkin.Line(buf, bw, 16, ox + 4, 8.5f, ox + 7, 11.5f, 1.8f, tick);
                    PellenorSkin.Line(buf, bw, 16, ox + 7, 11.5f, ox + 12, 5f, 1.8f, tick);
                });

            var top = PellenorLive.F("chat.menu.top", 10);
            Title.CaptionStyle = Style(dimCol, font);
            // A private tab reads as a whisper title and any other as a quoted name, cut to fit
            // the width inside the padding.
            Title.Caption = Title.CaptionStyle.TruncateToWidth(privateTab ? ("Your whispers with " + theTab.Name) : ("\"" + theTab.Name + "\" shows"), (int)(W - pad * 2));
            Title.Position = new Vector2(pad, top);
            Title.Size = new Vector2(W - pad * 2, 16);
            Title.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.CenterVertical;
            top += 22;

            for (var i = 0; i < Checks.Length; i++)
            {
                // On a private tab the kind rows are hidden and skipped, so they take no height
                // and the menu shrinks.
                Checks[i].Visible = !privateTab;
                Labels[i].Visible = !privateTab;
                Swatches[i].Visible = !privateTab;
                if (privateTab) continue;

                Checks[i].Texture = check;
                // The 16px box is centred in the row; with row 24 it sits floor((24 - 16) / 2) = 4
                // below the row top.
                Checks[i].Position = new Vector2(pad, top + (float)Math.Floor((row - 16) / 2));

                Labels[i].CaptionStyle = Style(textCol, font);
                Labels[i].Caption = PellenorChatKind.Names[i];
                Labels[i].Position = new Vector2(pad + 24, top);
                // The label starts 24px in, past the checkbox, and stops 22px short of the right
                // edge, leaving room for the 16px swatch.
                Labels[i].Size = new Vector2(W - pad * 2 - 24 - 22, row);
                Labels[i].Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.CenterVertical;

                //the kind's own colour, so you can see what you are changing
                var col = PellenorSkin.Col("", PellenorChat.KindHex(PellenorChatKind.Offered[i]), 1f);
                // A white edge in the second and third states, grey otherwise.
                Swatches[i].Texture = PellenorSkin.Button("swatch", 16, 16, 4, new[] { col, col, col, col }, new[] { edge, new Vector4(1f, 1f, 1f, 1f), new Vector4(1f, 1f, 1f, 1f), edge });
                Swatches[i].Position = new Vector2(W - pad - 16, top + (float)Math.Floor((row - 16) / 2));

                top += row;
            }

            // Rename shows only on custom, non-private tabs; Delete shows on every tab but the
            // first, labelled "Close this tab" when the tab is private.
            var custom = Tab > 0; //the first tab is the one you cannot remove
            Rename.Visible = custom && !privateTab;
            Delete.Visible = custom;
            if (custom)
            {
                top += 6;
                if (privateTab)
                {
                    Delete.Texture = pill;
                    Delete.CaptionStyle = Style(textCol, font);
                    Delete.Caption = "Close this tab";
                    Delete.Width = W - pad * 2;
                    Delete.Position = new Vector2(pad, top);
                }
                else
                {
                    // Two buttons share the row with a 6px gap; with W 230 and pad 12 each is
                    // floor((230 - 24 - 6) / 2) = 100 wide.
                    var half = (float)Math.Floor((W - pad * 2 - 6) / 2);
                    Rename.Texture = pill;
                    Rename.CaptionStyle = Style(textCol, font);
                    Rename.Caption = "Rename";
                    Rename.Width = half;
                    Rename.Position = new Vector2(pad, top);
                    Delete.Texture = pill;
                    Delete.CaptionStyle = Style(textCol, font);
                    Delete.Caption = "Remove tab";
                    Delete.Width = half;
                    Delete.Position = new Vector2(pad + half + 6, top);
                }
                top += 20;
            }

            top += PellenorLive.F("chat.menu.bottom", 12);
            // The total height, used by Inside and for sizing the background panel.
            H = top;

            PellenorSkin.Apply(Bg, PellenorSkin.Panel(radius, radius, radius, radius, fill, edge, 1f), radius, W, H);
            Sync();
        }

        /// <summary>
        /// Sets every checkbox from the tab's mask; it does not reload the list, so callers Load
        /// first, and nothing is invalidated when the tab is out of range.
        /// </summary>
        public void Sync()
        {
            if (Tab < 0 || Tab >= PellenorChatTabs.Tabs.Count) return;
            var kinds = PellenorChatTabs.Tabs[Tab].Kinds;
            // A kind counts as shown when any of its bits is set in the tab's mask.
            for (var i = 0; i < Checks.Length; i++) Checks[i].Selected = (kinds & PellenorChatKind.Offered[i]) != 0;
            Dialog.Invalidate();
        }

        public bool Inside(Vector2 dialogPoint)
        {
            // dialogPoint is in the dialog's coordinates; the rectangle includes its left and top
            // edges but not its right and bottom ones.
            return dialogPoint.X >= X && dialogPoint.Y >= Y && dialogPoint.X < X + W && dialogPoint.Y < Y + H;
        }
    }


    /// <summary>
    /// The commands you can type, listed in a menu. Every row hands its command to the
    /// dialog when pressed.
    /// </summary>
    public class PellenorChatKeysMenu : UIContainer
    {
        private UIChatDialog Dialog;

        private UIImage Bg;
        /// <summary>
        /// Every control Open adds, kept so the next Open can remove them all before building new
        /// rows.
        /// </summary>
        private List<UIElement> Rows = new List<UIElement>();
        public float W, H;

        public PellenorChatKeysMenu(UIChatDialog dialog)
        {
            Dialog = dialog;
            Bg = new UIImage();
            Add(Bg);
            Bg.BlockInput();
        }

        public void Open(List<KeyValuePair<int, VMTSOChatChannel>> channels, bool onProperty)
        {
            // Rows are rebuilt from scratch because the channels and whether you are on a property
            // can change between openings.
            foreach (var old in Rows) Remove(old);
            Rows.Clear();

            var fill = PellenorSkin.Col("chat.col.menu", "1B222D", 1f);
            var edge = PellenorSkin.Col("chat.col.menu.edge", "364154", 1f);
            var textCol = PellenorSkin.Col("chat.col.text", "E7EAF0", 1f);
            var dimCol = PellenorSkin.Col("chat.col.dim", "8C95A6", 1f);
            var accent = PellenorSkin.ChatAccent();
            var buttonOver = PellenorSkin.Col("chat.col.button.over", "364154", 1f);
            var clear = Vector4.Zero;

            var font = (int)PellenorLive.F("chat.menu.font", 9);
            var pad = PellenorLive.F("chat.menu.pad", 12);
            var radius = PellenorLive.F("chat.menu.radius", 8);

            W = PellenorLive.F("chat.keysmenu.w", 300);
            var keyW = PellenorLive.F("chat.keysmenu.key", 42);
            var nameW = PellenorLive.F("chat.keysmenu.name", 66);
            //each row is a button: clear at rest, tinted when hovered or pressed
            var rowH = (int)PellenorLive.F("chat.keysmenu.row", 22);
            // The row texture is made at rowH, so the buttons match the row height.
            var rowTex = PellenorSkin.Button("keyrow", 30, rowH, 6, new[] { clear, PellenorSkin.Fade(accent, 0.45f), buttonOver, clear }, new[] { clear, clear, clear, clear });

            var st = TextStyle.DefaultLabel.Clone();
            st.Size = font;
            st.Shadow = false;
            st.Color = PellenorSkin.Solid(textCol);
            var ds = st.Clone();
            ds.Color = PellenorSkin.Solid(dimCol);

            var top = PellenorLive.F("chat.menu.top", 10);

            // Adds one clickable row of command, name and description, then moves the shared top
            // down by rowH + 2.
            Action<string, string, string, Color> row = (key, name, what, col) =>
            {
                var bg = new UIButton(rowTex);
                // The button reaches 4px past the padding on each side, so its hover tint frames
                // the text.
                bg.Width = W - pad * 2 + 8;
                bg.Position = new Vector2(pad - 4, top);
                var pick = key;
                // Clicking a row hands its command text, such as "/w", to the dialog.
                bg.OnButtonClick += (x) => Dialog.PellenorKeyPicked(pick);
                Add(bg);
                Rows.Add(bg);

                var chStyle = st.Clone();
                chStyle.Color = col; //its own colour, so a kind reads the same everywhere
                var ch = new UILabel();
                ch.CaptionStyle = chStyle;
                ch.Caption = key;
                ch.Position = new Vector2(pad, top);
                ch.Size = new Vector2(keyW, rowH);
                ch.Alignment = TextAlignment.Left | TextAlignment.CenterVertical;
                Add(ch);
                Rows.Add(ch);

                var nm = new UILabel();
                nm.CaptionStyle = st;
                nm.Caption = st.TruncateToWidth(name ?? "", (int)nameW - 4);
                nm.Position = new Vector2(pad + keyW, top);
                nm.Size = new Vector2(nameW, rowH);
                nm.Alignment = TextAlignment.Left | TextAlignment.CenterVertical;
                Add(nm);
                Rows.Add(nm);

                var wt = new UILabel();
                wt.CaptionStyle = ds;
                // The description gets what is left of the width, never under 10; with the
                // defaults that is 300 - 24 - 42 - 66 = 168.
                var whatW = W - pad * 2 - keyW - nameW;
                wt.Caption = ds.TruncateToWidth(what ?? "", (int)Math.Max(10, whatW));
                wt.Position = new Vector2(pad + keyW + nameW, top);
                wt.Size = new Vector2(Math.Max(10, whatW), rowH);
                wt.Alignment = TextAlignment.Left | TextAlignment.CenterVertical;
                Add(wt);
                Rows.Add(wt);
                top += rowH + 2;
            };

            // The same colour a kind's lines have in the chat, made solid.
            Func<int, Color> kindCol = (kk) => PellenorSkin.Solid(PellenorSkin.Col("", PellenorChat.KindHex(kk), 1f));

            //which commands to offer, a letter each: "sewrc" by default; the channels only
            //on a property with more than one
            var rowsWanted = PellenorLive.S("chat.keysmenu.rows", "sewrc") ?? "";
            // Say and Emote are listed only on a property.
            if (onProperty)
            {
                if (rowsWanted.Contains("s")) row("/s", "Say", "talk on this property", kindCol(PellenorChatKind.Say));
                if (rowsWanted.Contains("e")) row("/e", "Emote", "what your sim does, one line", kindCol(PellenorChatKind.Emote));
            }
            if (rowsWanted.Contains("w")) row("/w", "Whisper", "private, to one sim anywhere", kindCol(PellenorChatKind.Whisper));
            // Reply uses the whisper colour, since its answer is a whisper.
            if (rowsWanted.Contains("r")) row("/r", "Reply", "answer the last whisper", kindCol(PellenorChatKind.Whisper));
            if (rowsWanted.Contains("c")) row("/c", "City", "talk to everyone online", kindCol(PellenorChatKind.City));
            // Channel rows need the letter "n", a property, and more than one channel.
            if (rowsWanted.Contains("n") && onProperty && channels != null && channels.Count > 1)
                foreach (var ch in channels)
                {
                    // The loop stops at the first key above 9, so no channel after it is offered.
                    if (ch.Key > 9) break; //only single-digit channels are offered
                    row("/" + ch.Key, ch.Value.Name ?? "", "channel of this property", ch.Value.TextColor);
                }
            if (rowsWanted.Contains("o")) row("/who", "Who", "sims here and online in the city", PellenorSkin.Solid(textCol));
            if (rowsWanted.Contains("h")) row("/help", "Help", "the list of commands, in the chat", PellenorSkin.Solid(textCol));

            // Takes back the 2px gap the last row added.
            top += PellenorLive.F("chat.menu.bottom", 12) - 2;
            H = top;

            PellenorSkin.Apply(Bg, PellenorSkin.Panel(radius, radius, radius, radius, fill, edge, 1f), radius, W, H);
            Visible = true;
        }

        public bool Inside(Vector2 dialogPoint)
        {
            return dialogPoint.X >= X && dialogPoint.Y >= Y && dialogPoint.X < X + W && dialogPoint.Y < Y + H;
        }
    }


    /// <summary>
    /// The menu for a name in the chat: whisper them, open their sim page, or give their
    /// whispers a tab of their own.
    /// </summary>
    public class PellenorChatNameMenu : UIContainer
    {
        private UIChatDialog Dialog;

        private UIImage Bg;
        private UILabel Title;
        private UIButton Whisper;
        private UIButton Page;
        private UIButton Own;

        /// <summary>
        /// Kept from Open, so the button handlers act on the sim the menu was opened for.
        /// </summary>
        public uint UID;
        public string Who = "";
        public float W, H;

        public PellenorChatNameMenu(UIChatDialog dialog)
        {
            Dialog = dialog;
            Bg = new UIImage();
            Add(Bg);
            Title = new UILabel();
            Add(Title);

            Whisper = new UIButton();
            Add(Whisper);
            Whisper.OnButtonClick += (btn) =>
            {
                // Starts a whisper to this sim and closes the menu.
                PellenorChat.StartWhisper(UID, Who);
                Dialog.PellenorCloseNameMenu();
            };
            Page = new UIButton();
            Add(Page);
            Page.OnButtonClick += (btn) =>
            {
                try
                {
                    // If the controller cannot be found, nothing opens; any exception is dropped,
                    // and the menu closes either way.
                    var ctrl = Dialog.FindController<Controllers.CoreGameScreenController>();
                    ctrl?.ShowPersonPage(UID);
                }
                catch (Exception) { }
                Dialog.PellenorCloseNameMenu();
            };

            Own = new UIButton();
            Add(Own);
            // Hands the sim to the dialog, and this handler does not close the menu itself.
            Own.OnButtonClick += (btn) => Dialog.PellenorWhisperToTab(UID, Who);

            Bg.BlockInput();
        }

        public void Open(uint uid, string who, bool whisper = false)
        {
            // A null name becomes "", so the title and the button handlers never see null.
            UID = uid; Who = who ?? "";
            //for a whisper, offer a tab of their own unless one is already open
            var wShow = whisper && uid != 0 && PellenorChatTabs.Tabs != null
                && !PellenorChatTabs.Tabs.Any(x => x.With == uid);
            var fill = PellenorSkin.Col("chat.col.menu", "1B222D", 1f);
            var edge = PellenorSkin.Col("chat.col.menu.edge", "364154", 1f);
            var textCol = PellenorSkin.Col("chat.col.text", "E7EAF0", 1f);
            var dimCol = PellenorSkin.Col("chat.col.dim", "8C95A6", 1f);
            var accent = PellenorSkin.ChatAccent();
            var button = PellenorSkin.Col("chat.col.button", "2A3342", 1f);
            var buttonOver = PellenorSkin.Col("chat.col.button.over", "364154", 1f);
            var clear = Vector4.Zero;

            var font = (int)PellenorLive.F("chat.menu.font", 9);
            var pad = PellenorLive.F("chat.menu.pad", 12);
            var radius = PellenorLive.F("chat.menu.radius", 8);

            W = PellenorLive.F("chat.namemenu.w", 150);

            var pill = PellenorSkin.Button("pill", 30, 20, 10, new[] { button, PellenorSkin.Fade(accent, 0.45f), buttonOver, PellenorSkin.Fade(button, 0.5f) }, new[] { clear, accent, clear, clear });

            var st = TextStyle.DefaultLabel.Clone();
            st.Size = font;
            st.Shadow = false;
            st.Color = PellenorSkin.Solid(textCol);
            st.SelectedColor = st.Color;
            st.HighlightedColor = st.Color;
            st.DisabledColor = st.Color;
            var ds = st.Clone();
            ds.Color = PellenorSkin.Solid(dimCol);

            var top = PellenorLive.F("chat.menu.top", 10);
            Title.CaptionStyle = ds;
            // The title is the sim's name, dimmed and cut to fit.
            Title.Caption = ds.TruncateToWidth(Who, (int)(W - pad * 2));
            Title.Position = new Vector2(pad, top);
            Title.Size = new Vector2(W - pad * 2, 16);
            Title.Alignment = CYVEFEN.Client.UI.Framework.TextAlignment.Left | CYVEFEN.Client.UI.Framework.TextAlignment.CenterVertical;
            top += 22;

            Whisper.Texture = pill;
            Whisper.CaptionStyle = st.Clone();
            Whisper.Caption = "Whisper";
            Whisper.Width = W - pad * 2;
            Whisper.Position = new Vector2(pad, top);
            // The step of 24 leaves a 4px gap under the 20px Whisper pill.
            top += 24;

            Page.Texture = pill;
            Page.CaptionStyle = st.Clone();
            Page.Caption = "Sim page";
            Page.Width = W - pad * 2;
            Page.Position = new Vector2(pad, top);
            top += 20;

            Own.Visible = wShow;
            if (wShow)
            {
                // With the extra button the height is 10 + 22 + 24 + 20 + 24 + 12 = 112 at the
                // defaults, and 88 without it.
                top += 4;
                Own.Texture = pill;
                Own.CaptionStyle = st.Clone();
                Own.Caption = PellenorLive.S("chat.namemenu.tab", "Move to new tab");
                Own.Width = W - pad * 2;
                Own.Position = new Vector2(pad, top);
                top += 20;
            }
            top += PellenorLive.F("chat.menu.bottom", 12);
            H = top;

            PellenorSkin.Apply(Bg, PellenorSkin.Panel(radius, radius, radius, radius, fill, edge, 1f), radius, W, H);
            Visible = true;
        }

        public bool Inside(Vector2 dialogPoint)
        {
            return dialogPoint.X >= X && dialogPoint.Y >= Y && dialogPoint.X < X + W && dialogPoint.Y < Y + H;
        }
    }
}
