namespace CYVEFEN.Common.Rendering.Framework
{
    /// <summary>
    /// Frame timing of the game's drawing, in Stopwatch ticks: the longest spans since the perf log last cleared them.
    /// PellenorPreMax: 0 the UI's pre-draw pass, 1 the world's. PellenorDrawMax: 0 the world's draw, 1 the UI's.
    /// </summary>
    public static class GameScreen
    {
        public static long[] PellenorPreMax = new long[4];
        public static long[] PellenorDrawMax = new long[4];
    }
}
