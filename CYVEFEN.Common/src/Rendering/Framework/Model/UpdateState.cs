using System.Collections.Generic;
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
        /// <summary>Keys that went down this update (down now, up in the last one).</summary>
        public List<Keys> NewKeys = new List<Keys>();
        public bool CtrlDown;
        public bool ShiftDown;
        /// <summary>Characters typed since the last update, from the window's text input, backspace (\b) and enter (\r) among them.</summary>
        public List<char> TextInput = new List<char>();
        /// <summary>The UI's shared state: the tooltip the screen draws over everything.</summary>
        public UIState UIState = new UIState();
    }
}
