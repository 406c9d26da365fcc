using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client
{
    /// <summary>
    /// The running game's window, device, screens and cursor, for code that has no reference to them.
    /// </summary>
    public static class GameFacade
    {
        public static Game Game;
        public static GraphicsDevice GraphicsDevice;
        public static UILayer Screens;
        public static CursorManager Cursor = new CursorManager();
    }
}
