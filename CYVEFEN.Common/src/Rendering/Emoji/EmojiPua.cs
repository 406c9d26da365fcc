using System.Collections.Generic;
using System.Text;

namespace CYVEFEN.Common.Rendering.Emoji
{
    /// <summary>
    /// Parsed emoji catalog entry.
    /// </summary>
    public class EmojiEntry
    {
        public string[] Names;

        public string Surrogates;

        public string ImageID;

        public char Pua;

        public bool Tone;

        /// <summary>Palette order, for the Recent row.</summary>
        public int Order;

        public string Primary { get { return Names[0]; } }
    }

    /// <summary>
    /// Every registered emoji is assigned a code point from the private-use block.
    /// </summary>
    public static class EmojiPua
    {
        public const char First = '\uE000';

        public const char Last = '\uF8FF';

        private static readonly Dictionary<char, EmojiEntry> ByChar = new Dictionary<char, EmojiEntry>();

        private static char Next = First;

        /// <summary>Text about as wide as an emoji cell, used in its place when measuring.</summary>
        public static string Spacer = "\u00A0\u00A0\u00A0\u00A0\u00A0";

        public static char Register(EmojiEntry entry)
        {
            // The private-use block holds 6400 code points (E000 to F8FF). Once it is full, '\0'
            // is returned and the entry is not registered, so callers must check for it.
            if (Next > Last) { return '\0'; }
            var c = Next;
            // Each call takes a fresh code point, so registering the same entry twice gives it two
            // characters.
            Next += (char)1;
            ByChar[c] = entry;
            return c;
        }

        public static bool IsEmoji(char c)
        {
            // The cheap range test runs before the lookup. An unregistered private-use character
            // counts as plain text.
            return c >= First && c <= Last && ByChar.ContainsKey(c);
        }

        public static EmojiEntry Get(char c)
        {
            EmojiEntry entry;
            return ByChar.TryGetValue(c, out entry) ? entry : null;
        }

        public static bool Contains(string text)
        {
            if (text == null || ByChar.Count == 0) { return false; }
            foreach (var c in text)
            {
                if (c >= First && c <= Last && ByChar.ContainsKey(c)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Each emoji replaced by the spacer, for measurement only. Draw uses the original text.
        /// </summary>
        public static string ExpandForMeasure(string text)
        {
            // With nothing to replace, the same instance is returned, and null is returned as
            // null.
            if (!Contains(text)) { return text; }
            var result = new StringBuilder(text.Length + 16);
            foreach (var c in text)
            {
                if (IsEmoji(c)) { result.Append(Spacer); }
                else { result.Append(c); }
            }
            return result.ToString();
        }

        /// <summary>
        /// Back to :primary-name: for anything that must work on plain text (chat logs, transcripts, channel traffic).
        /// </summary>
        public static string ToShortcodes(string text)
        {
            if (!Contains(text)) { return text; }
            var result = new StringBuilder(text.Length + 32);
            foreach (var c in text)
            {
                var entry = IsEmoji(c) ? Get(c) : null;
                // Requires a non-empty Names. For example, Names {"smile"} gives ":smile:".
                if (entry != null) { result.Append(':').Append(entry.Primary).Append(':'); }
                else { result.Append(c); }
            }
            return result.ToString();
        }
    }
}
