using System;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// The lot's time: ticks run, the game minute they make and the real UTC time.
    /// </summary>
    public class VMClock
    {
        public long Ticks;
        public int TicksPerMinute = 30;
        public int Minutes;
        /// <summary>Real UTC now; a test or replay may pin it.</summary>
        public Func<DateTime> Now = () => DateTime.UtcNow;

        public DateTime UTCNow
        {
            get { return Now(); }
        }

        /// <summary>Advances one tick; true when a game minute has passed.</summary>
        public bool Tick()
        {
            Ticks++;
            if (Ticks % TicksPerMinute != 0) return false;
            Minutes++;
            return true;
        }
    }
}
