using System;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// Where text sits in its box: one horizontal flag and one vertical flag, combined. Without a horizontal flag text
    /// is left-aligned, without a vertical one it sits at the top.
    /// </summary>
    [Flags]
    public enum TextAlignment
    {
        Left = 0xF,
        Center = 0xF0,
        Right = 0xF00,
        Top = 0xF000,
        Middle = 0xF0000,
        /// <summary>The same as Middle.</summary>
        CenterVertical = Middle,
        Bottom = 0xF00000
    }
}
