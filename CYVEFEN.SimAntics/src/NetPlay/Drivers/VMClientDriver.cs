namespace CYVEFEN.SimAntics.NetPlay.Drivers
{
    /// <summary>
    /// The tick buffer of a client VM that runs behind a server: its counters and settings. The lot
    /// in this program runs in the same VM as its server (VMNetDriver), so it has no such buffer.
    /// </summary>
    public class VMClientDriver
    {
        /// <summary>Running totals: ticks the buffer ran dry, ran at half or double speed, flushed,
        /// ran, late gaps between packets, and packets.</summary>
        public static int StatUnderruns, StatHalf, StatDouble, StatFlush, StatTicks, StatLateGaps, StatPackets;
        /// <summary>Ticks in the buffer and its target size, and the longest gap between packets (ms).</summary>
        public static int StatBufferCount, StatBufferSize, StatGapMaxMs;
        /// <summary>The buffer's least size, the steady ticks before it shrinks, and how much it grows.</summary>
        public static int PellenorMinBuffer = 4, PellenorStableTicks = 90, PellenorGrow = 1;
    }
}
