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
            });
        }
    }
}
