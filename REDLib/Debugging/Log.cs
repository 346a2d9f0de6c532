/*
 * Writes lines to the console prefixed with local hours, minutes and seconds; Warn adds a WARN
 * tag.
 */
using System;

namespace REDLib.Debugging
{
    public static class Log
    {
        public static void Info(string message) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] {message}");

        public static void Warn(string message) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] WARN {message}");
    }
}
