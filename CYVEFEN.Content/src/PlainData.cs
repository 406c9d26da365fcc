using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CYVEFEN.Content
{
    /// <summary>
    /// Reads the content's plain text tables: one record a line, fields split by '|', blank lines and lines starting with '#'
    /// skipped.
    /// </summary>
    internal static class PlainData
    {
        public static List<string[]> Records(string path)
        {
            var result = new List<string[]>();
            if (path == null || !File.Exists(path)) return result;
            foreach (var line in File.ReadAllLines(path))
            {
                var t = line.Trim();
                if (t.Length == 0 || t.StartsWith("#")) continue;
                var fields = t.Split('|');
                for (int i = 0; i < fields.Length; i++) fields[i] = fields[i].Trim();
                result.Add(fields);
            }
            return result;
        }

        /// <summary>
        /// A number written in decimal or, with a leading 0x, in hex.
        /// </summary>
        public static uint UInt(string s)
        {
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return uint.Parse(s, CultureInfo.InvariantCulture);
        }

        public static string Field(string[] fields, int index)
        {
            return index < fields.Length ? fields[index] : "";
        }
    }
}
