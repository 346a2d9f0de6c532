/*
 * Gathers the state kept for one character into a single mutable object. Its social links are
 * object references shared with other records: Friend, GuildMember, GuildAcademyMember and
 * HolyPromiseMember each count as online only while their own reference to a WMCharacter is set,
 * so setting or clearing those references is what changes a character's online state elsewhere.
 */
using System;
using System.Collections.Generic;
using REDLib.Collections;
using REDLib.Enums;
using REDLib.HolyPromise;
using REDLib.KQ;
using REDLib.Local;
using REDLib.Networking;
using REDLib.Tutorial;

namespace REDLib.GameObjects.Characters
{
    /// <summary>
    /// A character as the world manager holds it: its avatar row, and while it is on line its
    /// connection and its links to friends, guild, academy, party, mentor record and quest.
    /// </summary>
    public class WMCharacter
    {
        public Client Client { get; set; }
        public int CharNo { get; set; }
        public byte Slot { get; set; }
        public string Name { get; set; }
        public byte Level { get; set; }
        public CharacterClass Class { get; set; }
        public byte Gender { get; set; }
        public byte Hair { get; set; }
        public byte Face { get; set; }
        public byte Voice { get; set; }
        public string MapIndx { get; set; }
        public ushort FriendPoints { get; set; }
        public int PrisonTime { get; set; }
        public TutorialState TutorialState { get; set; }
        public byte TutorialStep { get; set; }
        public byte[] ShortcutSize { get; set; }
        public byte[] WindowPos { get; set; }

        public Zone ZoneHandle { get; set; }
        public bool HasLoggedIn { get; set; }

        /// <summary>
        /// This character's own entry in others' friend lists; its IsOnline follows whether its
        /// Character is set.
        /// </summary>
        public Friend Friend { get; set; }
        public FastList<Friend> Friends { get; set; } = new FastList<Friend>();
        public FastList<string> ActiveFriendRequests { get; } = new FastList<string>();
        /// <summary>
        /// Keyed by Friend reference, as Friend has no equality of its own, so the shared Friend
        /// record for a name is the key to use.
        /// </summary>
        public Dictionary<Friend, DateTime> TimeAdded { get; } = new Dictionary<Friend, DateTime>();
        public Dictionary<Friend, DateTime> LastFriendPoint { get; } = new Dictionary<Friend, DateTime>();

        public Guild.Guild Guild { get; set; }
        public Guild.GuildAcademy GuildAcademy { get; set; }
        public Guild.GuildMember GuildMember { get; set; }
        public Guild.GuildAcademyMember GuildAcademyMember { get; set; }
        /// <summary>
        /// Own guild first, then the academy's guild, else 0; e.g. an academy member with no Guild
        /// whose academy belongs to guild 12 gives 12.
        /// </summary>
        public int GuildNo => Guild?.ID ?? GuildAcademy?.Guild?.ID ?? 0;
        public bool IsAcademyMember => GuildAcademyMember != null;
        public bool IsBeingInvitedToGuild { get; set; }
        public DateTime LastGuildListView { get; set; }

        public Party.Party Party { get; set; }
        public Party.PartyMember PartyMember { get; set; }
        public bool IsBeingInvitedToParty { get; set; }

        public HolyPromiseMember HolyPromiseMember { get; set; }
        public FastList<string> ActiveMasterRequests { get; } = new FastList<string>();

        public KingdomQuestInstance KQ { get; set; }
        /// <summary>
        /// Starts at -1, while the other numbers here start at 0.
        /// </summary>
        public int KQHandle { get; set; } = -1;
        public KQTeamType KQTeamType { get; set; }
        public FastList<KingdomQuestInstance> KQsToUpdate { get; set; } = new FastList<KingdomQuestInstance>();
        public bool HasReceivedKQInstances { get; set; }
    }
}
