// Stands in for the music player (the sound device's music stream), a host that is not rebuilt here: nothing plays
// music in this program. It keeps the level settings the live settings push (per-file gains and trims, the automatic
// gain control) as plain fields that a real player would read, and reports them.
using System.Collections.Generic;
using System.Globalization;

namespace CYVEFEN.Common.Audio
{
    public class MP3Player
    {
        /// <summary>Linear gain per music file name (lowercase), from its measured loudness.</summary>
        public static Dictionary<string, float> PellenorGains = new Dictionary<string, float>();
        /// <summary>Linear trim per music file name (lowercase).</summary>
        public static Dictionary<string, float> PellenorTrims = new Dictionary<string, float>();
        public static bool PellenorAgcOn = true;
        public static float PellenorAgcTarget = 0.12f;
        public static float PellenorAgcUp = 8f;
        public static float PellenorAgcDown = 4f;
        public static float PellenorAgcGate = 0.004f;
        public static float PellenorAgcAttack = 0.12f;
        public static float PellenorAgcRelease = 3f;

        /// <summary>The player's state for the perf log: the level settings it holds.</summary>
        public static string PellenorTake()
        {
            var ci = CultureInfo.InvariantCulture;
            return "music gains=" + PellenorGains.Count + " trims=" + PellenorTrims.Count
                + " agc=" + (PellenorAgcOn ? "on" : "off") + " target=" + PellenorAgcTarget.ToString("0.000", ci)
                + " up=" + PellenorAgcUp.ToString("0.0", ci) + " down=" + PellenorAgcDown.ToString("0.0", ci);
        }
    }
}
