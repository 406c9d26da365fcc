using System;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// Flags of an interaction. Bits 26 to 28 are left to the game's own rules.
    /// </summary>
    [Flags]
    public enum TTABFlags : uint
    {
        /// <summary>The action's code runs as its code owner's, whoever queued it.</summary>
        CodeOwner = 1 << 0
    }
}
