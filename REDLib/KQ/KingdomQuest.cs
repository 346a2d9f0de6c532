using System;
using REDLib.Collections;
using REDLib.Enums;
using REDLib.GameObjects.Characters;
using REDLib.Mathematics;

namespace REDLib.KQ
{
    /// <summary>
    /// A kingdom quest as the game data defines it.
    /// </summary>
    public class KingdomQuest
    {
        public ushort ID { get; set; }
        public string Title { get; set; }
        public DateTime StartTime { get; set; }
        public int StartWaitTime { get; set; }
        public int NextStartDelay { get; set; }
        public int MinPlayerCount { get; set; }
        public int MaxPlayerCount { get; set; }
        public byte MinLevel { get; set; }
        public byte MaxLevel { get; set; }
        public FastList<CharacterClass> UseClasses { get; set; } = new FastList<CharacterClass>();
        public KQGender DemandGender { get; set; }
        public KQMap Map { get; set; }
        public KQTeam KQTeam { get; set; }
    }

    public class KQMap
    {
        public string BaseMap { get; set; }
    }

    public class KQTeam
    {
        public KQTeamDivideType DivideType { get; set; }
        public Vector2 RedRegen { get; set; }
        public Vector2 BlueRegen { get; set; }
    }

    public class KingdomQuestInstance
    {
        public KingdomQuest KQ { get; }
        public ushort Handle { get; set; }
        public DateTime StartTime { get; set; }
        public KQStatus Status { get; set; }
        public bool IsStarting { get; set; }
        public FastList<WMCharacter> Joined { get; } = new FastList<WMCharacter>();

        public KingdomQuestInstance(KingdomQuest kq)
        {
            KQ = kq;
        }
    }

    /// <summary>
    /// The names of one stage of a quest's life share its value: Scheduled and Idle wait for the
    /// start time; Announced, Waiting and Participation are open to join.
    /// </summary>
    public enum KQStatus : byte
    {
        Scheduled = 0,
        Idle = 0,
        Announced = 1,
        Waiting = 1,
        Participation = 1,
        Countdown = 2,
        Ending = 3,
    }

    /// <summary>
    /// Any, or a character's gender plus one.
    /// </summary>
    public enum KQGender : byte
    {
        Any = 0,
    }
}
