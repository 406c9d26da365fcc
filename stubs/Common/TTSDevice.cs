// Stands in for the text to speech device (the system's speech voice), a host that is not rebuilt here: it speaks
// nothing, and records in memory each line it is asked to speak, with the pitch it would speak it in.
using System.Collections.Generic;

namespace CYVEFEN.Common.Audio
{
    public static class TTSDevice
    {
        /// <summary>The lines asked to be spoken, oldest first, each with its pitch (-100 low to 100 high).</summary>
        public static List<(string Text, int Pitch)> Spoken = new List<(string Text, int Pitch)>();

        /// <summary>Speaks a line in a voice of this pitch (-100 low to 100 high, 0 the voice's own).</summary>
        public static void Speak(string text, int pitch)
        {
            Spoken.Add((text, pitch));
        }
    }
}
