/*
 * Holds every party and a name-keyed index of party members in memory and tells zone servers about
 * changes. Create and Join build parties and register members, then broadcast to all zones. Login
 * and Logout find a member by character name, attach or detach the live character and notify the
 * party. OnJoin and OnLeave set the party flag on the character's friend, guild and academy
 * entries and broadcast it to those groups.
 */
using System;
using System.Collections.Concurrent;
using REDLib.Networking.Messages.Structures.Party;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Platform;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Enums;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Friend;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.GuildAcademy;
using REDLib.Party;
using REDLib.World;
using REDLib.Local;

namespace WorldManagerServer.Services
{
    static class PartyService {
        public static FastList<Party> Parties = new FastList<Party> ();
        /// <summary>
        /// Keyed by character name, so a member and its party can be found again after the
        /// character reconnects.
        /// </summary>
        public static FastDictionary<string, PartyMember> PartyMembers = new FastDictionary<string, PartyMember>();

        internal static void Create (PartyMember master, PartyMember member) {
            // Nothing happens if either character is already in a party.
            if (master.Party != null || member.Party != null)
                return;

            Party party = new Party () {
                Members = new FastList<PartyMember> () { master, member },
            };

            // Both members share the new party object. The master is listed first and also holds
            // Master and Looter.
            member.Party = master.Party = party;
            Parties.Add (party);

            PartyMembers.Add (master.Name, master);
            PartyMembers.Add (member.Name, member);

            party.Master = master;
            party.Looter = master;

            // Zones are told about the party before its second member joins.
            new PROTO_NC_LOCAL_PARTY_CREATE_CMD (master).Broadcast (ZoneService.Zones);
            new PROTO_NC_LOCAL_PARTY_MEMBER_JOIN_CMD (master.Name, member).Broadcast (ZoneService.Zones);
        }

        internal static void Join (Party party, string inviter,WMCharacter character) {
            // A character that already holds a PartyMember is not added again.
            if (character.PartyMember != null)
                return;

            // Unlike Create, Join sets the character's PartyMember directly.
            character.PartyMember = new PartyMember (character) {
                Party = party
            };

            PartyMembers.Add (character.PartyMember.Name, character.PartyMember);
            party.Members.Add (character.PartyMember);

            new PROTO_NC_LOCAL_PARTY_MEMBER_JOIN_CMD (inviter, character.PartyMember).Broadcast (ZoneService.Zones);
        }

        internal static void GetParty (WMCharacter character) {
            // Both fields are reset first, so a character with no entry ends up with a null party
            // and member.
            character.Party = null;
            character.PartyMember = null;

            PartyMember member;
            if (PartyMembers.TryGetValue (character.Name, out member)) {
                character.Party = member.Party;
                character.PartyMember = member;
            }
        }

        /// <summary>
        /// Copies class and level from the live character and links it, so the member reflects
        /// current values.
        /// </summary>
        internal static void Assign (PartyMember member, WMCharacter character) {
            member.Class = character.Class;
            member.Level = character.Level;
            member.WMCharacter = character;
        }

        internal static void Login (WMCharacter character) {
            GetParty (character);

            if (character.Party == null)
                return;

            // The member list and looting info go only to the logging-in character, and the login
            // notice goes to the whole party.
            Assign (character.PartyMember, character);
            new PROTO_NC_PARTY_MEMBER_LIST_CMD (character.Party).Send (character);
            new PROTO_NC_PARTY_ITEM_JOIN_LOOTING_CMD (character.Party).Send (character);
            new PROTO_NC_PARTY_LOGININFO_CMD (character.PartyMember).Broadcast (character.Party);
        }

        internal static void Logout (WMCharacter character) {
            PartyMember member;
            // Only an online member is detached. Its entry stays in PartyMembers, so party
            // membership survives the logout.
            if (PartyMembers.TryGetValue (character.Name, out member) && member.IsOnline) {
                member.WMCharacter = null;
                new PROTO_NC_PARTY_LOGOUTINFO_CMD (member).Broadcast (member.Party);
            }
        }

        /// <summary>
        /// Each affiliation the character has is flagged as in a party and broadcast to that group.
        /// </summary>
        internal static void OnJoin (WMCharacter character) {
            if (character.Friend != null) {
                character.Friend.IsInParty = true;
                new PROTO_NC_FRIEND_PARTY_CMD (character.Friend).Broadcast (character.Friends);
            }

            if (character.GuildMember != null) {
                character.GuildMember.IsInParty = true;
                new PROTO_NC_GUILD_MEMBER_PARTY_CMD (character.GuildMember).Broadcast (character.Guild);
            }

            if (character.GuildAcademyMember != null) {
                character.GuildAcademyMember.IsInParty = true;
                new PROTO_NC_GUILD_ACADEMY_MEMBER_PARTY_CMD (character.GuildAcademyMember).Broadcast (character.GuildAcademy, true);
            }
        }

        /// <summary>
        /// OnLeave works from a name alone, so it also covers characters without a live object.
        /// Friend notices go only to online friends whose friend list contains this entry.
        /// </summary>
        internal static void OnLeave (string name) {
            Friend friend;
            if (FriendService.Friends.TryGetValue (name, out friend)) {
                friend.IsInParty = false;
                new PROTO_NC_FRIEND_PARTY_CMD (friend).Broadcast (new FastList <Friend>(FriendService.Friends.Values)
                                            .Filter (f => f.IsOnline && f.Character.Friends.Contains (friend)));
            }

            // The guild and academy tables are keyed by character number, so the name is converted
            // first.
            int charNo = CharacterService.GetCharNo (name);

            REDLib.Guild.GuildMember member;
            if (GuildService.GuildMembers.TryGetValue (charNo, out member)) {
                member.IsInParty = false;
                new PROTO_NC_GUILD_MEMBER_PARTY_CMD (member).Broadcast (member.Guild);
            }

            REDLib.Guild.GuildAcademyMember academyMember;
            if (GuildService.GuildAcademyMembers.TryGetValue (charNo, out academyMember)) {
                academyMember.IsInParty = false;
                new PROTO_NC_GUILD_ACADEMY_MEMBER_PARTY_CMD (academyMember).Broadcast (academyMember.GuildAcademy, true);
            }
        }
    }
}
