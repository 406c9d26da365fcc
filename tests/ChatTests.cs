/*
 * Exercises the chat window of a running GameHarness by feeding it hand-built input frames
 * (pointer, buttons, typed characters, keys) and by sending chat commands straight to the lot's
 * VM. It then reads the results from PellenorChat's lines, target and colours, from
 * PellenorChatTabs, from GlobalSettings and its file, and from TTSDevice.Spoken. All of that state
 * outlives a harness, so most tests wrap themselves in Saved. Saved snapshots every public
 * GlobalSettings field and the settings file, then restores them, the kind colours and the active
 * tab on dispose. Commands sent to the VM show only after Ticks has advanced it and stepped the UI
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels.Chat;
using CYVEFEN.Common.Audio;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using CYVEFEN.UI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CYVEFEN.Tests
{
    /// <summary>
    /// The chat window on the screen the game starts: lines said on the lot, the typing box, the tab, keys, name and
    /// options menus, the chat colour and voice on the VM, and text to speech.
    /// </summary>
    [Collection("Game")]
    public class ChatTests
    {
        /// <summary>The lot's roommate (content/lots/community.txt).</summary>
        private const uint Sasha = 1002;

        /// <summary>The settings as they were, put back (and the file with them) when disposed.</summary>
        private sealed class Saved : IDisposable
        {
            /// <summary>
            /// Every public instance field of GlobalSettings, mapped to its value at construction.
            /// </summary>
            private Dictionary<FieldInfo, object> Fields;
            /// <summary>
            /// The settings file's text, or null when there was no file, which Dispose turns into
            /// deleting it.
            /// </summary>
            private string File;

            public Saved()
            {
                var s = GlobalSettings.Default;
                // HashSet<uint> fields are copied into new sets, since keeping the reference alone
                // would also capture later changes made to the same set.
                Fields = typeof(GlobalSettings).GetFields(BindingFlags.Public | BindingFlags.Instance).ToDictionary(f => f,
                    f => f.FieldType == typeof(HashSet<uint>) ? new HashSet<uint>((HashSet<uint>)f.GetValue(s)) : f.GetValue(s));
                File = System.IO.File.Exists(GlobalSettings.FilePath) ? System.IO.File.ReadAllText(GlobalSettings.FilePath) : null;
            }

            /// <summary>
            /// The restore order is: kind colours from the saved colour string, then every field,
            /// then the file, then the tab and chat state.
            /// </summary>
            public void Dispose()
            {
                // The kind colours PellenorChat holds, as they were.
                var colours = (string)Fields[typeof(GlobalSettings).GetField("PellenorChatColors")];
                // Each offered kind looks for its "kind:hex" entry in the saved comma list; for
                // the entry k:FF8800, kind k gets FF8800, and a kind with no entry gets null.
                foreach (var kind in PellenorChatKind.Offered)
                {
                    var own = colours.Split(',').FirstOrDefault(x => x.StartsWith(kind + ":"));
                    PellenorChat.SetKindHex(kind, own != null ? own.Substring(own.IndexOf(':') + 1) : null);
                }
                // Fields are written back through reflection onto the same Default instance the
                // tests changed.
                foreach (var kv in Fields) kv.Key.SetValue(GlobalSettings.Default, kv.Value);
                if (File != null) System.IO.File.WriteAllText(GlobalSettings.FilePath, File);
                else System.IO.File.Delete(GlobalSettings.FilePath);
                // Only the active tab index is reset here; tabs that a test added stay unless that
                // test removes them.
                PellenorChatTabs.Active = 0;
                PellenorChat.SayNow();
            }
        }

        /// <summary>One update with the mouse at a point (UI pixels), its buttons, and these characters typed.</summary>
        private static void Input(GameHarness g, Vector2 ui, bool left = false, bool right = false, string typed = "", params Keys[] keys)
        {
            // One frame: the left and right buttons are pressed only as asked, the middle and
            // extra buttons are released, and the scroll value is 0.
            var state = new UpdateState
            {
                MouseState = new MouseState((int)ui.X, (int)ui.Y, 0, left ? ButtonState.Pressed : ButtonState.Released,
                    ButtonState.Released, right ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released),
                KeyboardState = new KeyboardState(keys),
                WindowFocused = true
            };
            // The keys go into NewKeys as well as the keyboard state, so they count as pressed in
            // this frame and not only held.
            state.NewKeys.AddRange(keys);
            // Each character of typed becomes text input; Say and the Enter presses pass "\r"
            // together with Keys.Enter.
            state.TextInput.AddRange(typed);
            // The frame goes straight to the game's Step, bypassing the harness's own input.
            g.Game.Step(state);
        }

        private static Vector2 Middle(UIElement e)
        {
            var b = e.GetBounds();
            // Half the element's size, turned from its own coordinates into a window point.
            return e.LocalPoint(new Vector2(b.Width / 2f, b.Height / 2f));
        }

        private static void RightClick(GameHarness g, Vector2 ui)
        {
            // Up, down, up over three frames, so both the press and the release are seen as
            // changes; a single pressed frame would never show a release.
            Input(g, ui);
            Input(g, ui, right: true);
            Input(g, ui);
        }

        /// <summary>Types the text into the chat's box and sends it with Enter.</summary>
        private static void Say(GameHarness g, string text)
        {
            var chat = g.Screen.ChatPanel.ChatDialog;
            // The click focuses the box; the text arrives in one frame and Enter in the next.
            g.Click(chat.Box);
            Input(g, Middle(chat.Box), typed: text);
            Input(g, Middle(chat.Box), typed: "\r", keys: Keys.Enter);
        }

        private static T Shown<T>(GameHarness g) where T : UIElement
        {
            // Only children of the screen's top-level containers are searched, one level deep, and
            // the last match is the most recently added one; this is null when there is none.
            return g.Screen.GetChildren().OfType<UIContainer>().SelectMany(c => c.GetChildren()).OfType<T>().LastOrDefault();
        }

        private static Color Hex(string hex)
        {
            // The hex is read as RRGGBB: "FF8800" gives 0xFF8800, which splits into (255, 136, 0);
            // >> binds tighter than &, so each channel is shifted and then masked.
            int v = Convert.ToInt32(hex, 16);
            return new Color(v >> 16 & 255, v >> 8 & 255, v & 255);
        }

        private static void Ticks(GameHarness g, int n)
        {
            // n VM ticks, then one UI step, so the window shows what the ticks produced.
            for (int i = 0; i < n; i++) g.Screen.vm.Tick();
            g.Step();
        }

        /// <summary>Picks the colour in the middle of an alert's picker and presses its first button; gives the colour.</summary>
        private static Color Pick(GameHarness g)
        {
            var alert = Shown<UIAlert>(g);
            var picker = alert.GetChildren().OfType<UIColorPicker>().Single();
            // The click lands on the picker's middle, and the alert's ResponseText then holds the
            // picked colour as a decimal RGB number.
            g.Click(picker);
            int rgb = int.Parse(alert.ResponseText);
            g.Click(alert.ButtonElements[0]);
            // Pressing the first button must take the alert off the screen.
            Assert.Null(alert.Parent);
            return new Color(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
        }

        [Fact]
        public void TheEmojiOnlyFilterKeepsEmojiRegisteredAsPrivateUseCharacters()
        {
            // A new emoji is registered and given a character; EmojiOnly must keep it and U+2600
            // and drop the words around them.
            char pua = CYVEFEN.Common.Rendering.Emoji.EmojiPua.Register(new CYVEFEN.Common.Rendering.Emoji.EmojiEntry { Names = new[] { "wave" } });
            var kept = GameFacade.Emojis.EmojiOnly("hi " + pua + " there \u2600", 1);
            // Spaces are stripped before comparing, so only which characters were kept is checked.
            Assert.Equal(pua + "\u2600", kept.Replace(" ", ""));
        }

        [Fact]
        public void TheWindowOpensAtTheBottomLeftWhereItsResetPutsIt()
        {
            using (var g = new GameHarness())
            {
                var chat = g.Screen.ChatPanel.ChatDialog;
                var opened = chat.Position;
                // The window's bottom must lie within 120 units of the screen's bottom, and its
                // left edge within 40 of the left.
                Assert.InRange(opened.Y + chat.Size.Y, g.Screen.ScreenHeight - 120, g.Screen.ScreenHeight);
                Assert.InRange(opened.X, 0, 40);
                // The reset must land exactly where the window opened.
                chat.PellenorResetPlace();
                Assert.Equal(opened, chat.Position);
            }
        }

        [Fact]
        public void TheOptionsMenuAtTheResetPlaceLiesOverTheBottomBar()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var chat = g.Screen.ChatPanel.ChatDialog;
                chat.PellenorResetPlace();
                g.Click(chat.OptionsButton);
                var reset = chat.OptionsMenu.GetChildren().OfType<UIButton>().Single(b => b.Caption == "Reset position and size");
                Assert.True(chat.OptionsMenu.Visible);
                var at = Middle(reset);
                // The element found under the Reset button's middle must be that button, so
                // nothing covers the menu there, including the bottom bar.
                Assert.Same(reset, g.Screen.GetElementAt(new MouseState((int)at.X, (int)at.Y, 0, ButtonState.Released,
                    ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released)));
            }
        }

        [Fact]
        public void ALineSaidOnTheLotAppearsInTheWindowInItsColours()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var me = g.Screen.vm.GetAvatarByPersist(g.Screen.vm.MyUID);
                Say(g, "Fresh bread here");
                // Sending clears the screen's focus from the box.
                Assert.Null(g.Screen.Focus);
                // One tick runs the chat command that the send gave the VM.
                Ticks(g, 1);

                var line = PellenorChat.Lines.Last();
                Assert.Equal(PellenorChatKind.Say, line.Kind);
                Assert.Equal(me.PersistID, line.UID);
                Assert.NotNull(line.Evt);
                var row = g.Screen.ChatPanel.ChatDialog.Lines.Rows.Last();
                // The row's pieces joined give the speaker's name, a colon and the words.
                Assert.Equal("Robin: Fresh bread here", string.Concat(row.Select(p => p.Text)));
                // The name in the sim's chat colour, the words in the colour of lines said here.
                Assert.Equal(new Color(me.TSOState.ChatColor, 255), row[0].Col);
                Assert.Equal(Hex(PellenorChat.KindHex(PellenorChatKind.Say)), row.Last().Col);
            }
        }

        [Fact]
        public void TypingACommandAndANameRetargetsTheBox()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var chat = g.Screen.ChatPanel.ChatDialog;
                g.Click(chat.Box);
                // A command and its trailing space switch the target and empty the box.
                Input(g, Middle(chat.Box), typed: "/e ");
                Assert.Equal(PellenorChatKind.Emote, PellenorChat.Target);
                Assert.Equal("", chat.Box.CurrentText);

                // A name the client does not know yet is asked of the city; the box switches once it is known.
                chat.Box.CurrentText = "";
                // The whisper target changes only once the name is known, which is polled for up
                // to 5 s with a stopwatch.
                Input(g, Middle(chat.Box), typed: "/w Sasha ");
                var clock = Stopwatch.StartNew();
                while (PellenorChat.Target != PellenorChatKind.Whisper && clock.ElapsedMilliseconds < 5000) g.Step();
                Assert.Equal(Sasha, PellenorChat.WhisperTo);
                Assert.Equal("Sasha", PellenorChat.WhisperName);
                Assert.Equal("", chat.Box.CurrentText);
                // An Enter on the empty box sends nothing and leaves it (see the last test), so no
                // focus carries past this test.
                Input(g, Vector2.Zero, typed: "\r", keys: Keys.Enter);
            }
        }

        [Fact]
        public void TheTabMenuKeepsKindsColourAndNameInTheSettings()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var chat = g.Screen.ChatPanel.ChatDialog;
                g.Click(chat.AddTabButton);
                // The new tab is appended, so its index is the last one.
                int tab = PellenorChatTabs.Tabs.Count - 1;
                Assert.True(chat.TabMenu.Visible);
                Assert.Equal(tab, chat.TabMenu.Tab);
                var buttons = chat.TabMenu.GetChildren().OfType<UIButton>().ToList();

                // Kinds: the first check takes what is said here off the tab.
                g.Click(buttons[0]);
                // XOR clears the Say bit from All, leaving every other kind on the tab.
                Assert.Equal(PellenorChatKind.All ^ PellenorChatKind.Say, PellenorChatTabs.Tabs[tab].Kinds);
                // A tab is stored as kinds, partner UID and name; 0 is the partner when the tab
                // has none, as the whisper tab later stores the roommate's UID there.
                Assert.Contains((PellenorChatKind.All ^ PellenorChatKind.Say) + ",0,", GlobalSettings.Default.PellenorChatTabList);

                // Colour of the kind, through the picker.
                g.Click(buttons[1]);
                var col = Pick(g);
                Assert.Equal(col, Hex(PellenorChat.KindHex(PellenorChatKind.Say)));
                // The colour is saved as the kind, a colon and its hex in PellenorChatColors.
                Assert.Contains(PellenorChatKind.Say + ":" + PellenorChat.KindHex(PellenorChatKind.Say), GlobalSettings.Default.PellenorChatColors);

                // Rename, through a prompt.
                g.Click(buttons[buttons.Count - 2]);
                var prompt = Shown<UIAlert>(g);
                Input(g, Vector2.Zero, typed: "Stalls");
                g.Click(prompt.ButtonElements[0]);
                Assert.Equal("Stalls", PellenorChatTabs.Tabs[tab].Name);
                // The rename reaches the saved tab list, after the kinds and the empty partner.
                Assert.EndsWith(",0,Stalls", GlobalSettings.Default.PellenorChatTabList);

                // A right click on the tab opens its menu again; a click outside closes it; Remove takes the tab away.
                RightClick(g, Middle(chat.TabButtons[tab]));
                Assert.True(chat.TabMenu.Visible);
                // A click at (4, 4) inside the chat window lies outside the menu, which closes it.
                g.ClickUI(chat.LocalPoint(new Vector2(4, 4)));
                Assert.False(chat.TabMenu.Visible);
                RightClick(g, Middle(chat.TabButtons[tab]));
                // The menu's last button is Remove.
                g.Click(chat.TabMenu.GetChildren().OfType<UIButton>().Last());
                // Removing the last tab brings the count back to that tab's index.
                Assert.Equal(tab, PellenorChatTabs.Tabs.Count);
                Assert.DoesNotContain("Stalls", GlobalSettings.Default.PellenorChatTabList);
            }
        }

        [Fact]
        public void TheKeysMenuHandsItsCommandToTheTypingBox()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var chat = g.Screen.ChatPanel.ChatDialog;
                g.Click(chat.KeysButton);
                Assert.True(chat.KeysMenu.Visible);
                var rows = chat.KeysMenu.GetChildren();
                // Each command's label follows its button, so the button is the child just before
                // the "/c" label.
                var city = rows.OfType<UILabel>().First(l => l.Caption == "/c");
                g.Click((UIButton)rows[rows.IndexOf(city) - 1]);
                Assert.False(chat.KeysMenu.Visible);
                Assert.Equal(PellenorChatKind.City, PellenorChat.Target);
                // Choosing a command sets the target, focuses the box and leaves it empty.
                Assert.Same(chat.Box, g.Screen.Focus);
                Assert.Equal("", chat.Box.CurrentText);
                Input(g, Vector2.Zero, typed: "\r", keys: Keys.Enter);
            }
        }

        [Fact]
        public void TheNameMenuMovesAWhisperersLinesToTheirOwnTab()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var chat = g.Screen.ChatPanel.ChatDialog;
                // The whisper is added to PellenorChat directly, bypassing the VM.
                PellenorChat.Add(new PellenorChatLine { Kind = PellenorChatKind.Whisper, UID = Sasha, Name = "Sasha", Text = "Meet me at the bench" });
                g.Step();
                // A step and a frame lay out the rows, so the name piece has a place to be
                // clicked.
                g.Frame();
                var name = chat.Lines.Rows.Last().First(p => p.Name != null).Name;
                // 2 units inside the name piece's corner, turned into a window point.
                var at = chat.Lines.LocalPoint(new Vector2(name.X + 2, name.Y + 2));
                RightClick(g, at);
                Assert.True(chat.NameMenu.Visible);
                Assert.Equal(Sasha, chat.NameMenu.UID);

                // The sim page, through the screen's controller.
                g.Click(chat.NameMenu.GetChildren().OfType<UIButton>().ElementAt(1));
                var page = Shown<CYVEFEN.Client.UI.Panels.PellenorSimPage>(g);
                Assert.NotNull(page);
                // The sim page is closed before the name menu is opened again.
                UIScreen.RemoveDialog(page);
                RightClick(g, at);

                g.Click(chat.NameMenu.GetChildren().OfType<UIButton>().Last());
                Assert.False(chat.NameMenu.Visible);
                // The current tab becomes a conversation with the whisperer's UID, saved with kind
                // Whisper, the UID and the name.
                Assert.Equal(Sasha, PellenorChatTabs.Current.With);
                Assert.Contains(PellenorChatKind.Whisper + "," + Sasha + ",Sasha", GlobalSettings.Default.PellenorChatTabList);
                // The whisper shows in its tab, and no longer in the first.
                Assert.Equal("Sasha whispers: Meet me at the bench", string.Concat(chat.Lines.Rows.Last().Select(p => p.Text)));
                g.Click(chat.TabButtons[0]);
                Assert.DoesNotContain(chat.Lines.Rows, r => string.Concat(r.Select(p => p.Text)).Contains("Meet me at the bench"));
                // Saved resets only the active tab, so the conversation tab is dropped here.
                PellenorChatTabs.DropConversations();
            }
        }

        [Fact]
        public void TheOptionsMenuKeepsEachChoiceAndSendsColourAndPitchToTheLot()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var s = GlobalSettings.Default;
                var chat = g.Screen.ChatPanel.ChatDialog;
                var me = g.Screen.vm.GetAvatarByPersist(g.Screen.vm.MyUID);
                // The starting values, against which the toggled and stepped values are checked.
                bool stamps = s.ChatShowTimestamp, locked = s.ChatLocked;
                int size = s.ChatDeltaScale;
                g.Click(chat.OptionsButton);
                Assert.True(chat.OptionsMenu.Visible);
                var sliders = chat.OptionsMenu.GetChildren().OfType<UISlider>().ToList();
                // Buttons: text to speech off, channels, all; whispers in chat, own tab; colour; -, +; stamps; lock; reset.
                var b = chat.OptionsMenu.GetChildren().OfType<UIButton>().ToList();

                // Going by the button order in the comment above: the slider click at its middle
                // sets the opacity; b[7] is +, b[8] stamps, b[9] lock, b[2] text to speech for
                // all, and b[4] whispers in their own tab.
                g.Click(sliders[0]);
                g.Click(b[7]);
                g.Click(b[8]);
                g.Click(b[9]);
                g.Click(b[2]);
                g.Click(b[4]);
                var bar = sliders[1].GetBounds();
                // 75% along the pitch slider must give a pitch above 0.
                g.ClickUI(sliders[1].LocalPoint(new Vector2(bar.Width * 0.75f, bar.Height / 2f)));
                int pitch = s.ChatTTSPitch;
                Assert.True(pitch > 0);
                g.Click(b[5]);
                var col = Pick(g);

                // A click outside closes the menu; every choice is in the settings file.
                g.ClickUI(chat.LocalPoint(new Vector2(4, 4)));
                Assert.False(chat.OptionsMenu.Visible);
                var file = File.ReadAllLines(GlobalSettings.FilePath);
                // The invariant culture matches the decimal point the file uses, whatever the
                // machine's locale.
                Assert.Contains("ChatWindowsOpacity=" + s.ChatWindowsOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture), file);
                Assert.True(s.ChatWindowsOpacity > 0.3f && s.ChatWindowsOpacity < 0.8f);
                // One + click raises the size by exactly one.
                Assert.Contains("ChatDeltaScale=" + (size + 1), file);
                Assert.Contains("ChatShowTimestamp=" + !stamps, file);
                Assert.Contains("ChatLocked=" + !locked, file);
                Assert.Contains("TTSMode=2", file);
                Assert.Contains("ChatTTSPitch=" + pitch, file);
                Assert.Contains("PellenorWhisperTab=1", file);
                // The picked colour becomes the player's own chat colour, stored packed.
                Assert.Equal(col.PackedValue, PellenorChat.MyColor);

                // The colour and the pitch reach the sim on the lot (VMNetChatParamCmd).
                Ticks(g, 1);
                Assert.Equal(col, me.TSOState.ChatColor);
                Assert.Equal(pitch, (int)me.TSOState.ChatTTSPitch);
            }
        }

        [Fact]
        public void TextToSpeechReadsOtherSimsLinesInTheirPitchAndChannelsOnlyWhereSwitchedOn()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var vm = g.Screen.vm;
                // The roommate's colour and pitch are set on the VM first, so its lines carry
                // pitch -40.
                vm.SendCommand(new VMNetChatParamCmd { ActorUID = Sasha, Col = Color.Orange, Pitch = -40 });
                GlobalSettings.Default.TTSMode = 2;
                vm.SendCommand(new VMNetChatCmd { ActorUID = Sasha, Message = "Bench is free" });
                Ticks(g, 1);
                // Spoken records each line read aloud as text and pitch.
                Assert.Equal(("Bench is free", -40), TTSDevice.Spoken.Last());

                // Channels: the market has it on, the crafters not.
                GlobalSettings.Default.TTSMode = 1;
                vm.SendCommand(new VMNetChatCmd { ActorUID = Sasha, Message = "Tools for sale", ChannelID = 1 });
                vm.SendCommand(new VMNetChatCmd { ActorUID = Sasha, Message = "Glue is dry", ChannelID = 2 });
                Ticks(g, 1);
                // The last line spoken is still the channel 1 line, yet the channel 2 line is
                // shown with its channel's name in brackets.
                Assert.Equal(("Tools for sale", -40), TTSDevice.Spoken.Last());
                Assert.Equal("[Crafters] Sasha: Glue is dry", string.Concat(g.Screen.ChatPanel.ChatDialog.Lines.Rows.Last().Select(p => p.Text)));
            }
        }

        [Fact]
        public void AChannelTheLotLacksIsRefusedByTheBoxAndTheServer()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var vm = g.Screen.vm;
                int lines = PellenorChat.Lines.Count;
                // The box refuses an unknown channel by itself and adds one notice line.
                Say(g, "/9 anyone?");
                Ticks(g, 1);
                Assert.Equal("There is no channel 9 on this property.", PellenorChat.Lines.Last().Text);
                Assert.Equal(lines + 1, PellenorChat.Lines.Count);

                // Unverified counts the commands the driver refuses; a channel 9 command sent
                // straight to the VM raises it by one and adds no line.
                int refused = vm.Driver.Unverified;
                vm.SendCommand(new VMNetChatCmd { Message = "lost", ChannelID = 9 });
                Ticks(g, 1);
                Assert.Equal(refused + 1, vm.Driver.Unverified);
                Assert.Equal(lines + 1, PellenorChat.Lines.Count);
            }
        }

        [Fact]
        public void EnterOnAnEmptyBoxSendsNothingAndLeavesIt()
        {
            using (var g = new GameHarness())
            using (new Saved())
            {
                var chat = g.Screen.ChatPanel.ChatDialog;
                int lines = PellenorChat.Lines.Count;
                // Enter on the unfocused box focuses it without sending anything.
                Input(g, Vector2.Zero, typed: "\r", keys: Keys.Enter);
                Assert.Same(chat.Box, g.Screen.Focus);
                // A box holding only spaces sends nothing on Enter and gives up the focus.
                Input(g, Vector2.Zero, typed: "   \r", keys: Keys.Enter);
                Ticks(g, 1);
                Assert.Null(g.Screen.Focus);
                Assert.Equal(lines, PellenorChat.Lines.Count);
            }
        }
    }
}
