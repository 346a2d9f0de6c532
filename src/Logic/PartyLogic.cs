/*
 * Implements the party lifecycle for online characters: invitations, accepting or rejecting them,
 * leaving, kicking, party chat and master changes. State is shared through
 * PartyService.PartyMembers, keyed by member name, PartyService.Parties, and each WMCharacter's
 * Party, PartyMember and IsBeingInvitedToParty fields, which are updated together. Invite has to
 * run before AcceptInvite or RejectInvite, because it sets the pending-invite flag that they
 * clear. Leave and Kick follow the same removal sequence and dissolve the party once one member or
 * fewer remains, sending local notices to every zone in ZoneService.Zones.
 */
using REDLib.GameObjects.Characters;
using REDLib.Local;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Party;
using REDLib.Sources;
using System.Collections.Generic;
using WorldManagerServer.Services;
using REDLib.Networking.Messages.Structures.Party;

namespace WorldManagerServer.Logic
{
    internal static class PartyLogic
    {
        /// <summary>
        /// Checks the target in order: not the inviter and online, not already in a party, no
        /// invite pending; each failure is answered to the inviter with a JOIN_ACK whose class
        /// field is Beginner, and only on success is the target flagged and sent the proposal.
        /// </summary>
        internal static void Invite(WMCharacter character, string targetName)
        {
            // Check if character invited himself or invited one who doesn't exist
            if ((character.Name == targetName) || (!CharacterService.OnlineCharactersByName.TryGetValue(targetName,out WMCharacter targetCharacter)))
            {
                new PROTO_NC_PARTY_JOIN_ACK(targetName, CharacterClass.Beginner, Response.PARTY_JOIN_FAIL_NOT_ONLINE).Send(character);
                return;
            }
            // Check if target player is already in a party
            if (PartyService.PartyMembers.ContainsKey(targetName))
            {
                new PROTO_NC_PARTY_JOIN_ACK(targetName, CharacterClass.Beginner, Response.PARTY_JOIN_FAIL_ALREADY_JOINED).Send(character);
                return;
            }
            // Check if target player has been invited recently
            if (targetCharacter.IsBeingInvitedToParty)
            {
                new PROTO_NC_PARTY_JOIN_ACK(targetName, CharacterClass.Beginner, Response.PARTY_JOIN_FAIL_OTHER_BUSY).Send(character);
                return;
            }
            // The flag blocks further invites to this target until RejectInvite or AcceptInvite
            // clears it.
            targetCharacter.IsBeingInvitedToParty = true;
            new PROTO_NC_PARTY_JOINPROPOSE_REQ(character.Name).Send(targetCharacter);
        }
        /// <summary>
        /// Clears the pending flag, then tells the inviter's whole party if the inviter is a party
        /// member, or else the inviter alone if online; an offline inviter gets nothing.
        /// </summary>
        internal static void RejectInvite(WMCharacter character, string memberName)
        {
            character.IsBeingInvitedToParty = false;
            if (PartyService.PartyMembers.TryGetValue(memberName,out PartyMember targetPartyMember))
            {
                new PROTO_NC_PARTY_JOIN_ACK(character.Name, character.Class, Response.PARTY_JOIN_FAIL_OTHER_REJECT).Broadcast(targetPartyMember.Party);
                return;
            }
            if (!CharacterService.OnlineCharactersByName.TryGetValue(memberName, out WMCharacter memberCharacter))
            {
                return;
            }
            new PROTO_NC_PARTY_JOIN_ACK(character.Name, character.Class, Response.PARTY_JOIN_FAIL_OTHER_REJECT).Send(memberCharacter);
        }
        /// <summary>
        /// Joins the inviter's existing party, or forms a new two-member party when the inviter has
        /// none. Nothing happens without a pending invite, or if the inviter is neither in a party
        /// nor online.
        /// </summary>
        internal static void AcceptInvite(WMCharacter character, string memberName)
        {
            // Without a pending invite set by Invite the call is ignored, so a repeated or
            // unsolicited accept has no effect.
            if (!character.IsBeingInvitedToParty)
            {
                return;
            }
            character.IsBeingInvitedToParty = false;
            // Check if the inviter is in an existing party
            if (PartyService.PartyMembers.TryGetValue(memberName, out PartyMember targetPartyMember))
            {
                // Join the existing party and notify all its members
                PartyService.Join(targetPartyMember.Party, memberName, character);
                // After Join, GetParty and OnJoin run for the new member, then it receives the
                // looting and member list messages, and the join success goes to the whole party.
                PartyService.GetParty(character);
                PartyService.OnJoin(character);
                new PROTO_NC_PARTY_ITEM_JOIN_LOOTING_CMD(targetPartyMember.Party).Send(character);
                new PROTO_NC_PARTY_MEMBER_LIST_CMD(targetPartyMember.Party).Send(character);
                new PROTO_NC_PARTY_JOIN_ACK(character.Name, character.Class, Response.PARTY_JOIN_SUC).Broadcast(targetPartyMember.Party);
                return;
            }
            if (!CharacterService.OnlineCharactersByName.TryGetValue(memberName, out WMCharacter memberCharacter))
            {
                return;
            }
            // memberPartyMember wraps the character named memberName and inviterPartyMember wraps
            // the accepting character; both go to Create to form a new two-member party.
            PartyMember memberPartyMember = new PartyMember(memberCharacter);
            PartyMember inviterPartyMember = new PartyMember(character);
            PartyService.Create(memberPartyMember, inviterPartyMember);
            PartyService.GetParty(memberPartyMember.WMCharacter);
            PartyService.GetParty(inviterPartyMember.WMCharacter);
            PartyService.OnJoin(memberPartyMember.WMCharacter);
            PartyService.OnJoin(inviterPartyMember.WMCharacter);
            // If either Party reference is still null after creation and the join steps, no party
            // messages are sent.
            if (memberPartyMember.Party == null || inviterPartyMember.Party == null)
            {
                return;
            }
            new PROTO_NC_PARTY_ITEM_JOIN_LOOTING_CMD(memberPartyMember.Party).Broadcast(memberPartyMember.Party);
            new PROTO_NC_PARTY_MEMBER_LIST_CMD(memberPartyMember.Party).Send(inviterPartyMember.WMCharacter);
            new PROTO_NC_PARTY_JOIN_ACK(inviterPartyMember.Name, inviterPartyMember.Class, Response.PARTY_JOIN_SUC).Broadcast(memberPartyMember.Party);
        }
        /// <summary>
        /// Removal runs in a fixed order: the leave ack is broadcast while the member still belongs
        /// to the party, then OnLeave, removal from PartyMembers and the member list, then the
        /// character's Party and PartyMember links are cleared.
        /// </summary>
        internal static void Leave(WMCharacter character)
        {
            // A null character is ignored, as is one not found in PartyMembers by name.
            if(character == null)
            {
                return;
            }
            if (!PartyService.PartyMembers.TryGetValue(character.Name, out PartyMember partyMember))
            {
                return;
            }
            new PROTO_NC_PARTY_LEAVE_ACK(partyMember.Name, Response.PARTY_LEAVE_SUC).Broadcast(partyMember.Party);
            PartyService.OnLeave(character.Name);
            PartyService.PartyMembers.Remove(partyMember.Name);
            partyMember.Party.Members.Remove(partyMember);
            if (partyMember.IsOnline)
            {
                partyMember.WMCharacter.Party = null;
                partyMember.WMCharacter.PartyMember = null;
                partyMember.WMCharacter = null;
            }
            // Every registered zone receives the departing member's name.
            new PROTO_NC_LOCAL_PARTY_MEMBER_LEAVE_CMD(partyMember.Name).Broadcast(ZoneService.Zones);
            // With one member or fewer left the party is dissolved; for example, a two-member
            // party losing one drops to a count of 1, so the remaining member gets the dismiss ack
            // and is unlinked the same way before the party is cleared and removed from
            // PartyService.Parties.
            if (partyMember.Party.Members.Count <= 1)
            {
                new PROTO_NC_PARTY_DISMISS_ACK().Broadcast(partyMember.Party);
                partyMember.Party.ToMembers((item) =>
                {
                    if (item.IsOnline)
                    {
                        PartyService.OnLeave(item.WMCharacter.Name);
                    }
                    PartyService.PartyMembers.Remove(item.Name);
                    item.Party.Members.Remove(item);
                    if (item.IsOnline)
                    {
                        item.WMCharacter.Party = null;
                        item.WMCharacter.PartyMember = null;
                        item.WMCharacter = null;
                    }
                    item.Party = null;
                },true);
                partyMember.Party.Members.Clear();
                PartyService.Parties.Remove(partyMember.Party);
            }
            // This is cleared last because the dismissal steps above still read partyMember.Party.
            partyMember.Party = null;
        }
        /// <summary>
        /// Only the master may kick: a caller without a party gets KICK_FAIL_AUTHORITY, a
        /// non-master gets KICK_FAIL_AUTHORITY2, and a name that is unknown or in another party
        /// gets KICK_FAIL_EXIST.
        /// </summary>
        internal static void Kick(WMCharacter character, string memberName)
        {
            if(character.Party == null)
            {
                new PROTO_NC_PARTY_KICKOFF_ACK(memberName, Response.PARTY_KICK_FAIL_AUTHORITY).Send(character);
                return;
            }
            if(character.Party.Master != character.PartyMember)
            {
                new PROTO_NC_PARTY_KICKOFF_ACK(memberName, Response.PARTY_KICK_FAIL_AUTHORITY2).Send(character);
                return;
            }
            if (!PartyService.PartyMembers.TryGetValue(memberName, out PartyMember partyMember) || partyMember.Party != character.Party)
            {
                new PROTO_NC_PARTY_KICKOFF_ACK(memberName, Response.PARTY_KICK_FAIL_EXIST).Send(character);
                return;
            }
            // The success ack goes to the whole party before the kicked member is removed; the
            // same removal and dissolution sequence as Leave then follows.
            new PROTO_NC_PARTY_KICKOFF_ACK(memberName, Response.PARTY_KICK_SUC).Broadcast(partyMember.Party);
            if (partyMember.IsOnline)
            {
                // OnLeave reads WMCharacter.Name, so it has to run before that reference is
                // cleared below.
                PartyService.OnLeave(partyMember.WMCharacter.Name);
            }
            PartyService.PartyMembers.Remove(partyMember.Name);
            partyMember.Party.Members.Remove(partyMember);
            if (partyMember.IsOnline)
            {
                partyMember.WMCharacter.Party = null;
                partyMember.WMCharacter.PartyMember = null;
                partyMember.WMCharacter = null;
            }  
            new PROTO_NC_LOCAL_PARTY_MEMBER_LEAVE_CMD(partyMember.Name).Broadcast(ZoneService.Zones);
            if (partyMember.Party.Members.Count <= 1)
            {
                new PROTO_NC_PARTY_DISMISS_ACK().Broadcast(partyMember.Party);

                partyMember.Party.ToMembers((item) =>
                {
                    if (item.IsOnline)
                    {
                        PartyService.OnLeave(item.WMCharacter.Name);
                    }
                    PartyService.PartyMembers.Remove(item.Name);
                    item.Party.Members.Remove(item);
                    if (item.IsOnline)
                    {
                        item.WMCharacter.Party = null;
                        item.WMCharacter.PartyMember = null;
                        item.WMCharacter = null;
                    }
                    item.Party = null;
                }, true);
                partyMember.Party.Members.Clear();
                PartyService.Parties.Remove(partyMember.Party);
            }
            partyMember.Party = null;
        }
        /// <summary>
        /// A character without a party gets only PARTYCHAT_FAIL_NO_PARTY; otherwise the message
        /// with its item link data is broadcast to the party, and the sender then gets
        /// PARTYCHAT_SUC.
        /// </summary>
        internal static void Chat(WMCharacter character, byte itemLinkDataCount, byte length, string content, byte[] itemContent)
        {
            if(character.Party == null)
            {
                new PROTO_NC_ACT_PARTYCHAT_ACK(Response.PARTYCHAT_FAIL_NO_PARTY).Send(character);
                return;
            }
            new PROTO_NC_ACT_PARTYCHAT_CMD(character, length, content, itemLinkDataCount, itemContent).Broadcast(character.Party);
            new PROTO_NC_ACT_PARTYCHAT_ACK(Response.PARTYCHAT_SUC).Send(character);   
        }
        /// <summary>
        /// Only the current master may hand over the role, and only to a member of the same party;
        /// on success the zones are notified first, then the party receives the success ack.
        /// </summary>
        internal static void ChangeMaster(WMCharacter character, string newMaster)
        {
            if(character.Party == null || character.Party.Master != character.PartyMember)
            {
                new PROTO_NC_PARTY_CHANGEMASTER_ACK(newMaster, Response.PARTY_MASTER_FAIL_AUTHORITY).Send(character);
                return;
            }
            if (!PartyService.PartyMembers.TryGetValue(newMaster, out PartyMember newMasterPartyMember) || newMasterPartyMember.Party != character.Party)
            {
                new PROTO_NC_PARTY_CHANGEMASTER_ACK(newMaster, Response.PARTY_MASTER_FAIL_EXIST).Send(character);
                return;
            }
            character.Party.Master = newMasterPartyMember;
            new PROTO_NC_LOCAL_PARTY_CHANGEMASTER_CMD(newMasterPartyMember.Name).Broadcast(ZoneService.Zones);
            new PROTO_NC_PARTY_CHANGEMASTER_ACK(newMaster, Response.PARTY_MASTER_SUC).Broadcast(character.Party);
        }

    }
}
