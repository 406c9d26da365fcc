using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CYVEFEN.Files.Formats.IFF
{
    /// <summary>
    /// The fields of IffFile's text form: splits a line into words and "quoted strings", and writes them as payload bytes.
    /// </summary>
    internal static class IffText
    {
        /// <summary>The line's words and quoted strings (kept with their quotes), up to a '#' outside quotes.</summary>
        public static List<string> Tokens(string line)
        {
            var result = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                char c = line[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '#') { break; }
                int start = i;
                if (c == '"')
                {
                    i = line.IndexOf('"', i + 1);
                    if (i < 0) { throw new InvalidDataException("Unclosed string: " + line); }
                    i++;
                }
                else
                {
                    while (i < line.Length && !char.IsWhiteSpace(line[i])) { i++; }
                }
                result.Add(line.Substring(start, i - start));
            }
            return result;
        }

        /// <summary>A whole number in decimal, or in hex with a leading 0x (a minus sign before either).</summary>
        public static long Number(string s)
        {
            bool neg = s.StartsWith("-");
            if (neg) { s = s.Substring(1); }
            long v = s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : long.Parse(s, CultureInfo.InvariantCulture);
            return neg ? -v : v;
        }

        /// <summary>Writes one line's fields: a type word sets how the numbers after it are written.</summary>
        public static void Write(BinaryWriter io, List<string> tokens)
        {
            string type = "u8";
            foreach (var t in tokens)
            {
                if (t.StartsWith("\"")) { io.Write(t.Substring(1, t.Length - 2)); continue; }
                switch (t)
                {
                    case "u8": case "u16": case "i16": case "u32": case "i32": case "f32": type = t; continue;
                }
                switch (type)
                {
                    case "u8": io.Write((byte)Number(t)); break;
                    case "u16": io.Write((ushort)Number(t)); break;
                    case "i16": io.Write((short)Number(t)); break;
                    case "u32": io.Write((uint)Number(t)); break;
                    case "i32": io.Write((int)Number(t)); break;
                    case "f32": io.Write(float.Parse(t, CultureInfo.InvariantCulture)); break;
                }
            }
        }
    }
}
