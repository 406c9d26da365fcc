using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CYVEFEN.Client
{
    /// <summary>
    /// The player's settings, kept in one plain text file beside the program as key=value lines. Read on first use;
    /// keys the file lacks keep their defaults, and Save writes every setting back.
    /// </summary>
    public class GlobalSettings
    {
        /// <summary>The settings file beside the program.</summary>
        public static string FilePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "settings.txt"); }
        }

        private static GlobalSettings _Default;
        public static GlobalSettings Default
        {
            get
            {
                if (_Default == null) _Default = Load(FilePath);
                return _Default;
            }
        }

        public int GraphicsWidth = 1024;
        public int GraphicsHeight = 768;
        /// <summary>The player's UI tint as six hex digits, empty for none.</summary>
        public string PellenorTint = "";
        public bool PellenorPeopleOpen;
        /// <summary>Whether the things marked hidden are hidden (the H key).</summary>
        public bool PellenorHideHung;
        /// <summary>The kinds of things hidden, as a bit sum (PellenorHide.Bits): 59, every kind but mirrors.</summary>
        public string PellenorHideKinds = "59";
        /// <summary>Things marked one by one: comma-separated GUIDs in hex, each followed by + or -.</summary>
        public string PellenorHideList = "";
        /// <summary>The folder the game server serves its files from (absolute, or beside the program); empty serves nothing.</summary>
        public string PellenorServerFolder = "";
        /// <summary>The chat colour when no sim is logged in, as a packed colour (MonoGame's PackedValue).</summary>
        public uint ChatColor = 0xFFFFFFFF;
        /// <summary>Each sim's own chat colour: "id:packed" pairs joined by ';'.</summary>
        public string PellenorSimColors = "";
        /// <summary>The sims of this player that have a chat colour of their own.</summary>
        public HashSet<uint> PellenorSimColorsMine = new HashSet<uint>();
        /// <summary>Colours picked per kind of chat line: "kind:RRGGBB" joined by ','.</summary>
        public string PellenorChatColors = "";
        /// <summary>Above 0, what the player sends is cut down to emoji.</summary>
        public int ChatOnlyEmoji;
        /// <summary>The chat window's background opacity, 0.1 to 1.</summary>
        public float ChatWindowsOpacity = 0.8f;
        /// <summary>Steps the chat's text is bigger (or, below 0, smaller) than its normal size.</summary>
        public int ChatDeltaScale;
        public bool ChatShowTimestamp;
        public bool ChatLocked;
        /// <summary>Text to speech: 0 off, 1 the channels that have it on, 2 all chat.</summary>
        public int TTSMode;
        /// <summary>The player's voice pitch, -100 to 100.</summary>
        public int ChatTTSPitch;
        /// <summary>"1": every whisper conversation has a tab of its own; "": whispers show in the chat.</summary>
        public string PellenorWhisperTab = "";
        /// <summary>The chat window's tabs (PellenorChatTabs): "kinds,sim id,name" joined by ';' (sim id 0: no conversation).</summary>
        public string PellenorChatTabList = "";

        private static GlobalSettings Load(string path)
        {
            var settings = new GlobalSettings();
            if (!File.Exists(path)) return settings;
            var values = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
            }
            string v;
            int i;
            bool b;
            if (values.TryGetValue("GraphicsWidth", out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) settings.GraphicsWidth = i;
            if (values.TryGetValue("GraphicsHeight", out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) settings.GraphicsHeight = i;
            if (values.TryGetValue("PellenorTint", out v)) settings.PellenorTint = v;
            if (values.TryGetValue("PellenorPeopleOpen", out v) && bool.TryParse(v, out b)) settings.PellenorPeopleOpen = b;
            if (values.TryGetValue("PellenorHideHung", out v) && bool.TryParse(v, out b)) settings.PellenorHideHung = b;
            if (values.TryGetValue("PellenorHideKinds", out v)) settings.PellenorHideKinds = v;
            if (values.TryGetValue("PellenorHideList", out v)) settings.PellenorHideList = v;
            if (values.TryGetValue("PellenorServerFolder", out v)) settings.PellenorServerFolder = v;
            uint u;
            float f;
            if (values.TryGetValue("ChatColor", out v) && uint.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out u)) settings.ChatColor = u;
            if (values.TryGetValue("PellenorSimColors", out v)) settings.PellenorSimColors = v;
            if (values.TryGetValue("PellenorSimColorsMine", out v))
                foreach (var id in v.Split(',', StringSplitOptions.RemoveEmptyEntries))
                    if (uint.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out u)) settings.PellenorSimColorsMine.Add(u);
            if (values.TryGetValue("PellenorChatColors", out v)) settings.PellenorChatColors = v;
            if (values.TryGetValue("ChatOnlyEmoji", out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) settings.ChatOnlyEmoji = i;
            if (values.TryGetValue("ChatWindowsOpacity", out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) settings.ChatWindowsOpacity = f;
            if (values.TryGetValue("ChatDeltaScale", out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) settings.ChatDeltaScale = i;
            if (values.TryGetValue("ChatShowTimestamp", out v) && bool.TryParse(v, out b)) settings.ChatShowTimestamp = b;
            if (values.TryGetValue("ChatLocked", out v) && bool.TryParse(v, out b)) settings.ChatLocked = b;
            if (values.TryGetValue("TTSMode", out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) settings.TTSMode = i;
            if (values.TryGetValue("ChatTTSPitch", out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) settings.ChatTTSPitch = i;
            if (values.TryGetValue("PellenorWhisperTab", out v)) settings.PellenorWhisperTab = v;
            if (values.TryGetValue("PellenorChatTabList", out v)) settings.PellenorChatTabList = v;
            return settings;
        }

        public void Save()
        {
            File.WriteAllLines(FilePath, new[]
            {
                "GraphicsWidth=" + GraphicsWidth.ToString(CultureInfo.InvariantCulture),
                "GraphicsHeight=" + GraphicsHeight.ToString(CultureInfo.InvariantCulture),
                "PellenorTint=" + PellenorTint,
                "PellenorPeopleOpen=" + PellenorPeopleOpen,
                "PellenorHideHung=" + PellenorHideHung,
                "PellenorHideKinds=" + PellenorHideKinds,
                "PellenorHideList=" + PellenorHideList,
                "PellenorServerFolder=" + PellenorServerFolder,
                "ChatColor=" + ChatColor.ToString(CultureInfo.InvariantCulture),
                "PellenorSimColors=" + PellenorSimColors,
                "PellenorSimColorsMine=" + string.Join(",", PellenorSimColorsMine),
                "PellenorChatColors=" + PellenorChatColors,
                "ChatOnlyEmoji=" + ChatOnlyEmoji.ToString(CultureInfo.InvariantCulture),
                "ChatWindowsOpacity=" + ChatWindowsOpacity.ToString(CultureInfo.InvariantCulture),
                "ChatDeltaScale=" + ChatDeltaScale.ToString(CultureInfo.InvariantCulture),
                "ChatShowTimestamp=" + ChatShowTimestamp,
                "ChatLocked=" + ChatLocked,
                "TTSMode=" + TTSMode.ToString(CultureInfo.InvariantCulture),
                "ChatTTSPitch=" + ChatTTSPitch.ToString(CultureInfo.InvariantCulture),
                "PellenorWhisperTab=" + PellenorWhisperTab,
                "PellenorChatTabList=" + PellenorChatTabList,
            });
        }
    }
}
