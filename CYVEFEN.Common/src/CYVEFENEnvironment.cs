using System;

namespace CYVEFEN.Common
{
    /// <summary>
    /// Where the client runs: its content folder and the UI's pixel scale.
    /// </summary>
    public static class CYVEFENEnvironment
    {
        /// <summary>The content folder beside the program, ending in a slash.</summary>
        public static string ContentDir = AppContext.BaseDirectory + "content/";

        /// <summary>Screen pixels per UI pixel: 1 unless the UI scale changes it.</summary>
        public static float DPIScaleFactor = 1f;

        /// <summary>Frames (and updates) a second the game runs at.</summary>
        public static int RefreshRate = 60;
    }
}
