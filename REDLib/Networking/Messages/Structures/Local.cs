/*
 * Builds the NC_LOCAL messages, which carry character, party, guild, world and zone events as flat
 * records. Each constructor writes its fields straight into the base ProtocolMessage in the order
 * the receiver expects, with no shared helpers. Character and party names take size 20, map
 * indexes 12, world names and IP addresses 16, and the md5 user name 64. Party messages take only
 * the Name of a PartyMember.
 */
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Local
{
    using PartyMember = REDLib.Party.PartyMember;
    using Zone = REDLib.Local.Zone;

    public class PROTO_NC_LOCAL_ADDTRANSFER_CMD : ProtocolMessage
    {
        public PROTO_NC_LOCAL_ADDTRANSFER_CMD(string md5UserName) : base(NETCOMMAND.NC_LOCAL_ADDTRANSFER_CMD)
        {
            // The hashed user name is written with size 64, the same as in
            // PROTO_NC_USER_WILL_WORLD_SELECT_ACK.
            Write(md5UserName, 64);
        }
    }

    public class PROTO_NC_LOCAL_CHAR_SUB_MONEY_CMD : ProtocolMessage
    {
        public PROTO_NC_LOCAL_CHAR_SUB_MONEY_CMD(string charName, long amount) : base(NETCOMMAND.NC_LOCAL_CHAR_SUB_MONEY_CMD)
        {
            Write(charName, 20);
            Write(amount);
        }
    }

    public class PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD : ProtocolMessage
    {
        public PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(string charName) : base(NETCOMMAND.NC_LOCAL_GUILD_MEMBER_CHANGE_CMD)
        {
            Write(charName, 20);
        }
    }

    public class PROTO_NC_LOCAL_MAP_LINK_ACK : ProtocolMessage
    {
        public PROTO_NC_LOCAL_MAP_LINK_ACK(byte result, string charName, string mapIndx, int x, int y, int d, int instanceHandle, byte mode) : base(NETCOMMAND.NC_LOCAL_MAP_LINK_ACK)
        {
            // The result byte comes first and the mode byte last. In between come the character,
            // the target map, x, y and d as ints, and the instance handle.
            Write(result);
            Write(charName, 20);
            Write(mapIndx, 12);
            Write(x);
            Write(y);
            Write(d);
            Write(instanceHandle);
            Write(mode);
        }
    }

    public class PROTO_NC_LOCAL_PARTY_CHANGEMASTER_CMD : ProtocolMessage
    {
        public PROTO_NC_LOCAL_PARTY_CHANGEMASTER_CMD(string newMasterName) : base(NETCOMMAND.NC_LOCAL_PARTY_CHANGEMASTER_CMD)
        {
            Write(newMasterName, 20);
        }
    }

    public class PROTO_NC_LOCAL_PARTY_CREATE_CMD : ProtocolMessage
    {
        public PROTO_NC_LOCAL_PARTY_CREATE_CMD(PartyMember master) : base(NETCOMMAND.NC_LOCAL_PARTY_CREATE_CMD)
        {
            Write(master.Name, 20);
        }
    }

    public class PROTO_NC_LOCAL_PARTY_MEMBER_JOIN_CMD : ProtocolMessage
    {
        public PROTO_NC_LOCAL_PARTY_MEMBER_JOIN_CMD(string inviterName, PartyMember joiner) : base(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_JOIN_CMD)
        {
            // The inviter's name comes before the joiner's; swapping them swaps the roles the
            // receiver sees.
            Write(inviterName, 20);
            Write(joiner.Name, 20);
        }
    }

    public class PROTO_NC_LOCAL_PARTY_MEMBER_LEAVE_CMD : ProtocolMessage
    {
        public PROTO_NC_LOCAL_PARTY_MEMBER_LEAVE_CMD(string memberName) : base(NETCOMMAND.NC_LOCAL_PARTY_MEMBER_LEAVE_CMD)
        {
            Write(memberName, 20);
        }
    }

    public class PROTO_NC_LOCAL_REGISTERWORLD_REQ : ProtocolMessage
    {
        public PROTO_NC_LOCAL_REGISTERWORLD_REQ(byte worldNo, string worldName, string ip, int clientPort) : base(NETCOMMAND.NC_LOCAL_REGISTERWORLD_REQ)
        {
            // World number, name and IP address come first, then the client port as an int.
            Write(worldNo);
            Write(worldName, 16);
            Write(ip, 16);
            Write(clientPort);
        }
    }

    public class PROTO_NC_LOCAL_REGISTERZONE_ACK : ProtocolMessage
    {
        public PROTO_NC_LOCAL_REGISTERZONE_ACK(bool success) : base(NETCOMMAND.NC_LOCAL_REGISTERZONE_ACK)
        {
            Write(success);
        }
    }

    public class PROTO_NC_LOCAL_REGISTERZONE_CMD : ProtocolMessage
    {
        public PROTO_NC_LOCAL_REGISTERZONE_CMD(Zone newZone) : base(NETCOMMAND.NC_LOCAL_REGISTERZONE_CMD)
        {
            // Only the zone's number, its IP address with size 16, and its port are sent.
            Write(newZone.Number);
            Write(newZone.IPAddress, 16);
            Write(newZone.Port);
        }
    }

    public class PROTO_NC_LOCAL_UES_FRIEND_POINT_ACK : ProtocolMessage
    {
        public PROTO_NC_LOCAL_UES_FRIEND_POINT_ACK(WMCharacter character, FriendPointReward reward) : base(NETCOMMAND.NC_LOCAL_UES_FRIEND_POINT_ACK)
        {
            // After the character's name, the reward goes as its item id and count; its Rate is
            // not part of the message.
            Write(character.Name, 20);
            Write(reward.ItemID);
            Write(reward.Count);
        }
    }
}
