using System;
using System.IO;

namespace CYVEFEN.Files
{
    /// <summary>
    /// Image saving hooks that the game sets at start.
    /// </summary>
    public static class ImageLoaderHelpers
    {
        /// <summary>Writes a PNG of w by h pixels, given as B, G, R, A bytes, to the stream.</summary>
        public static Action<byte[], int, int, Stream> SavePNGFunc;
    }
}
