// Stands in for the sound engine (the sound device), a host that is not rebuilt here: it plays nothing, and records
// in memory each sound event it is asked to play, and holds the master volume of each group of sound.
using System.Collections.Generic;
using CYVEFEN.HIT.Model;

namespace CYVEFEN.HIT
{
    public class HITVM
    {
        private static HITVM INSTANCE;

        /// <summary>The sound events played, oldest first.</summary>
        public List<string> Played = new List<string>();

        private float[] MasterVolumes = { 1f, 1f, 1f, 1f };

        public static HITVM Get()
        {
            if (INSTANCE == null) INSTANCE = new HITVM();
            return INSTANCE;
        }

        public float GetMasterVolume(HITVolumeGroup group)
        {
            return MasterVolumes[(int)group];
        }

        public void PlaySoundEvent(string evt)
        {
            Played.Add(evt);
        }
    }
}
