using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Common.Rendering.Framework.Model
{
    /// <summary>
    /// The input and time of one Update, handed down the screen's elements.
    /// </summary>
    public class UpdateState
    {
        public MouseState MouseState;
        public KeyboardState KeyboardState;
        public bool WindowFocused;
    }
}
