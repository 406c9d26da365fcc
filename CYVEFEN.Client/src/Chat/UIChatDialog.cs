using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Panels.Chat
{
    /// <summary>
    /// The chat window (UIChatPanel.ChatDialog), in the chat skin (the live settings chat.*): a title strip with the
    /// lot's name, how many sims are here and the commands and options buttons; the tabs (PellenorChatTabs) with a
    /// + to add one; the lines of PellenorChat the shown tab shows, newest at the bottom, each in its kind's colour
    /// (PellenorChat.KindHex) with the speaker's name in the speaker's colour (PellenorChat.ColOf); and the typing box
    /// with where the text goes in front of it. Enter starts typing and sends the line (PellenorChat.Typed switches
    /// where it goes while typing, PellenorChat.Route decides where the line goes). A click on a name whispers to
    /// that sim; a right click on a name, a tab or the title opens its menu, and any click outside a menu closes it.
    /// The title strip moves the window and the corner grip sizes it, unless the window is locked.
    /// </summary>
    public class UIChatDialog : UICachedContainer
    {
        /// <summary>The window's size and place until it is moved: its bottom this far above the screen's.</summary>
        private const float DefaultW = 420, DefaultH = 240, DefaultLeft = 10, DefaultBottom = 70;

        public UIChatPanel Panel;

        private UIImage Bg, TitleBg, EntryBg, Grip;
        private UILabel Title, Count, Target, Hint;
        public UIButton KeysButton, OptionsButton, AddTabButton;
        public List<UIButton> TabButtons = new List<UIButton>();
        /// <summary>The typing box.</summary>
        public UITextEdit Box;
        /// <summary>The lines of the shown tab.</summary>
        public UIChatLines Lines;

        public PellenorChatTabMenu TabMenu;
        public PellenorChatKeysMenu KeysMenu;
        public PellenorChatNameMenu NameMenu;
        public PellenorChatMenu OptionsMenu;
        /// <summary>The menus, over the bottom bar (the screen adds it after the bar); it follows the window.</summary>
        public UIContainer MenuLayer = new UIContainer();

        /// <summary>The menus closed by the press now held, so the release on their own button does not open them again.</summary>
        private HashSet<UIElement> ClosedOnPress = new HashSet<UIElement>();
        private bool LeftWas, RightWas;
        private bool Dragging, Sizing;
        private Vector2 Grab;

        private long SeenSerial = -1;
        private int SeenNames;
        private string SeenText = "";
        private string TabsKey, TargetKey, SkinKey;
        private int CountTick;

        public UIChatDialog(UIChatPanel panel)
        {
            Panel = panel;
            Bg = new UIImage();
            Add(Bg);
            TitleBg = new UIImage();
            Add(TitleBg);
            Title = new UILabel();
            Add(Title);
            Count = new UILabel();
            Add(Count);
            KeysButton = new UIButton { Caption = "/", Tooltip = "Commands" };
            KeysButton.OnButtonClick += b => OpenKeys();
            Add(KeysButton);
            OptionsButton = new UIButton { Caption = "...", Tooltip = PellenorLive.S("chat.menu.tip", "Chat options") };
            OptionsButton.OnButtonClick += b => OpenOptions();
            Add(OptionsButton);
            AddTabButton = new UIButton { Caption = "+", Tooltip = "A new tab" };
            AddTabButton.OnButtonClick += b => NewTab();
            Add(AddTabButton);
            Lines = new UIChatLines(this);
            Add(Lines);
            EntryBg = new UIImage();
            Add(EntryBg);
            Target = new UILabel();
            Add(Target);
            Hint = new UILabel();
            Add(Hint);
            Box = new UITextEdit();
            Add(Box);
            Grip = new UIImage();
            Add(Grip);

            TabMenu = new PellenorChatTabMenu(this) { Visible = false };
            KeysMenu = new PellenorChatKeysMenu(this) { Visible = false };
            NameMenu = new PellenorChatNameMenu(this) { Visible = false };
            OptionsMenu = new PellenorChatMenu(this) { Visible = false };
            // The menus are drawn live over the window's picture, so they may reach past its edges.
            foreach (var menu in Menus) MenuLayer.Add(menu);

            PellenorResetPlace();
        }

        private UIContainer[] Menus
        {
            get { return new UIContainer[] { TabMenu, KeysMenu, NameMenu, OptionsMenu }; }
        }

        private float F(string key, float def)
        {
            return PellenorLive.F(key, def);
        }

        private float TitleH { get { return F("chat.title.h", 28); } }
        private float TabsH { get { return F("chat.tabs.h", 20); } }
        private float Pad { get { return F("chat.pad", 10); } }
        private float Gap { get { return F("chat.gap", 6); } }
        private float EntryH { get { return F("chat.entry.h", 26); } }

        /// <summary>The text size steps the player chose, within what stays readable.</summary>
        private static int Delta
        {
            get { return Math.Max(-4, Math.Min(8, GlobalSettings.Default.ChatDeltaScale)); }
        }

        private static TextStyle Style(Vector4 col, int size, bool shadow)
        {
            var style = TextStyle.DefaultLabel.Clone();
            style.Size = size;
            style.Shadow = shadow;
            style.Color = PellenorSkin.Solid(col);
            style.SelectedColor = style.Color;
            style.HighlightedColor = style.Color;
            style.DisabledColor = style.Color;
            style.CursorColor = style.Color;
            return style;
        }

        /// <summary>The style lines are drawn in.</summary>
        internal TextStyle LineStyle()
        {
            return Style(PellenorSkin.Col("chat.col.text", "E7EAF0"), 10 + Delta, F("chat.text.shadow", 1) > 0);
        }

        /// <summary>Places and paints every part for the window's size, the skin and the settings.</summary>
        private void Layout()
        {
            float w = Size.X, h = Size.Y, pad = Pad;
            var text = PellenorSkin.Col("chat.col.text", "E7EAF0");
            var dim = PellenorSkin.Col("chat.col.dim", "8C95A6");
            var accent = PellenorSkin.ChatAccent();
            var button = PellenorSkin.Col("chat.col.button", "2A3342");
            var over = PellenorSkin.Col("chat.col.button.over", "364154");
            var clear = Vector4.Zero;
            float r = F("chat.radius", 9);
            float opacity = Math.Max(0.1f, Math.Min(1f, GlobalSettings.Default.ChatWindowsOpacity));

            var body = PellenorSkin.Col("chat.col.body", "10141B", opacity);
            var border = PellenorSkin.Col("chat.col.border", "2C3443", Math.Min(1f, opacity + F("chat.border.plus", 0.25f)));
            PellenorSkin.Apply(Bg, PellenorSkin.Panel(r, r, r, r, body, border, 1f), r, w, h);
            var title = PellenorSkin.Col("chat.col.title", "1B222D", Math.Min(1f, opacity + F("chat.title.plus", 0.12f)));
            PellenorSkin.Apply(TitleBg, PellenorSkin.Panel(r, r, 0, 0, title, clear, 1f), r, w, TitleH);

            Title.CaptionStyle = Style(text, (int)F("chat.title.font", 10), false);
            Title.Caption = Title.CaptionStyle.TruncateToWidth(Panel.vm.TSOState.Name ?? "", (int)(w / 2));
            Title.Position = new Vector2(pad, F("chat.title.dy", 0));
            Title.Size = new Vector2(w / 2, TitleH);
            Title.Alignment = TextAlignment.Left | TextAlignment.Middle;
            Count.CaptionStyle = Style(dim, (int)F("chat.count.font", 8), false);
            Count.Position = new Vector2(pad + Title.CaptionStyle.MeasureString(Title.Caption).X + F("chat.count.gap", 8), F("chat.count.dy", 1));
            Count.Size = new Vector2(120, TitleH);
            Count.Alignment = TextAlignment.Left | TextAlignment.Middle;

            var small = PellenorSkin.Button("chatbtn", 24, 20, 6, new[] { button, PellenorSkin.Fade(accent, 0.45f), over, PellenorSkin.Fade(button, 0.5f) }, new[] { clear, accent, clear, clear });
            var buttonStyle = Style(text, 9, false);
            OptionsButton.Texture = small;
            OptionsButton.CaptionStyle = buttonStyle;
            OptionsButton.Position = new Vector2(w - pad - 24, (float)Math.Floor((TitleH - 20) / 2));
            KeysButton.Texture = small;
            KeysButton.CaptionStyle = buttonStyle;
            KeysButton.Position = new Vector2(w - pad - 24 - 4 - 24, OptionsButton.Y);

            LayoutTabs();

            float entryY = h - pad - EntryH;
            float linesY = TitleH + 4 + TabsH + Gap;
            Lines.Position = new Vector2(pad, linesY);
            Lines.Size = new Vector2(w - pad * 2, Math.Max(10, entryY - Gap - linesY));

            var grip = PellenorSkin.Make("chatgrip", 10, 10, buf =>
            {
                var col = new Vector4(1, 1, 1, 1);
                PellenorSkin.Line(buf, 10, 10, 9, 2, 2, 9, 1.2f, col);
                PellenorSkin.Line(buf, 10, 10, 9, 6, 6, 9, 1.2f, col);
            });
            Grip.Texture = grip;
            Grip.Position = new Vector2(w - 12, h - 12);
            LayoutEntry();
            SkinKey = SkinOf();
            RenderEvents();
        }

        /// <summary>What the window's look depends on, to paint it again when it changes.</summary>
        private string SkinOf()
        {
            var s = GlobalSettings.Default;
            return PellenorLive.Version + "/" + s.ChatWindowsOpacity + "/" + s.ChatDeltaScale + "/" + s.ChatLocked + "/" + Size;
        }

        private void LayoutTabs()
        {
            PellenorChatTabs.Load();
            foreach (var b in TabButtons) Remove(b);
            TabButtons.Clear();
            var text = PellenorSkin.Col("chat.col.text", "E7EAF0");
            var dim = PellenorSkin.Col("chat.col.dim", "8C95A6");
            var accent = PellenorSkin.ChatAccent();
            var over = PellenorSkin.Col("chat.col.button.over", "364154");
            var clear = Vector4.Zero;
            int th = (int)TabsH;
            var tex = PellenorSkin.Button("chattab", 24, th, 6, new[] { clear, PellenorSkin.Fade(accent, 0.45f), over, clear }, new[] { PellenorSkin.Fade(dim, 0.5f), accent, clear, clear });
            var style = Style(text, 9, false);
            float x = Pad, y = TitleH + 4, max = Size.X - Pad - 26;
            int active = PellenorChatTabs.Active;
            for (int i = 0; i < PellenorChatTabs.Tabs.Count; i++)
            {
                var tab = PellenorChatTabs.Tabs[i];
                int index = i;
                float tw = Math.Min(120, style.MeasureString(tab.Name).X + 18);
                var b = new UIButton(tex) { Width = tw, CaptionStyle = style, Position = new Vector2(x, y), Selected = i == active };
                b.Caption = style.TruncateToWidth(tab.Name, (int)tw - 10);
                if (tab.With != 0) b.Tooltip = "Your whispers with " + tab.Name;
                b.OnButtonClick += e => SelectTab(index);
                // Tabs past the window's width show once the window is wider or others are removed.
                b.Visible = x + tw <= max;
                AddAt(IndexOfLines(), b);
                TabButtons.Add(b);
                x += tw + 3;
            }
            AddTabButton.Texture = tex;
            AddTabButton.CaptionStyle = style;
            AddTabButton.Width = 22;
            AddTabButton.Position = new Vector2(Math.Min(x, max), y);
            TabsKey = TabsOf();
        }

        /// <summary>Where the tab buttons go in the drawing order: just under the lines.</summary>
        private int IndexOfLines()
        {
            return GetChildren().IndexOf(Lines);
        }

        private static string TabsOf()
        {
            PellenorChatTabs.Load();
            return GlobalSettings.Default.PellenorChatTabList + "|" + PellenorChatTabs.Active;
        }

        /// <summary>The typing box's row: where the text goes, the box and its hint.</summary>
        private void LayoutEntry()
        {
            float w = Size.X, pad = Pad, eh = EntryH, y = Size.Y - pad - eh;
            float opacity = Math.Max(0.1f, Math.Min(1f, GlobalSettings.Default.ChatWindowsOpacity));
            bool typing = Typing;
            string hex = TargetHex();
            var kindCol = PellenorSkin.Col("", hex);
            bool show = F("chat.focus.show", 1) > 0;
            float fillA = Math.Min(1f, opacity + F("chat.entry.plus", 0.2f) + (typing ? F("chat.focus.plus", 0.15f) : 0));
            if (show && !typing) fillA *= F("chat.idle.fill", 0.55f);
            var fill = PellenorSkin.Col("chat.col.entry", "0A0D12", fillA);
            var edge = show && typing ? PellenorSkin.Fade(kindCol, F("chat.focus.edge", 0.9f))
                : PellenorSkin.Col("chat.col.border", "2C3443", show ? F("chat.idle.edge", 0.55f) : 1f);
            float er = F("chat.entry.radius", 7);
            PellenorSkin.Apply(EntryBg, PellenorSkin.Panel(er, er, er, er, fill, edge, show && typing ? F("chat.focus.edge.w", 1.5f) : 1f), er, w - pad * 2, eh);
            EntryBg.Position = new Vector2(pad, y);

            int font = (int)F("chat.entry.font", 9) + Delta;
            float dy = F("chat.entry.dy", 0);
            Target.CaptionStyle = Style(kindCol, font, false);
            Target.Caption = TargetText();
            float tw = Target.CaptionStyle.MeasureString(Target.Caption).X;
            Target.Position = new Vector2(pad + 8, y + dy);
            Target.Size = new Vector2(tw, eh);
            Target.Alignment = TextAlignment.Left | TextAlignment.Middle;

            var entryStyle = Style(PellenorSkin.Col("chat.col.text", "E7EAF0"), font, false);
            if (show && !typing) entryStyle.Color = entryStyle.Color * (1f - F("chat.idle.text", 0.45f) / 2);
            Box.TextStyle = entryStyle;
            float bx = pad + 8 + tw + 5, lh = entryStyle.LineHeight;
            Box.Position = new Vector2(bx, y + (float)Math.Floor((eh - lh) / 2) + dy);
            Box.SetSize(Math.Max(20, w - pad - 8 - bx), lh);

            var dim = PellenorSkin.Col("chat.col.dim", "8C95A6", show && !typing ? 1f - F("chat.idle.text", 0.45f) / 2 : 1f);
            Hint.CaptionStyle = Style(dim, font, false);
            Hint.Caption = typing ? PellenorLive.S("chat.hint", "Type a message") : PellenorLive.S("chat.hint.idle", "Press Enter to chat");
            Hint.Position = new Vector2(bx, y + F("chat.hint.dy", 0));
            Hint.Size = new Vector2(Box.Size.X, eh);
            Hint.Alignment = TextAlignment.Left | TextAlignment.Middle;
            Hint.Visible = Box.CurrentText.Length == 0;
            TargetKey = TargetText() + "|" + typing + "|" + hex;
        }

        /// <summary>Whether the typing box has the keyboard.</summary>
        public bool Typing
        {
            get
            {
                var screen = Screen;
                return screen != null && screen.Focus == Box;
            }
        }

        private UIScreen Screen
        {
            get
            {
                UIElement root = this;
                while (root.Parent != null) root = root.Parent;
                return root as UIScreen;
            }
        }

        /// <summary>Where a plain line typed now goes, as shown in front of the box.</summary>
        private string TargetText()
        {
            var tab = PellenorChatTabs.Current;
            if (tab.With != 0) return "To " + tab.Name + ":";
            switch (PellenorChat.Target)
            {
                case PellenorChatKind.Whisper:
                    if (PellenorChat.WhisperTo != 0) return "To " + PellenorChat.WhisperName + ":";
                    break;
                case PellenorChatKind.City:
                    return "City:";
                case PellenorChatKind.Emote:
                    return "Emote:";
            }
            var ch = Panel.ChannelOf(Panel.Channel);
            return ch != null ? ch.Name + ":" : "Say:";
        }

        private string TargetHex()
        {
            if (PellenorChatTabs.Current.With != 0) return PellenorChat.KindHex(PellenorChatKind.Whisper);
            int target = PellenorChat.Target;
            if (target == PellenorChatKind.Whisper && PellenorChat.WhisperTo == 0) target = PellenorChatKind.Say;
            var ch = target == PellenorChatKind.Say ? Panel.ChannelOf(Panel.Channel) : null;
            if (ch != null) return ch.TextColor.R.ToString("X2") + ch.TextColor.G.ToString("X2") + ch.TextColor.B.ToString("X2");
            return PellenorChat.KindHex(target);
        }

        /// <summary>Builds the shown tab's lines again (after new lines, colours, tabs or settings) and redraws.</summary>
        public void RenderEvents()
        {
            if (TabsOf() != TabsKey) LayoutTabs();
            Lines.Build();
            LayoutEntry();
            SeenSerial = PellenorChat.Serial;
            Invalidate();
        }

        public void PellenorTabsChanged()
        {
            LayoutTabs();
            RenderEvents();
        }

        private void SelectTab(int index)
        {
            PellenorChatTabs.Active = index;
            Lines.Scroll = 0;
            PellenorTabsChanged();
        }

        private void NewTab()
        {
            PellenorChatTabs.AddTab("Tab " + PellenorChatTabs.Tabs.Count, PellenorChatKind.All);
            PellenorTabsChanged();
            // Its kinds are chosen at once.
            OpenTabMenu(PellenorChatTabs.Tabs.Count - 1);
        }

        private void OpenTabMenu(int index)
        {
            CloseMenus();
            TabMenu.Open(index);
            var b = index < TabButtons.Count ? TabButtons[index] : null;
            TabMenu.Position = Place(TabMenu.W, TabMenu.H, new Vector2(b != null ? b.X : Pad, TitleH + 4 + TabsH + 2));
        }

        private void OpenKeys()
        {
            if (ClosedOnPress.Contains(KeysMenu)) return;
            CloseMenus();
            KeysMenu.Open(Panel.Channels(), true);
            KeysMenu.Position = Place(KeysMenu.W, KeysMenu.H, new Vector2(KeysButton.X + KeysButton.Width - KeysMenu.W, TitleH));
        }

        private void OpenOptions()
        {
            if (ClosedOnPress.Contains(OptionsMenu)) return;
            CloseMenus();
            OptionsMenu.Reskin();
            OptionsMenu.Position = Place(OptionsMenu.W, OptionsMenu.H, new Vector2(Size.X + 4, 0));
            OptionsMenu.Visible = true;
        }

        private void OpenNameMenu(uint uid, string name, bool whisper, Vector2 at)
        {
            CloseMenus();
            NameMenu.Open(uid, name, whisper);
            NameMenu.Position = Place(NameMenu.W, NameMenu.H, at);
        }

        /// <summary>A menu's place in the window's units: where wanted, moved to stay on the screen.</summary>
        private Vector2 Place(float w, float h, Vector2 want)
        {
            var screen = UIScreen.Current;
            if (screen == null) return want;
            float x = Math.Max(-Position.X, Math.Min(screen.ScreenWidth - Position.X - w, want.X));
            float y = Math.Max(-Position.Y, Math.Min(screen.ScreenHeight - Position.Y - h, want.Y));
            // Past the screen's right edge the menu goes to the window's other side.
            if (x < want.X && want.X >= Size.X) x = Math.Max(-Position.X, -w - 4);
            return new Vector2((float)Math.Floor(x), (float)Math.Floor(y));
        }

        private void CloseMenus()
        {
            foreach (var menu in Menus) Close(menu);
        }

        private void Close(UIContainer menu)
        {
            if (!menu.Visible) return;
            // The options are saved as the menu goes (the background slider saves nothing itself); a pitch waiting to be
            // sent goes now.
            if (menu == OptionsMenu)
            {
                OptionsMenu.Flush();
                GlobalSettings.Default.Save();
            }
            menu.Visible = false;
        }

        public void PellenorCloseTabMenu()
        {
            Close(TabMenu);
        }

        public void PellenorCloseNameMenu()
        {
            Close(NameMenu);
        }

        /// <summary>A command picked in the keys menu goes into the typing box, which switches to it.</summary>
        public void PellenorKeyPicked(string command)
        {
            Close(KeysMenu);
            Box.CurrentText = command + " ";
            var screen = Screen;
            if (screen != null) screen.Focus = Box;
            TypedChanged();
        }

        /// <summary>The sim's whispers go to a tab of their own, shown now.</summary>
        public void PellenorWhisperToTab(uint id, string name)
        {
            PellenorChatTabs.EnsureConversation(id, name, true);
            Close(NameMenu);
            PellenorTabsChanged();
        }

        /// <summary>The chat's text a step bigger or smaller.</summary>
        public void ResizeChatDialogByDelta(int delta)
        {
            GlobalSettings.Default.ChatDeltaScale = Math.Max(-4, Math.Min(8, GlobalSettings.Default.ChatDeltaScale + delta));
            GlobalSettings.Default.Save();
            Layout();
        }

        /// <summary>The window back at its first place and size, at the bottom left.</summary>
        public void PellenorResetPlace()
        {
            var screen = UIScreen.Current;
            // Before the screen is set (the window is made with it), the window's height in UI pixels.
            float sh = screen != null && screen.ScreenHeight > 0 ? screen.ScreenHeight : GlobalSettings.Default.GraphicsHeight / CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor;
            Size = new Vector2(DefaultW, DefaultH);
            Position = new Vector2(DefaultLeft, (float)Math.Floor(sh - DefaultBottom - DefaultH));
            Layout();
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void OnMouseDown(UpdateState state)
        {
            if (GlobalSettings.Default.ChatLocked || Parent == null) return;
            var p = GetMousePosition(state.MouseState);
            Grab = Parent.GetMousePosition(state.MouseState) - Position;
            if (p.X >= Size.X - 14 && p.Y >= Size.Y - 14)
            {
                Sizing = true;
                Grab = Size - p;
            }
            else if (p.Y < TitleH) Dragging = true;
        }

        public override void OnMouseUp(UpdateState state)
        {
            Dragging = false;
            Sizing = false;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            var mouse = state.MouseState;
            bool left = mouse.LeftButton == ButtonState.Pressed, right = mouse.RightButton == ButtonState.Pressed;
            bool newLeft = left && !LeftWas, newRight = right && !RightWas;
            LeftWas = left;
            RightWas = right;
            var p = GetMousePosition(mouse);
            if (newLeft || newRight)
            {
                ClosedOnPress.Clear();
                if (!OnOtherDialog(mouse))
                {
                    foreach (var menu in Menus)
                    {
                        if (!menu.Visible || Inside(menu, p)) continue;
                        Close(menu);
                        ClosedOnPress.Add(menu);
                    }
                }
            }
            if (newRight && Mine(mouse)) RightClick(p);
            Move(state);
            MenuLayer.Position = Position;
            Keyboard(state);

            if (PellenorChat.Serial != SeenSerial) RenderEvents();
            else if (TabsOf() != TabsKey) PellenorTabsChanged();
            if (SkinOf() != SkinKey) Layout();
            Grip.Visible = !GlobalSettings.Default.ChatLocked;
            if (CountTick++ % 30 == 0)
            {
                var count = PellenorLive.S("chat.count", "%n here").Replace("%n", Panel.PellenorNamesHere().Count.ToString());
                if (Count.Caption != count) Count.Caption = count;
            }
        }

        private static bool Inside(UIContainer menu, Vector2 p)
        {
            var tab = menu as PellenorChatTabMenu;
            if (tab != null) return tab.Inside(p);
            var keys = menu as PellenorChatKeysMenu;
            if (keys != null) return keys.Inside(p);
            var name = menu as PellenorChatNameMenu;
            if (name != null) return name.Inside(p);
            return ((PellenorChatMenu)menu).Inside(p);
        }

        /// <summary>The element under the mouse, on the screen this window is on.</summary>
        private UIElement Under(MouseState mouse)
        {
            var screen = Screen;
            return screen != null ? screen.GetElementAt(mouse) : null;
        }

        /// <summary>Whether the mouse is on this window (or its menus).</summary>
        private bool Mine(MouseState mouse)
        {
            for (var e = Under(mouse); e != null; e = e.Parent) if (e == this) return true;
            return false;
        }

        /// <summary>Whether the mouse is on another window, an alert say, whose clicks leave the menus open.</summary>
        private bool OnOtherDialog(MouseState mouse)
        {
            for (var e = Under(mouse); e != null; e = e.Parent)
            {
                if (e == this) return false;
                if (e is UIDialog) return true;
            }
            return false;
        }

        private void RightClick(Vector2 p)
        {
            for (int i = 0; i < TabButtons.Count; i++)
            {
                var b = TabButtons[i];
                if (b.Visible && p.X >= b.X && p.Y >= b.Y && p.X < b.X + b.Width && p.Y < b.Y + b.Size.Y)
                {
                    OpenTabMenu(i);
                    return;
                }
            }
            var hit = Lines.NameAt(p - Lines.Position);
            if (hit != null)
            {
                OpenNameMenu(hit.UID, hit.Name, hit.Whisper, p);
                return;
            }
            if (p.Y < TitleH) OpenOptions();
        }

        /// <summary>The window follows the mouse while its title is held, or its size while the grip is.</summary>
        private void Move(UpdateState state)
        {
            if (!Dragging && !Sizing) return;
            if (state.MouseState.LeftButton != ButtonState.Pressed || GlobalSettings.Default.ChatLocked || Parent == null)
            {
                Dragging = false;
                Sizing = false;
                return;
            }
            var screen = UIScreen.Current;
            float sw = screen != null ? screen.ScreenWidth : GlobalSettings.Default.GraphicsWidth;
            float sh = screen != null ? screen.ScreenHeight : GlobalSettings.Default.GraphicsHeight;
            if (Dragging)
            {
                var to = Parent.GetMousePosition(state.MouseState) - Grab;
                // The title strip stays on the screen, so the window can always be taken back.
                to.X = Math.Max(40 - Size.X, Math.Min(sw - 40, to.X));
                to.Y = Math.Max(0, Math.Min(sh - TitleH, to.Y));
                Position = new Vector2((float)Math.Round(to.X), (float)Math.Round(to.Y));
            }
            else
            {
                var size = GetMousePosition(state.MouseState) + Grab;
                size.X = Math.Max(F("chat.min.w", 300), Math.Min(sw - Position.X, size.X));
                size.Y = Math.Max(F("chat.min.h", 170), Math.Min(sh - Position.Y, size.Y));
                size = new Vector2((float)Math.Round(size.X), (float)Math.Round(size.Y));
                if (size != Size)
                {
                    Size = size;
                    Layout();
                }
            }
        }

        /// <summary>Enter starts typing and sends; the text typed switches where it goes; a whisper started elsewhere takes the box.</summary>
        private void Keyboard(UpdateState state)
        {
            var screen = Screen;
            if (screen == null) return;
            if (Typing && state.TextInput.Contains('\r'))
            {
                var text = Box.CurrentText.Replace("\r", "").Replace("\n", "");
                Box.CurrentText = "";
                SeenText = "";
                if (text.Trim().Length == 0)
                {
                    if (F("chat.enter.leave", 1) > 0) screen.Focus = null;
                }
                else
                {
                    Panel.Send(text);
                    if (F("chat.enter.keep", 0) <= 0) screen.Focus = null;
                }
            }
            // Enter comes as a typed '\r' too, which a short press between two updates still gives.
            else if (!Typing && screen.Focus == null && (state.NewKeys.Contains(Keys.Enter) || state.TextInput.Contains('\r'))) screen.Focus = Box;
            if (PellenorChat.FocusRequest)
            {
                PellenorChat.FocusRequest = false;
                screen.Focus = Box;
            }
            if (Box.CurrentText != SeenText || PellenorChat.NamesVersion != SeenNames) TypedChanged();
            string key = TargetText() + "|" + Typing + "|" + TargetHex();
            if (key != TargetKey || Hint.Visible != (Box.CurrentText.Length == 0)) LayoutEntry();
        }

        /// <summary>A command at the start of the text switches where it goes and leaves the rest in the box.</summary>
        private void TypedChanged()
        {
            string rest;
            if (PellenorChat.Typed(Box.CurrentText, Panel, out rest)) Box.CurrentText = rest;
            SeenText = Box.CurrentText;
            SeenNames = PellenorChat.NamesVersion;
            LayoutEntry();
        }
    }
}
