/*
 * Queues actions in one shared list, each with the absolute time from Time.Milliseconds at which
 * it falls due.
 */
using System;
using REDLib.Collections;
using REDLib.Platform;

namespace REDLib
{
    public class DelayedAction
    {
        public static FastList<DelayedAction> DelayedActions = new FastList<DelayedAction>();

        public long InvokeTime { get; private set; }
        public Action Action { get; private set; }

        public static void Add(Action action, int delayMs)
        {
            // AddSafe takes the list's lock, the one its Clear and ToArray also use.
            DelayedActions.AddSafe(new DelayedAction { Action = action, InvokeTime = Time.Milliseconds() + delayMs });
        }
    }
}
