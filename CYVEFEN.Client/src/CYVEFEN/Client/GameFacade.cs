using System;
using System.IO;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client
{
    /// <summary>
    /// The running game's window, device, screens, cursor and string tables, for code that has no reference to them.
    /// </summary>
    public static class GameFacade
    {
        public static Game Game;
        public static GraphicsDevice GraphicsDevice;
        public static UILayer Screens;
        public static CursorManager Cursor = new CursorManager();
        /// <summary>The UI's string tables, in the content folder beside the program.</summary>
        public static StringTables Strings = new StringTables(Path.Combine(AppContext.BaseDirectory, "content", "strings"));
        /// <summary>Cuts chat text down to emoji.</summary>
        public static EmojiFilter Emojis = new EmojiFilter();
    }
}
