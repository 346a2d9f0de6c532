using System;
using REDLib.Collections;
using REDLib.GameObjects.Characters;

namespace REDLib.HolyPromise
{
    /// <summary>
    /// A character's mentor record: its master and its apprentices.
    /// </summary>
    public class HolyPromiseMember
    {
        public int CharNo { get; set; }
        public string Name { get; set; }
        public byte Level { get; set; }
        public string MapIndx { get; set; }
        public DateTime LastLogin { get; set; }
        public DateTime LastRegisterDate { get; set; }
        public WMCharacter Character { get; set; }
        public bool IsOnline => Character != null;
        public HolyPromiseMember Master { get; set; }
        public FastList<HolyPromiseMember> Apprentices { get; } = new FastList<HolyPromiseMember>();

        /// <summary>
        /// Runs the action for the master and every apprentice.
        /// </summary>
        public void ToAll(Action<HolyPromiseMember> action)
        {
            if (Master != null)
                action(Master);
            foreach (var apprentice in Apprentices.ToArray())
                action(apprentice);
        }
    }
}
