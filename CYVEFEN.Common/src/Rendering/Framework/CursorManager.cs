using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Common.Rendering.Framework
{
    /// <summary>
    /// Sets the window's mouse cursor, as a system cursor: the arrow for Normal, the crosshair for Pellenor.
    /// </summary>
    public class CursorManager
    {
        public CursorType CurrentCursor { get; private set; } = CursorType.Normal;

        public void SetCursor(CursorType type)
        {
            Mouse.SetCursor(type == CursorType.Pellenor ? MouseCursor.Crosshair : MouseCursor.Arrow);
            CurrentCursor = type;
        }
    }
}
