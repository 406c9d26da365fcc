using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace CYVEFEN.Common.Utils
{
    /// <summary>
    /// Dev-only hotspot timing, enabled by the PELLENOR_PERF define. Accumulates per-site time over three-second windows and appends a line
    /// to pellenor-perf.txt each window; zero overhead when off.
    /// </summary>
    public static class PellenorPerf
    {
        public static bool Enabled =
#if PELLENOR_PERF
            true;
#else
            false;
#endif

        private static Dictionary<string, long> Ticks = new Dictionary<string, long>();

        private static Dictionary<string, int> Calls = new Dictionary<string, int>();

        private static Stopwatch Clock = Stopwatch.StartNew();

        private static long LastReport;

        private static int Frames;

        private static long WorstFrame;

        private static long LastFrame;

        /// <summary>Time to hand to Add later; 0 when perf is off, so the Add calls become no-ops.</summary>
        public static long Start()
        {
            if (!Enabled) { return 0; }
            return Stopwatch.GetTimestamp();
        }

        public static void Add(string name, long start)
        {
            if (!Enabled || start == 0) { return; }
            var taken = Stopwatch.GetTimestamp() - start;
            long total;
            Ticks.TryGetValue(name, out total);
            Ticks[name] = total + taken;
            int calls;
            Calls.TryGetValue(name, out calls);
            Calls[name] = calls + 1;
        }

        /// <summary>One call per rendered frame: fps from the actual frame gaps plus the worst gap, and every site's time in that three-second window. A hitch shows as a long worst-frame gap the averaged figure hides.</summary>
        public static void Frame()
        {
            if (!Enabled) { return; }
            var now = Clock.ElapsedTicks;
            if (LastFrame != 0 && now - LastFrame > WorstFrame) { WorstFrame = now - LastFrame; }
            LastFrame = now;
            Frames += 1;
            if (now - LastReport < Stopwatch.Frequency * 3) { return; }
            var seconds = (double)(now - LastReport) / Stopwatch.Frequency;
            var line = new StringBuilder(System.DateTime.Now.ToString("HH:mm:ss") + " fps " + (Frames / seconds).ToString("0.0")
                + " worst frame " + (WorstFrame * 1000.0 / Stopwatch.Frequency).ToString("0") + " ms |");
            foreach (var kv in Ticks)
            {
                line.Append(" " + kv.Key + " " + (kv.Value * 1000.0 / Stopwatch.Frequency).ToString("0") + " ms/" + Calls[kv.Key]);
            }
            try { System.IO.File.AppendAllText("pellenor-perf.txt", line + "\r\n"); } catch (Exception) { }
            Ticks.Clear();
            Calls.Clear();
            Frames = 0;
            WorstFrame = 0;
            LastReport = now;
        }
    }
}
