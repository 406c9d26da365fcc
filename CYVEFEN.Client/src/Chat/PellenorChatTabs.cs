using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CYVEFEN.Client.UI.Panels.Chat
{
    /// <summary>
    /// The chat window's tabs, kept in the settings (PellenorChatTabList). A tab shows the kinds of lines in its mask
    /// (PellenorChatKind); a conversation tab (With, a sim's id) shows only the whispers with that sim, and those
    /// whispers then leave the other tabs. There is always at least one tab, and the first can't be removed.
    /// </summary>
    public static class PellenorChatTabs
    {
        /// <summary>One tab: its name, the kinds it shows, and the sim it is a conversation with (0: none).</summary>
        public class Tab
        {
            public uint With;
            public string Name { get; set; } = "";
            public int Kinds { get; set; } = PellenorChatKind.All;
        }

        /// <summary>The longest name a tab keeps.</summary>
        const int NameMax = 24;

        public static List<Tab> Tabs = new List<Tab>();
        /// <summary>The setting's text the tabs were last read from or written to.</summary>
        static string Src;

        static int _Active;
        /// <summary>The tab shown, kept within the tabs.</summary>
        public static int Active
        {
            get { Load(); return Math.Max(0, Math.Min(_Active, Tabs.Count - 1)); }
            set { _Active = value; }
        }

        /// <summary>The tab shown; never null.</summary>
        public static Tab Current
        {
            get { return Tabs[Active]; }
        }

        /// <summary>Whether every whisper conversation gets a tab of its own (the options menu's "Own tab").</summary>
        public static bool WhisperOwnTab
        {
            get { return GlobalSettings.Default.PellenorWhisperTab == "1"; }
        }

        /// <summary>Reads the tabs from the settings when they changed there since the last read or write.</summary>
        public static void Load()
        {
            string src = GlobalSettings.Default.PellenorChatTabList ?? "";
            if (src == Src && Tabs.Count > 0) return;
            Src = src;
            Tabs = new List<Tab>();
            foreach (var item in src.Split(';'))
            {
                // kinds,sim id,name: a name holds no ',' or ';' (CleanName).
                var f = item.Split(',');
                int kinds;
                uint with;
                if (f.Length != 3 || !int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out kinds)
                    || !uint.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out with)) continue;
                Tabs.Add(new Tab { Kinds = kinds, With = with, Name = CleanName(f[2]) });
            }
            if (Tabs.Count == 0) Tabs.Add(new Tab { Name = "Chat" });
        }

        public static void Save()
        {
            Src = string.Join(";", Tabs.Select(t => t.Kinds.ToString(CultureInfo.InvariantCulture) + ","
                + t.With.ToString(CultureInfo.InvariantCulture) + "," + CleanName(t.Name)));
            GlobalSettings.Default.PellenorChatTabList = Src;
            GlobalSettings.Default.Save();
        }

        /// <summary>The name without what the saved list uses to part tabs, trimmed and cut short; never null.</summary>
        public static string CleanName(string name)
        {
            var sb = new StringBuilder();
            foreach (char c in name ?? "")
            {
                if (c == ',' || c == ';' || char.IsControl(c)) continue;
                sb.Append(c);
            }
            var clean = sb.ToString().Trim();
            return clean.Length > NameMax ? clean.Substring(0, NameMax).TrimEnd() : clean;
        }

        /// <summary>A new tab showing these kinds, made the one shown.</summary>
        public static void AddTab(string name, int kinds)
        {
            Load();
            Tabs.Add(new Tab { Name = CleanName(name), Kinds = kinds });
            Active = Tabs.Count - 1;
            Save();
        }

        /// <summary>Closes every conversation tab (whispers show in the chat again).</summary>
        public static void DropConversations()
        {
            Load();
            var shown = Current;
            if (Tabs.RemoveAll(t => t.With != 0) == 0) return;
            int at = Tabs.IndexOf(shown);
            Active = at < 0 ? 0 : at;
            Save();
        }

        /// <summary>A whisper line, sent or received: with whispers in their own tabs, its sim gets a tab.</summary>
        public static void WhisperArrived(PellenorChatLine line)
        {
            if (WhisperOwnTab && line.UID != 0) EnsureConversation(line.UID, line.Name, false);
        }

        /// <summary>The conversation tab with the sim, made when missing; select shows it.</summary>
        public static void EnsureConversation(uint id, string name, bool select)
        {
            if (id == 0) return;
            Load();
            int at = Tabs.FindIndex(t => t.With == id);
            if (at < 0)
            {
                var clean = CleanName(name);
                Tabs.Add(new Tab { With = id, Name = clean.Length > 0 ? clean : "Sim " + id, Kinds = PellenorChatKind.Whisper });
                at = Tabs.Count - 1;
            }
            if (select) Active = at;
            Save();
        }

        /// <summary>Whether the tab shows the line.</summary>
        public static bool Shows(Tab tab, PellenorChatLine line)
        {
            if (tab.With != 0) return line.Kind == PellenorChatKind.Whisper && line.UID == tab.With;
            if ((tab.Kinds & line.Kind) == 0) return false;
            // A whisper with a sim who has a conversation tab shows there only.
            return line.Kind != PellenorChatKind.Whisper || !Tabs.Any(t => t.With != 0 && t.With == line.UID);
        }
    }
}
