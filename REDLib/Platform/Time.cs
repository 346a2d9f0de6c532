using System;

namespace REDLib.Platform
{
    public static class Time
    {
        /// <summary>
        /// Monotonic milliseconds since the machine started: the one clock for engines, pings,
        /// transfers and delayed actions.
        /// </summary>
        public static long Milliseconds() => Environment.TickCount64;
    }
}
