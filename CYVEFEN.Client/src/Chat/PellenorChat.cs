using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Ninject;
using CYVEFEN.Common.DatabaseService;
using CYVEFEN.Common.DatabaseService.Model;
using CYVEFEN.Common.DataService;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.Common.Enum;
using CYVEFEN.Common.Utils;
using CYVEFEN.HIT;
using CYVEFEN.Client.Controllers;
using CYVEFEN.Client.Network;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.SimAntics.NetPlay.Model;
using CYVEFEN.Server.Protocol.Electron.Packets;

namespace CYVEFEN.Client.UI.Panels.Chat
{
    /// <summary>
    /// One chat history for the client: lines keep who said them and how they
    /// sounded (say, emote, whisper, city, info), slash commands pick where typed
    /// text goes, and whispers travel through the city server.
    /// </summary>
    public static class PellenorChat
    {
        /// <summary>
        /// Kind numbers are keys in saved colors and in skin names like "chat.kind.2". Changing one
        /// drops colors already saved for it.
        /// </summary>
        const int KindSay = PellenorChatKind.Say;
        const int KindEmote = PellenorChatKind.Emote;
        const int KindInfo = PellenorChatKind.Info;
        const int KindWhisper = PellenorChatKind.Whisper;
        const int KindCity = PellenorChatKind.City;

        /// <summary>
        /// Put at the front of a line so the property shows it as something the sim does.
        /// Nobody can write it on a keyboard.
        /// </summary>
        public const char EmoteMark = '\u2063';

        /// <summary>Every line shown in the chat, oldest first.</summary>
        public static List<PellenorChatLine> Lines = new List<PellenorChatLine>();
        /// <summary>
        /// A change counter. It is bumped by new lines, color changes, new targets and a change of
        /// sim, not only by new lines.
        /// </summary>
        public static long Serial;

        /// <summary>Where the next thing typed goes. A command in the text overrides it for one line.</summary>
        public static int Target = KindSay;
        public static uint WhisperTo;
        public static string WhisperName = "";

        /// <summary>Where plain text goes. A command switches there, and the box stays put.</summary>
        public static int StickyTarget = KindSay;
        public static uint StickyTo;
        public static string StickyName = "";

        /// <summary>
        /// Set only when an incoming whisper's name is known. /r and typing "/r " use it.
        /// </summary>
        public static uint LastFrom;
        public static string LastFromName = "";

        /// <summary>Names this run already knows, by who.</summary>
        public static Dictionary<uint, string> Names = new Dictionary<uint, string>();

        /// <summary>
        /// The name last asked of the city, so it is asked only once at a time,
        /// and the names the city did not know.
        /// </summary>
        static string Asked = "";
        static HashSet<string> NotFound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Counts up each time the city tells a name that was asked of it.</summary>
        public static int NamesVersion;

        /// <summary>Whispers sent and not yet failed, by the AckID they went out with.</summary>
        static Dictionary<string, Sent> Waiting = new Dictionary<string, Sent>();
        class Sent
        {
            public uint To;
            public string Name;
            public string Text;
        }

        /// <summary>
        /// Parsed from PellenorSimColors. SimColSrc is the text it was parsed from.
        /// </summary>
        static Dictionary<uint, uint> SimCols = new Dictionary<uint, uint>();
        static string SimColSrc;

        /// <summary>Chat colors picked per kind of line, as hex, by kind.</summary>
        static Dictionary<int, string> OwnColors;

        /// <summary>
        /// The color this sim talks with. It is kept per sim, falling back to the
        /// one chat color when no sim is logged in.
        /// </summary>
        public static uint MyColor
        {
            get
            {
                uint me = Me;
                uint c;
                // A stored 0 counts as unset and falls back to the one chat color.
                if (me != 0 && SimColMap().TryGetValue(me, out c) && c != 0) return c;
                return GlobalSettings.Default.ChatColor;
            }
            set
            {
                uint me = Me;
                if (me == 0)
                {
                    GlobalSettings.Default.ChatColor = value;
                    return;
                }
                var map = SimColMap();
                map[me] = value;
                GlobalSettings.Default.PellenorSimColorsMine.Add(me);
                // Saved as "id:color" pairs joined by ';', e.g. "1234:4294967295;5678:16711680".
                var sb = new StringBuilder();
                foreach (var kv in map)
                {
                    if (sb.Length > 0) sb.Append(';');
                    sb.Append(kv.Key).Append(':').Append(kv.Value);
                }
                // Keeping the string just written lets SimColMap see no change and skip parsing
                // again.
                SimColSrc = sb.ToString();
                GlobalSettings.Default.PellenorSimColors = SimColSrc;
            }
        }

        static Dictionary<uint, uint> SimColMap()
        {
            string src = GlobalSettings.Default.PellenorSimColors ?? "";
            // Parses only when the setting text differs from the last one parsed. Items that are
            // malformed or have id 0 are skipped.
            if (src != SimColSrc)
            {
                SimColSrc = src;
                SimCols = new Dictionary<uint, uint>();
                foreach (string item in src.Split(';'))
                {
                    string[] kv = item.Split(':');
                    uint id, color;
                    if (kv.Length == 2 && uint.TryParse(kv[0], out id) && uint.TryParse(kv[1], out color) && id != 0)
                    {
                        SimCols[id] = color;
                    }
                }
            }
            return SimCols;
        }

        /// <summary>
        /// Colors other sims talked with, always opaque.
        /// </summary>
        static Dictionary<uint, Color> Cols = new Dictionary<uint, Color>();

        /// <summary>The color a sim talked with, so its bubble and name tag match its chat line.</summary>
        public static bool ColOf(uint id, out Color col)
        {
            return Cols.TryGetValue(id, out col);
        }

        /// <summary>The sim this client plays, or 0 when there is none.</summary>
        public static uint Me
        {
            get
            {
                try
                {
                    // A network that throws while asked counts as no sim.
                    return Net != null ? Net.MyCharacter : 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        static uint MeWas;
        static CYVEFEN.Client.Network.Network Net;
        static IClientDataService Data;
        static CoreGameScreenController Game;

        public static void Attach(CYVEFEN.Client.Network.Network net, IClientDataService data, CoreGameScreenController game)
        {
            Net = net;
            Data = data;
            Game = game;

            uint me = Me;
            // Attach can run again for the same sim and keeps the history. Only a change of sim
            // clears lines, pending whispers, every target and conversation, and bumps Serial so
            // views redraw.
            if (me != MeWas)
            {
                MeWas = me;
                Lines.Clear();
                Waiting.Clear();
                Target = KindSay;
                WhisperTo = 0;
                WhisperName = "";
                LastFrom = 0;
                LastFromName = "";
                StickyTarget = KindSay;
                StickyTo = 0;
                StickyName = "";
                PellenorChatTabs.DropConversations();
                Serial++;
            }

            if (me != 0 && data != null)
            {
                try
                {
                    // The answer is stored on the game thread through GameThread.InUpdate. Letter
                    // needs this name before it can send.
                    data.Get<Avatar>(me).ContinueWith(x =>
                    {
                        GameThread.InUpdate(() =>
                        {
                            try { if (x.Result != null && x.Result.Avatar_Name != null) Names[me] = x.Result.Avatar_Name; }
                            catch (Exception) { }
                        });
                    });
                }
                catch (Exception) { }
            }
        }

        public static string Stamp()
        {
            return DateTime.Now.ToShortTimeString();
        }

        /// <summary>Put a line in the history once, and number it there, so every card agrees where in it sits.</summary>
        public static void Add(PellenorChatLine line)
        {
            // Numbers only ever grow, so they still order lines after the oldest ones are dropped.
            line.Serial = ++Serial;
            if (line.Stamp == null || line.Stamp.Length == 0) line.Stamp = Stamp();
            Lines.Add(line);
            // At most 500 lines are kept. The oldest goes first.
            if (Lines.Count > 500) Lines.RemoveAt(0);
            if (line.UID != 0 && !string.IsNullOrEmpty(line.Name)) Names[line.UID] = line.Name;
            // Only lines with a VM event other than Message update the remembered color.
            if (line.UID != 0 && line.Evt != null && line.Evt.Type != VMChatEventType.Message)
            {
                RememberCol(line.UID, line.Col);
            }
            // Outgoing whispers come through here too, so both sides of a talk reach the tabs.
            if (line.Kind == KindWhisper)
            {
                PellenorChatTabs.WhisperArrived(line);
            }
        }

        /// <summary>A line that is not from any sim, like a slash command's answer.</summary>
        public static void Info(string text)
        {
            Add(new PellenorChatLine { Kind = KindInfo, Text = text ?? "" });
        }

        static void LoadColors()
        {
            // Read once per run. Later changes to the setting outside SetKindHex are not seen.
            if (OwnColors != null) return;
            OwnColors = new Dictionary<int, string>();
            try
            {
                foreach (string item in (GlobalSettings.Default.PellenorChatColors ?? "").Split(','))
                {
                    string[] kv = item.Split(':');
                    int kind;
                    // Only the length is checked, not that the six characters are hex.
                    if (kv.Length == 2 && int.TryParse(kv[0], out kind) && kv[1].Length == 6)
                    {
                        OwnColors[kind] = kv[1];
                    }
                }
            }
            catch (Exception) { }
        }

        static string DefaultHex(int kind)
        {
            switch (kind)
            {
                case KindSay: return "E7EAF0";
                case KindEmote: return "FF8F4D";
                case KindWhisper: return "FF86F4";
                case KindCity: return "FFC6A8";
                case KindInfo: return "FFE27A";
                default: return "A9B1BF";
            }
        }

        /// <summary>The color, as six hex digits, that lines of a kind are shown in.</summary>
        public static string KindHex(int kind)
        {
            LoadColors();
            string hex;
            if (OwnColors.TryGetValue(kind, out hex)) return hex;
            // First the player's own pick, then the skin, then the built-in default. A skin value
            // that is not six characters falls back to the default.
            string skin = PellenorLive.S("chat.kind." + kind, DefaultHex(kind));
            if (skin == null || skin.Length != 6) return DefaultHex(kind);
            return skin;
        }

        /// <summary>Pick the color for a kind of line. Anything but six hex digits goes back to the default.</summary>
        public static void SetKindHex(int kind, string hex)
        {
            LoadColors();
            if (hex == null || hex.Length != 6) OwnColors.Remove(kind);
            else OwnColors[kind] = hex.ToUpperInvariant();
            // Stored as "kind:HEX" joined by commas, e.g. "1:E7EAF0,2:FF8F4D".
            GlobalSettings.Default.PellenorChatColors = string.Join(",", OwnColors.Select(x => x.Key + ":" + x.Value));
            GlobalSettings.Default.Save();
            // Bumped so lines already shown are redrawn in the new color.
            Serial++;
        }

        /// <summary>
        /// Decide where a line typed into the box goes.
        /// 
        /// @return true when the text is handled right here; false leaves it to the property's chat.
        /// </summary>
        public static bool Route(ref string text, UIChatPanel panel)
        {
            // Line breaks are removed so a pasted block goes out as one line.
            text = (text ?? "").Replace("\r", "").Replace("\n", "");
            // Blank input is swallowed: true means nothing goes to the property either.
            if (text.Trim().Length == 0) return true;

            var tab = PellenorChatTabs.Current;
            // An open conversation tab wins over Target. The whisper is sent with stay false, so
            // the target is left alone.
            if (text[0] != '/' && text[0] != '!')
            {
                if (tab.With != 0)
                {
                    SendWhisper(tab.With, tab.Name, text, false);
                    return true;
                }
                // A whisper target with no sim falls through to plain say, and that resets Target.
                if (Target == KindWhisper && WhisperTo != 0)
                {
                    SendWhisper(WhisperTo, WhisperName, text);
                    return true;
                }
                if (Target == KindCity)
                {
                    SendCity(text);
                    return true;
                }
                // An emote is for one line only. Back returns to the sticky target, and Stick
                // never stores an emote.
                if (Target == KindEmote)
                {
                    text = EmoteMark + text;
                    Back();
                    // SayHere gives false when on a property. The text, with the emote mark in
                    // front, is then sent by the property's chat.
                    return SayHere(panel);
                }
                Target = KindSay;
                Stick();
                return SayHere(panel);
            }

            // A line starting with ! is left to the property as it is.
            if (text[0] == '!')
            {
                return SayHere(panel);
            }

            // "/w Bibi hi" gives cmd "w" and rest "Bibi hi". A lone "/" gives an empty cmd, which
            // ends up in default.
            int sp = text.IndexOf(' ');
            string cmd = (sp < 0 ? text.Substring(1) : text.Substring(1, sp - 1)).ToLowerInvariant();
            string rest = sp < 0 ? "" : text.Substring(sp + 1).Trim();

            switch (cmd)
            {
                case "s": case "say":
                    Target = KindSay;
                    Stick();
                    if (rest.Length == 0) return true;
                    text = rest;
                    return SayHere(panel);

                // A one-line emote. Target is not changed.
                case "e": case "em": case "me": case "emote":
                    if (rest.Length == 0)
                    {
                        Info("Type /e and what your sim does, like: /e waves.");
                        return true;
                    }
                    text = EmoteMark + rest;
                    return SayHere(panel);

                case "w": case "whisper": case "t": case "tell":
                    WhisperCommand(rest);
                    return true;

                case "r": case "reply":
                    if (LastFrom == 0)
                    {
                        Info("Nobody has whispered to you yet.");
                        return true;
                    }
                    // With no message, /r only points the box at the last whisperer.
                    if (rest.Length == 0) StartWhisper(LastFrom, LastFromName);
                    else SendWhisper(LastFrom, LastFromName, rest);
                    return true;

                case "c": case "city":
                    Target = KindCity;
                    Stick();
                    if (rest.Length > 0) SendCity(rest);
                    return true;

                case "who":
                    Who(panel);
                    return true;

                case "help": case "?":
                    Help();
                    return true;

                default:
                    int idx;
                    // Only /1 to /9. On success false is returned with text set to rest, so the
                    // panel sends it on the picked channel.
                    if (cmd.Length == 1 && int.TryParse(cmd, out idx) && idx >= 1 && idx <= 9)
                    {
                        if (panel == null)
                        {
                            Info("You are not on a property.");
                            return true;
                        }
                        if (!panel.PellenorPickChannel(idx))
                        {
                            Info("There is no channel " + idx + " on this property.");
                            return true;
                        }
                        Target = KindSay;
                        Stick();
                        if (rest.Length == 0) return true;
                        text = rest;
                        return false;
                    }
                    // Unknown commands from an admin are left to the panel.
                    if (panel != null && panel.PellenorIsAdmin()) return false;
                    Info("There is no command /" + cmd + ". Type /help for the list.");
                    return true;
            }
        }

        /// <summary>Remember where plain talk goes now, so Back can hand back to it.</summary>
        static void Stick()
        {
            // An emote is never where plain talk sticks.
            if (Target == KindEmote) return;
            StickyTarget = Target;
            StickyTo = WhisperTo;
            StickyName = WhisperName;
        }

        /// <summary>Plain talk goes to the property again.</summary>
        public static void SayNow()
        {
            Target = KindSay;
            Stick();
        }

        /// <summary>Back to where plain talk was going.</summary>
        public static void Back()
        {
            Target = StickyTarget;
            WhisperTo = StickyTo;
            WhisperName = StickyName;
        }

        /// <summary>
        /// Text being typed into the box. When it starts with a command that names
        /// where it goes, switch there and give back the text after it. Commands
        /// without a target are left to the chat panel, so the admin shortcuts still work.
        /// </summary>
        public static bool Typed(string text, UIChatPanel panel, out string rest)
        {
            rest = text;
            // "/s " is the shortest text that can switch. Anything shorter, or text not starting
            // with '/', is plain typing.
            if (text == null || text.Length < 3 || text[0] != '/') return false;

            int sp = text.IndexOf(' ');
            // There is no target until a space follows the command. sp < 2 also rejects "/ ".
            if (sp < 2) return false;

            string name = text.Substring(1, sp - 1).ToLowerInvariant();
            string args = text.Substring(sp + 1);

            switch (name)
            {
                case "s": case "say":
                    Target = KindSay;
                    rest = args;
                    return true;
                case "e": case "em": case "me": case "emote":
                    Target = KindEmote;
                    rest = args;
                    return true;
                case "c": case "city":
                    Target = KindCity;
                    rest = args;
                    return true;
                case "r": case "reply":
                    // With nobody to answer, "/r " is left as typed.
                    if (LastFrom == 0) return false;
                    Target = KindWhisper;
                    WhisperTo = LastFrom;
                    WhisperName = LastFromName ?? "";
                    rest = args;
                    return true;
                case "w": case "whisper": case "t": case "tell":
                    return TypedWhisper(text, args, out rest);
                default:
                    int idx;
                    if (name.Length == 1 && int.TryParse(name, out idx) && idx >= 1 && idx <= 9
                        && panel != null && panel.PellenorPickChannel(idx))
                    {
                        Target = KindSay;
                        rest = args;
                        return true;
                    }
                    return false;
            }
        }

        static bool TypedWhisper(string text, string args, out string rest)
        {
            // On any failure rest stays the whole text, so the box keeps what was typed.
            rest = text;
            string tail = args.TrimStart();
            if (tail.Length == 0) return false;

            uint me = Me;
            if (tail[0] == '"')
            {
                int close = tail.IndexOf('"', 1);
                // close < 2 rejects empty quotes (""). The closing quote must be followed by a
                // space before the message, e.g. /w "Hippy Hippo" hi.
                if (close < 2 || close + 1 >= tail.Length || tail[close + 1] != ' ') return false;
                string want = tail.Substring(1, close - 1).Trim();
                foreach (var p in Names)
                {
                    if (p.Key != me && string.Equals(p.Value, want, StringComparison.OrdinalIgnoreCase))
                    {
                        Target = KindWhisper;
                        WhisperTo = p.Key;
                        WhisperName = p.Value;
                        rest = tail.Substring(close + 2);
                        return true;
                    }
                }
                // An unknown quoted name is asked of the city and the box is left as it is. When
                // the answer comes in, NamesVersion changes, so the same text can be checked
                // again.
                Ask(want);
                return false;
            }
            foreach (var p in Names.OrderByDescending(x => x.Value.Length))
            {
                string nm = p.Value;
                if (p.Key == me || nm.Length == 0) continue;
                // The name must be followed by a space, so it only matches once it is fully typed.
                // Longest names are tried first, so "Bibi Lou" wins over "Bibi". Our own sim is
                // skipped.
                if (tail.Length > nm.Length && tail[nm.Length] == ' ' && tail.StartsWith(nm, StringComparison.OrdinalIgnoreCase))
                {
                    Target = KindWhisper;
                    WhisperTo = p.Key;
                    WhisperName = nm;
                    rest = tail.Substring(nm.Length + 1);
                    return true;
                }
            }

            // A one, two or three word name typed out in full and followed by a
            // space. It can only be checked once the space is there, or a name
            // still being typed would be asked of the city a keystroke early.
            if (!text.EndsWith(" ")) return false;
            string target = tail.TrimEnd();
            if (target.Length == 0 || target.Split(' ').Length > 3) return false;
            Ask(target);
            return false;
        }

        /// <summary>
        /// Ask the city for a sim by name, so a whisper typed to it can be recognised
        /// once the answer is in. One name is asked at a time, and a name the city
        /// did not know is not asked again.
        /// </summary>
        static void Ask(string name)
        {
            // Names under 2 or over 40 characters are not asked, nor are names the city already
            // said it did not know.
            if (name.Length < 2 || name.Length > 40 || NotFound.Contains(name)) return;
            // Asked holds only the latest name. Asking another name overwrites it, so this only
            // stops repeats of the most recent one.
            if (string.Equals(name, Asked, StringComparison.OrdinalIgnoreCase)) return;
            Asked = name;
            try
            {
                CYVEFENFacade.Kernel.Get<IDatabaseService>().Search(new SearchRequest
                {
                    Query = name,
                    Type = SearchType.Sim
                }, true).ContinueWith(t => GameThread.InUpdate(() =>
                {
                    SearchResponseItem hit = null;
                    try
                    {
                        SearchResponse res = t.Result;
                        if (res != null && res.Items != null)
                        {
                            // Search results can be partial matches. Only an exact match, ignoring
                            // case, is accepted.
                            hit = res.Items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                    catch (Exception) { }
                    if (hit != null)
                    {
                        Remember(hit.EntityId, hit.Name);
                        NamesVersion++;
                    }
                    else
                    {
                        // The not-found set is cleared whole once it holds over 50 names, so old
                        // misses can be asked again.
                        if (NotFound.Count > 50) NotFound.Clear();
                        NotFound.Add(name);
                    }
                    // Cleared only if no other name was asked since, so a late answer does not
                    // unblock a newer question.
                    if (Asked == name) Asked = "";
                }));
            }
            catch (Exception)
            {
                // If the search cannot start, the name can be asked again on the next keystroke.
                Asked = "";
            }
        }

        /// <summary>
        /// /w and what follows it: a name the client already knows, a name in
        /// quotes as in /w "Hippy Hippo" hi, or else the first one, two or three
        /// words asked of the city in turn. The rest is the message.
        /// </summary>
        static void WhisperCommand(string args)
        {
            args = (args ?? "").TrimStart();
            if (args.Length == 0)
            {
                Info("Type /w, a name and your message, like: /w Bibi hello");
                return;
            }

            if (args[0] == '"')
            {
                int close = args.IndexOf('"', 1);
                // Without a closing quote, everything after the opening quote is the name and the
                // message is empty. That only points the box at the sim.
                string name = close < 0 ? args.Substring(1) : args.Substring(1, close - 1);
                string rest = close < 0 ? "" : args.Substring(close + 1).TrimStart();
                Find(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(name.Trim(), rest) }, 0);
                return;
            }

            // A known name must match whole words at the start, longest first. Our own sim is not
            // skipped here. Deliver then turns it away with "That is your own sim".
            foreach (var p in Names.OrderByDescending(x => x.Value.Length))
            {
                string nm = p.Value;
                if (nm.Length == 0 || args.Length < nm.Length) continue;
                if (!args.StartsWith(nm, StringComparison.OrdinalIgnoreCase)) continue;
                if (args.Length > nm.Length && args[nm.Length] != ' ') continue;
                Deliver(p.Key, nm, args.Substring(nm.Length).TrimStart());
                return;
            }

            string[] words = args.Split(' ');
            var tries = new List<KeyValuePair<string, string>>();
            // Shortest name first. "Hippy Hippo hi" tries "Hippy" with "Hippo hi", then "Hippy
            // Hippo" with "hi", then "Hippy Hippo hi" with "". A sim called "Hippy" would take the
            // whisper before "Hippy Hippo" is asked.
            for (int i = 1; i <= Math.Min(3, words.Length); i++)
            {
                tries.Add(new KeyValuePair<string, string>(
                    string.Join(" ", words.Take(i)),
                    string.Join(" ", words.Skip(i)).TrimStart()));
            }
            Find(tries, 0);
        }

        /// <summary>
        /// Asks the city for one try at a time. The next try is asked only after a miss, from the
        /// game thread. The list is never empty, because the caller's text is not empty.
        /// </summary>
        static void Find(List<KeyValuePair<string, string>> tries, int at)
        {
            if (at >= tries.Count)
            {
                // The failure names the first (shortest) try, not the last one asked.
                Info("No sim called \"" + tries[0].Key + "\" was found.");
                return;
            }
            string name = tries[at].Key;
            string rest = tries[at].Value;
            try
            {
                CYVEFENFacade.Kernel.Get<IDatabaseService>().Search(new SearchRequest
                {
                    Query = name,
                    Type = SearchType.Sim
                }, true).ContinueWith(t => GameThread.InUpdate(() =>
                {
                    SearchResponseItem hit = null;
                    try
                    {
                        SearchResponse res = t.Result;
                        if (res != null && res.Items != null)
                        {
                            hit = res.Items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                    catch (Exception) { }
                    if (hit != null)
                    {
                        Remember(hit.EntityId, hit.Name);
                        Deliver(hit.EntityId, hit.Name, rest);
                    }
                    else Find(tries, at + 1);
                }));
            }
            catch (Exception)
            {
                // If the search cannot even start, the remaining tries are not asked.
                Info("The city could not be asked for \"" + name + "\" right now.");
            }
        }

        static void Deliver(uint id, string name, string rest)
        {
            // An empty message only points the box at the sim.
            if (rest.Length == 0) StartWhisper(id, name);
            else SendWhisper(id, name, rest);
        }

        /// <summary>Put a sim's name in front of the typing box, so the next message goes to them.</summary>
        public static void StartWhisper(uint id, string name)
        {
            if (id == 0) return;
            if (id == Me)
            {
                Info("That is your own sim.");
                return;
            }
            Remember(id, name);
            Target = KindWhisper;
            WhisperTo = id;
            WhisperName = name ?? "";
            if (PellenorChatTabs.WhisperOwnTab)
            {
                PellenorChatTabs.EnsureConversation(id, WhisperName, true);
            }
            // The flag is left for the typing box to take up.
            FocusRequest = true;
            Serial++;
        }

        public static bool FocusRequest;

        /// <summary>
        /// Start a whisper to a sim when only their id is known, such as from a
        /// right click menu or from a bubble. Their name is asked from the city.
        /// </summary>
        public static void StartWhisperById(uint id)
        {
            WithName(id, name => StartWhisper(id, name));
        }

        public static string NameOf(uint id)
        {
            string n;
            return Names.TryGetValue(id, out n) ? n : null;
        }

        public static void Remember(uint id, string name)
        {
            if (id != 0 && !string.IsNullOrEmpty(name)) Names[id] = name;
        }

        public static void RememberCol(uint id, Color col)
        {
            if (id == 0) return;
            // Received colors are made opaque, so a color that came with alpha 0 still shows and
            // compares equal to the stored one.
            col.A = 255;
            Color old;
            // An unchanged color does not bump Serial, so views do not redraw for nothing.
            if (Cols.TryGetValue(id, out old) && old == col) return;
            Cols[id] = col;
            Serial++;
        }

        static void WithName(uint id, Action<string> then)
        {
            string n = NameOf(id);
            // With no data service the fallback "Sim id" is used at once and is not stored.
            if (n != null || Data == null)
            {
                then(n ?? ("Sim " + id));
                return;
            }
            try
            {
                Data.Get<Avatar>(id).ContinueWith(x => GameThread.InUpdate(() =>
                {
                    string name = null;
                    try { name = x.Result?.Avatar_Name; } catch (Exception) { }
                    // A fallback name is not stored, so a later lookup can still find the real
                    // one. then runs once on every path.
                    if (string.IsNullOrEmpty(name)) name = "Sim " + id;
                    else Names[id] = name;
                    then(name);
                }));
            }
            catch (Exception)
            {
                then("Sim " + id);
            }
        }

        /// <summary>
        /// Send a whisper through the city server. When the sim is not online it
        /// comes back failed with the AckID it went out with, so it can be told
        /// apart and sent as a letter instead.
        /// </summary>
        public static void SendWhisper(uint id, string name, string text, bool stay = true)
        {
            text = (text ?? "").Trim();
            if (id == 0 || text.Length == 0) return;
            if (id == Me)
            {
                Info("That is your own sim.");
                return;
            }
            // Cut to 200 characters before the emoji filter, which can empty the text. Hence the
            // second check.
            if (text.Length > 200) text = text.Substring(0, 200);
            if (GlobalSettings.Default.ChatOnlyEmoji > 0) text = GameFacade.Emojis.EmojiOnly(text, GlobalSettings.Default.ChatOnlyEmoji);
            if (text.Length == 0) return;

            // With stay false, as from a conversation tab, Target is left as it was.
            if (stay)
            {
                Target = KindWhisper;
                WhisperTo = id;
                WhisperName = name ?? "";
                Stick();
            }

            // A fresh Guid per whisper is the key in Waiting. The server sends it back on FAILED,
            // which is how the text is found again to send as a letter.
            string ack = Guid.NewGuid().ToString();
            Waiting[ack] = new Sent { To = id, Name = name ?? "", Text = text };
            // Past 60 pending whispers, one entry is dropped. A later failure for a dropped
            // whisper is still reported, but it can no longer become a letter.
            if (Waiting.Count > 60) Waiting.Remove(Waiting.Keys.First());

            try
            {
                // A missing network or a failed write is caught and reported. The line is then not
                // added.
                Net.CityClient.Write(new InstantMessage {
                    FromType = UserReferenceType.AVATAR,
                    From = Me,
                    To = id,
                    Type = InstantMessageType.MESSAGE,
                    Message = text,
                    AckID = ack,
                    Color = MyColor
                });
            }
            catch (Exception)
            {
                Info("Your whisper could not be sent.");
                return;
            }

            // The line goes into the history only after the write succeeded. It is marked Out and
            // drawn in our own color.
            Add(new PellenorChatLine {
                Kind = KindWhisper,
                UID = id,
                Name = name ?? "",
                Text = text,
                Out = true,
                Col = new Color(MyColor)
            });
        }

        /// <summary>A line to every sim in the city.</summary>
        public static void SendCity(string text)
        {
            text = (text ?? "").Trim();
            if (text.Length == 0) return;
            if (text.Length > 200) text = text.Substring(0, 200);
            if (GlobalSettings.Default.ChatOnlyEmoji > 0) text = GameFacade.Emojis.EmojiOnly(text, GlobalSettings.Default.ChatOnlyEmoji);
            if (text.Length == 0) return;

            // A city line makes the city where plain text goes from now on.
            Target = KindCity;
            Stick();

            try
            {
                // To 0 names no sim.
                Net.CityClient.Write(new InstantMessage {
                    FromType = UserReferenceType.AVATAR,
                    From = Me,
                    To = 0,
                    Type = InstantMessageType.MESSAGE,
                    Message = text,
                    AckID = "pellenor:city",
                    Color = MyColor
                });
            }
            catch (Exception)
            {
                Info("Your line could not be sent to the city.");
            }
        }

        /// <summary>
        /// A message from the city server. A whisper from somebody comes here, as
        /// does a city line, the answer to /who, or the note that a whisper of our
        /// own failed, which can fall back to a letter when the sim is not online.
        /// </summary>
        public static bool Incoming(InstantMessage m)
        {
            try
            {
                string ack = m.AckID ?? "";
                // City lines come back with the AckID "pellenor:city|" followed by the speaker's name.
                // Cutting that prefix off gives the name: "pellenor:city|Bibi"
                // gives "Bibi". Outgoing city lines use "pellenor:city" without the bar, so they never
                // match here.
                if (m.Type == InstantMessageType.MESSAGE && ack.StartsWith("pellenor:city|"))
                {
                    if (m.Color != 0) RememberCol(m.From, new Color(m.Color));
                    Add(new PellenorChatLine {
                        Kind = KindCity,
                        UID = m.From,
                        Name = ack.Substring("pellenor:city|".Length),
                        Text = m.Message ?? "",
                        Col = new Color(m.Color)
                    });
                    return true;
                }
                // The answer to /who is "count|names", e.g. "12|Bibi, Lou". Without a bar after at
                // least one character, nothing is shown.
                if (m.Type == InstantMessageType.MESSAGE && ack == "pellenor:who")
                {
                    string body = m.Message ?? "";
                    int bar = body.IndexOf('|');
                    if (bar > 0) Info("Online in the city (" + body.Substring(0, bar) + "): " + body.Substring(bar + 1));
                    return true;
                }
                // A failed whisper is matched to what was sent by its AckID. Only a match in
                // Waiting can be turned into a letter. Without one, only the failure is reported.
                if (m.Type == InstantMessageType.FAILED)
                {
                    Sent sent;
                    Waiting.TryGetValue(ack, out sent);
                    if (sent != null) Waiting.Remove(ack);
                    // The name comes from the whisper sent, then from known names, then "That
                    // sim".
                    string to = (sent != null ? sent.Name : null) ?? NameOf(m.From) ?? "That sim";
                    switch (m.Reason)
                    {
                        case InstantMessageFailureReason.RECIEVERNOTFOUND:
                            // A letter is tried only when the receiver was not found and the
                            // whisper is still in Waiting. When Letter fails, for example because
                            // our own name is not known yet, only "not online" is shown.
                            if (sent == null || !Letter(sent)) Info(to + " is not online.");
                            else Info(to + " is not online. Your message was sent as a letter.");
                            break;
                        case InstantMessageFailureReason.IGNORED:
                            Info(GameFacade.Strings.GetString("195", "19"));
                            break;
                        case InstantMessageFailureReason.IGNORINGOTHER:
                            Info(GameFacade.Strings.GetString("195", "18"));
                            break;
                        case InstantMessageFailureReason.FILTERED:
                            Info(GameFacade.Strings.GetString("225", "4"));
                            break;
                        default:
                            Info(GameFacade.Strings.GetString("195", "11"));
                            break;
                    }
                    return true;
                }
                // The sender gets a RECIEVED with the same AckID before anything is shown here.
                if (m.Type == InstantMessageType.MESSAGE && m.FromType == UserReferenceType.AVATAR)
                {
                    // Tell the sender the whisper arrived.
                    try
                    {
                        Net.CityClient.Write(new InstantMessage {
                            Type = InstantMessageType.RECIEVED,
                            AckID = m.AckID,
                            To = m.From,
                            FromType = UserReferenceType.AVATAR,
                            From = Me
                        });
                    }
                    catch (Exception) { }

                    uint from = m.From;
                    string text = m.Message ?? "";
                    Color col = new Color(m.Color);
                    if (m.Color != 0) RememberCol(from, col);
                    // LastFrom is set only once the name is known, so /r goes to the latest
                    // whisper whose name has arrived.
                    WithName(from, name =>
                    {
                        LastFrom = from;
                        LastFromName = name;
                        Add(new PellenorChatLine {
                            Kind = KindWhisper,
                            UID = from,
                            Name = name,
                            Text = text,
                            Col = col
                        });
                        try { HITVM.Get().PlaySoundEvent("ui_call_rec_next"); }
                        catch (Exception) { }
                    });
                    return true;
                }
                if (m.Type == InstantMessageType.MESSAGE)
                {
                    // Any other message is shown as a line of its own.
                    Info(m.Message ?? "");
                    return true;
                }
            }
            catch (Exception) { }
            // Every message counts as handled, including ones that threw or matched no case above.
            return true;
        }

        static bool Letter(Sent sent)
        {
            try
            {
                string from = NameOf(Me);
                // Our own name comes from the lookup in Attach. Until it has arrived, no letter
                // can be sent.
                if (from == null) return false;
                Net.CityClient.Write(new MailRequest
                {
                    Type = MailRequestType.Send,
                    Item = new MessageItem
                    {
                        Subject = "Whisper",
                        Body = sent.Text,
                        Type = 0,
                        Subtype = 0,
                        SenderID = Me,
                        SenderName = from,
                        TargetID = sent.To
                    }
                });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static void Help()
        {
            Info("Type the command and a space: the typing box switches there and stays until you switch again.");
            Info("/s  say on this property");
            Info("/e  what your sim does, like: /e waves");
            Info("/w name message  whisper to someone anywhere in the city (a name of several words goes in \"quotes\")");
            Info("/r  answer the last whisper");
            Info("/c  talk to the whole city");
            Info("/1 /2 ...  the channels of this property, in the order of their buttons");
            Info("/who  who is here and who is online");
            Info("Click a name to whisper. Right click a name or a tab for more.");
        }

        static void Who(UIChatPanel panel)
        {
            if (panel != null)
            {
                var here = panel.PellenorNamesHere();
                Info("On this property (" + here.Count + "): " + string.Join(", ", here));
            }
            try
            {
                // Sent to ourselves with AckID "pellenor:who". The answer comes back through Incoming.
                Net.CityClient.Write(new InstantMessage {
                    FromType = UserReferenceType.AVATAR,
                    From = Me,
                    To = Me,
                    Type = InstantMessageType.MESSAGE,
                    Message = "",
                    AckID = "pellenor:who"
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// false means the property's chat sends the text. true means it was answered here.
        /// </summary>
        static bool SayHere(UIChatPanel panel)
        {
            if (panel == null)
            {
                Info("You are not on a property. Type /c to talk to the city, or /w and a name to whisper.");
                return true;
            }
            return false;
        }
    }
}
