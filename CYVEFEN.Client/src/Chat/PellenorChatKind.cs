namespace CYVEFEN.Client.UI.Panels.Chat
{
    /// <summary>
    /// The kinds of chat lines, one bit each, so a tab's kinds are a mask of them. The numbers are keys in saved
    /// colours and tabs and in skin names ("chat.kind.2"): PellenorChat, its menus and the tabs all use these.
    /// </summary>
    public static class PellenorChatKind
    {
        public const int Say = 1;
        public const int Emote = 2;
        public const int Info = 8;
        public const int Whisper = 32;
        public const int City = 64;

        /// <summary>Every kind together: what a new tab shows.</summary>
        public const int All = Say | Emote | Info | Whisper | City;

        /// <summary>The kinds a tab can show, in the order the tab menu lists them, with their names (same order).</summary>
        public static int[] Offered = { Say, Emote, Whisper, City, Info };
        public static string[] Names = { "Said here", "Emotes", "Whispers", "City", "Notes" };
    }
}
