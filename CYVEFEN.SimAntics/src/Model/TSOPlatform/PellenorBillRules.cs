using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// The bill, repo and garden rules: "key = value" lines in pellenor-rules.txt in the working
    /// directory (# starts a comment). A missing file or key gives the caller's default.
    /// Refresh re-reads the file when it changed and then bumps Version.
    /// </summary>
    public static class PellenorBillRules
    {
        public static string Path = "pellenor-rules.txt";
        public static int Version;
        private static Dictionary<string, string> Values = new Dictionary<string, string>();
        private static DateTime Stamp = DateTime.MinValue;
        private static bool Loaded;

        public static void Refresh()
        {
            lock (Values)
            {
                DateTime at = File.Exists(Path) ? File.GetLastWriteTimeUtc(Path) : DateTime.MinValue;
                if (Loaded && at == Stamp) return;
                Loaded = true;
                Stamp = at;
                Values.Clear();
                if (at != DateTime.MinValue)
                {
                    foreach (var raw in File.ReadAllLines(Path))
                    {
                        var line = raw.Split('#')[0];
                        int eq = line.IndexOf('=');
                        if (eq > 0) Values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
                Version++;
            }
        }

        private static string Raw(string key)
        {
            if (!Loaded) Refresh();
            lock (Values)
            {
                string v;
                return Values.TryGetValue(key, out v) ? v : null;
            }
        }

        public static float F(string key, float def)
        {
            float f;
            var v = Raw(key);
            return v != null && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : def;
        }

        /// <summary>A comma list (only commas split, so "Repo Man" stays one word).</summary>
        public static string[] Words(string key, string defCsv)
        {
            var v = Raw(key) ?? defCsv ?? "";
            return v.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }
    }
}
