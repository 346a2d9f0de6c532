/*
 * Builds the party and party-chat messages. PartyFields holds the member entry shared by the login
 * notice and the member list, while the logout notice sends just the name. Answers other than the
 * dismiss answer end with the Response result cast to ushort, often after a name with size 20. The
 * chat command hands its text and item-link data to the base class's WriteChat.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Party
{
    using Party = REDLib.Party.Party;
    using PartyMember = REDLib.Party.PartyMember;

    /// <summary>
    /// The field order here is the wire order for both PROTO_NC_PARTY_LOGININFO_CMD and
    /// PROTO_NC_PARTY_MEMBER_LIST_CMD.
    /// </summary>
    internal static class PartyFields
    {
        // One member entry: name, class, level, online.
        internal static void Write(ProtocolMessage message, PartyMember member)
        {
            message.Write(member.Name, 20);
            // The class enum is narrowed to one byte, as in PROTO_NC_PARTY_JOIN_ACK.
            message.Write((byte)member.Class);
            message.Write(member.Level);
            message.Write(member.IsOnline);
        }
    }

    public class PROTO_NC_ACT_PARTYCHAT_ACK : ProtocolMessage
    {
        public PROTO_NC_ACT_PARTYCHAT_ACK(Response result) : base(NETCOMMAND.NC_ACT_PARTYCHAT_ACK)
        {
            Write((ushort)result);
        }
    }

    public class PROTO_NC_ACT_PARTYCHAT_CMD : ProtocolMessage
    {
        public PROTO_NC_ACT_PARTYCHAT_CMD(WMCharacter sender, byte textLength, string text, byte itemLinkDataCount, byte[] itemLinkData) : base(NETCOMMAND.NC_ACT_PARTYCHAT_CMD)
        {
            // The layout of the chat body, its lengths and the item-link bytes is left to
            // WriteChat in ProtocolMessage.
            WriteChat(sender, textLength, text, itemLinkDataCount, itemLinkData);
        }
    }

    public class PROTO_NC_PARTY_CHANGEMASTER_ACK : ProtocolMessage
    {
        public PROTO_NC_PARTY_CHANGEMASTER_ACK(string newMasterName, Response result) : base(NETCOMMAND.NC_PARTY_CHANGEMASTER_ACK)
        {
            Write(newMasterName, 20);
            Write((ushort)result);
        }
    }

    public class PROTO_NC_PARTY_DISMISS_ACK : ProtocolMessage
    {
        /// <summary>
        /// Carries only the command, with no body.
        /// </summary>
        public PROTO_NC_PARTY_DISMISS_ACK() : base(NETCOMMAND.NC_PARTY_DISMISS_ACK)
        {
        }
    }

    public class PROTO_NC_PARTY_ITEM_JOIN_LOOTING_CMD : ProtocolMessage
    {
        public PROTO_NC_PARTY_ITEM_JOIN_LOOTING_CMD(Party party) : base(NETCOMMAND.NC_PARTY_ITEM_JOIN_LOOTING_CMD)
        {
            // With no looter, null is passed as the name, and Write decides what goes into the
            // size-20 field.
            Write(party.Looter?.Name, 20);
        }
    }

    public class PROTO_NC_PARTY_JOINPROPOSE_REQ : ProtocolMessage
    {
        public PROTO_NC_PARTY_JOINPROPOSE_REQ(string inviterName) : base(NETCOMMAND.NC_PARTY_JOINPROPOSE_REQ)
        {
            Write(inviterName, 20);
        }
    }

    public class PROTO_NC_PARTY_JOIN_ACK : ProtocolMessage
    {
        public PROTO_NC_PARTY_JOIN_ACK(string name, CharacterClass characterClass, Response result) : base(NETCOMMAND.NC_PARTY_JOIN_ACK)
        {
            Write(name, 20);
            Write((byte)characterClass);
            Write((ushort)result);
        }
    }

    public class PROTO_NC_PARTY_KICKOFF_ACK : ProtocolMessage
    {
        public PROTO_NC_PARTY_KICKOFF_ACK(string memberName, Response result) : base(NETCOMMAND.NC_PARTY_KICKOFF_ACK)
        {
            Write(memberName, 20);
            Write((ushort)result);
        }
    }

    public class PROTO_NC_PARTY_LEAVE_ACK : ProtocolMessage
    {
        public PROTO_NC_PARTY_LEAVE_ACK(string memberName, Response result) : base(NETCOMMAND.NC_PARTY_LEAVE_ACK)
        {
            Write(memberName, 20);
            Write((ushort)result);
        }
    }

    public class PROTO_NC_PARTY_LOGININFO_CMD : ProtocolMessage
    {
        public PROTO_NC_PARTY_LOGININFO_CMD(PartyMember member) : base(NETCOMMAND.NC_PARTY_LOGININFO_CMD)
        {
            PartyFields.Write(this, member);
        }
    }

    public class PROTO_NC_PARTY_LOGOUTINFO_CMD : ProtocolMessage
    {
        public PROTO_NC_PARTY_LOGOUTINFO_CMD(PartyMember member) : base(NETCOMMAND.NC_PARTY_LOGOUTINFO_CMD)
        {
            // Logout needs just the name, unlike the full login entry.
            Write(member.Name, 20);
        }
    }

    public class PROTO_NC_PARTY_MEMBER_LIST_CMD : ProtocolMessage
    {
        public PROTO_NC_PARTY_MEMBER_LIST_CMD(Party party) : base(NETCOMMAND.NC_PARTY_MEMBER_LIST_CMD)
        {
            // The array fixes the count, so the count byte and the entries match; the byte keeps
            // only the low eight bits of the length.
            var members = party.Members.ToArray();
            Write((byte)members.Length);
            foreach (var member in members)
                PartyFields.Write(this, member);
        }
    }
}
