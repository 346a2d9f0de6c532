using System.Diagnostics;

namespace REDLib.Platform
{
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>
        /// Monotonic milliseconds: the one clock for engines, pings, transfers and delayed actions.
        /// </summary>
        public static long Milliseconds() => Clock.ElapsedMilliseconds;
    }
}
