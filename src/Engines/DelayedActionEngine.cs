/*
 * On each Main call with the current time, runs every delayed action whose InvokeTime has been
 * reached, then removes it. The scan runs from the last index down, so removing a due action does
 * not shift entries not yet visited.
 */
using System;
using REDLib;

namespace WorldManagerServer.Engines
{
    public class DelayedActionEngine : IEngine
    {
        public void Main(long Now)
        {
            for (var i = DelayedAction.DelayedActions.GetUpperBound(); i >= 0; i--)
            {
                var action = DelayedAction.DelayedActions[i];

                if (Now >= action.InvokeTime)
                {
                    action.Action();

                    DelayedAction.DelayedActions.Remove(action);
                }
            }
        }
    }
}
