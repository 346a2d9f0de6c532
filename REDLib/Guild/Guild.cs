/*
 * Models a guild, its academy, their members and their history as plain objects linked both ways:
 * members point to their guild or academy, and a guild points to its academy and enemy. Online
 * state comes from a member's WMCharacter reference. Both ToMembers methods walk a snapshot of
 * Members, so an action may add or remove members as it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using REDLib.Collections;
using REDLib.GameObjects.Characters;

namespace REDLib.Guild
{
    public class Guild
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public ushort MaxMemberCount { get; set; }
        public long Money { get; set; }
        public GuildType Type { get; set; }
        public byte Grade { get; set; }
        public int Fame { get; set; }
        public ushort StoneLevel { get; set; }
        public long EXP { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime WarRequestDate { get; set; }
        public DateTime WarStartDate { get; set; }
        public DateTime WarEndDate { get; set; }
        public int EnemyNo { get; set; }
        /// <summary>
        /// EnemyNo and Enemy are independent properties; setting one leaves the other as it was.
        /// </summary>
        public Guild Enemy { get; set; }
        public int WarWinCount { get; set; }
        public int WarLoseCount { get; set; }
        public int WarDrawCount { get; set; }
        public GuildDismissStatus DismissStatus { get; set; }
        public DateTime DismissDate { get; set; }
        public DateTime NoticeDate { get; set; }
        public string NoticeAuthor { get; set; }
        public string Notice { get; set; }
        public string Intro { get; set; }
        /// <summary>
        /// Starts as an emblem with FileNo and IconNo both 0, so it is not null unless replaced.
        /// </summary>
        public GuildEmblem Emblem { get; set; } = new GuildEmblem();
        public long Tokens { get; set; }
        public FastList<GuildMember> Members { get; } = new FastList<GuildMember>();
        public FastList<GuildHistoryEvent> History { get; set; } = new FastList<GuildHistoryEvent>();
        public GuildAcademy GuildAcademy { get; set; }

        /// <summary>
        /// The first member whose grade is MASTER, or null when there is none; a linear scan on
        /// each read.
        /// </summary>
        public GuildMember Master => Members.FirstOrDefault(m => m.Grade == GuildMemberGrade.MASTER);

        public void ToMembers(Action<GuildMember> action)
        {
            // ToArray snapshots under the list lock, so the action may change Members without
            // breaking the loop.
            foreach (var member in Members.ToArray())
                action(member);
        }
    }

    public class GuildAcademy
    {
        public Guild Guild { get; set; }
        /// <summary>
        /// A GuildMember, not an academy member, so it belongs to the guild side.
        /// </summary>
        public GuildMember Master { get; set; }
        public ushort MaxMembers { get; set; }
        public int Rank { get; set; }
        public int Points { get; set; }
        public DateTime BuffEndDate { get; set; }
        public DateTime NoticeDate { get; set; }
        public string Notice { get; set; }
        public string Intro { get; set; }
        public FastList<GuildHistoryEvent> History { get; set; } = new FastList<GuildHistoryEvent>();
        public FastList<GuildAcademyMember> Members { get; } = new FastList<GuildAcademyMember>();
        public FastList<GuildAcademyMember> Graduates { get; } = new FastList<GuildAcademyMember>();
        public Dictionary<int, DateTime> BanDates { get; } = new Dictionary<int, DateTime>();

        public void ToMembers(Action<GuildAcademyMember> action)
        {
            // Walks Members only, not Graduates.
            foreach (var member in Members.ToArray())
                action(member);
        }
    }

    public class GuildMember
    {
        public int CharNo { get; set; }
        public string Name { get; set; }
        public CharacterClass Class { get; set; }
        public byte Level { get; set; }
        public string MapIndx { get; set; }
        public DateTime JoinDate { get; set; }
        public DateTime LastLogin { get; set; }
        public GuildMemberGrade Grade { get; set; }
        public Guild Guild { get; set; }
        public string Intro { get; set; }
        public ushort EXPRatio { get; set; }
        public int Flags { get; set; }
        public WMCharacter WMCharacter { get; set; }
        /// <summary>
        /// Online only while WMCharacter is set; the reference is the only source of this state.
        /// </summary>
        public bool IsOnline => WMCharacter != null;
        public bool IsInParty { get; set; }
    }

    public class GuildAcademyMember
    {
        public int CharNo { get; set; }
        public string Name { get; set; }
        public CharacterClass Class { get; set; }
        public byte Level { get; set; }
        public string MapIndx { get; set; }
        public DateTime JoinDate { get; set; }
        public DateTime LastLogin { get; set; }
        public byte JoinLevel { get; set; }
        public GuildAcademyMemberGrade Grade { get; set; }
        public GuildAcademy GuildAcademy { get; set; }
        public string Intro { get; set; }
        public int ChatBanTime { get; set; }
        public byte GraduateLevel { get; set; }
        public DateTime GraduateDate { get; set; }
        public WMCharacter WMCharacter { get; set; }
        public bool IsOnline => WMCharacter != null;
        public bool IsInParty { get; set; }
    }

    public class GuildHistoryEvent
    {
        public int Index { get; set; }
        public string CharName { get; set; }
        public GuildHistoryEventType Type { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Leaves every property at its default, to be filled in field by field.
        /// </summary>
        public GuildHistoryEvent()
        {
        }

        /// <summary>
        /// Sets only the name and type; Index stays 0 and Date stays DateTime.MinValue until set.
        /// </summary>
        public GuildHistoryEvent(string charName, GuildHistoryEventType type)
        {
            CharName = charName;
            Type = type;
        }
    }

    public class GuildEmblem
    {
        public byte FileNo { get; set; }
        public byte IconNo { get; set; }
    }

    /// <summary>
    /// Values are fixed bytes with MASTER at 7; a member whose Grade is never set defaults to 0,
    /// VICE.
    /// </summary>
    public enum GuildMemberGrade : byte
    {
        VICE = 0,
        COMMITTEE = 1,
        OFFICER = 2,
        EXECUTOR1 = 3,
        EXECUTOR2 = 4,
        MEMBER = 5,
        TRAINING = 6,
        MASTER = 7,
    }

    public enum GuildAcademyMemberGrade : byte
    {
        /// <summary>
        /// 0 is Regular, which a member gets by default.
        /// </summary>
        Regular = 0,
    }

    /// <summary>
    /// 0 is the guild's creation.
    /// </summary>
    public enum GuildHistoryEventType
    {
        /// <summary>
        /// Values start at 1; the A-prefixed kinds follow at 8 to 10.
        /// </summary>
        Join = 1,
        Leave = 2,
        Vanish = 3,
        ElevateToOfficer = 4,
        ElevateToVice = 5,
        ElevateToCommittee = 6,
        ElevateToExecutor = 7,
        AJoin = 8,
        ALeave = 9,
        AVanish = 10,
    }

    /// <summary>
    /// Empty enum: it can hold any byte value, but none has a name here.
    /// </summary>
    public enum GuildType : byte
    {
    }

    /// <summary>
    /// Likewise holds unnamed byte values.
    /// </summary>
    public enum GuildDismissStatus : byte
    {
    }
}
