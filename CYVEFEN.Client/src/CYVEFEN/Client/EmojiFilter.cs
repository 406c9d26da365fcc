using System.Globalization;
using System.Text;
using CYVEFEN.Common.Rendering.Emoji;

namespace CYVEFEN.Client
{
    /// <summary>
    /// Cuts chat text down to its emoji (GameFacade.Emojis), for players who chat in emoji only (ChatOnlyEmoji).
    /// </summary>
    public class EmojiFilter
    {
        /// <summary>The text's emoji and the spaces between them, trimmed; mode 0 or below gives the text back as it is.</summary>
        public string EmojiOnly(string text, int mode)
        {
            if (mode <= 0 || string.IsNullOrEmpty(text)) return text ?? "";
            var sb = new StringBuilder();
            var e = StringInfo.GetTextElementEnumerator(text);
            while (e.MoveNext())
            {
                var el = (string)e.Current;
                if (el == " " || IsEmoji(el)) sb.Append(el);
            }
            return sb.ToString().Trim();
        }

        /// <summary>A picture character: one outside the basic plane (the emoji blocks), one of the symbol blocks, or an
        /// emoji registered as a private-use character (EmojiPua).</summary>
        private static bool IsEmoji(string el)
        {
            int c = el.Length > 1 && char.IsSurrogatePair(el, 0) ? char.ConvertToUtf32(el, 0) : el[0];
            return c >= 0x1F000 || (c >= 0x2600 && c <= 0x27BF) || (c >= 0x2B00 && c <= 0x2BFF) || EmojiPua.IsEmoji(el[0]);
        }
    }
}
