/*
 * Builds the friend-list messages: full entries for the list, a search result or a newly added
 * friend, and short name-keyed updates for login, logout, map change, party change, removal and
 * refusal. FriendFields holds the one entry layout that the list, search and add messages share,
 * so a change to it changes all three. The alias below is needed because this namespace is itself
 * named Friend. Without it, that name would resolve to the namespace and not to the character
 * type.
 */
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Friend
{
    using Friend = REDLib.GameObjects.Characters.Friend;

    internal static class FriendFields
    {
        // One friend entry: name, class, level, map, online, in a party (zeros for a null friend).
        internal static void Write(ProtocolMessage message, Friend friend)
        {
            // Each entry is 36 bytes: 20 for the name, one each for class and level, 12 for the
            // map, and one each for the two flags, since BinaryWriter writes a bool as a single
            // byte.
            message.Write(friend?.Name, 20);
            message.Write((byte)(friend?.Class ?? 0));
            message.Write((byte)(friend?.Level ?? 0));
            message.Write(friend?.MapIndx, 12);
            message.Write(friend?.IsOnline ?? false);
            message.Write(friend?.IsInParty ?? false);
        }
    }

    public class PROTO_NC_FRIEND_ADD_CMD : ProtocolMessage
    {
        /// <summary>
        /// A new friend gets the full 36-byte entry, the same one the list sends.
        /// </summary>
        public PROTO_NC_FRIEND_ADD_CMD(Friend friend) : base(NETCOMMAND.NC_FRIEND_ADD_CMD)
        {
            FriendFields.Write(this, friend);
        }
    }

    public class PROTO_NC_FRIEND_DEL_ACK : ProtocolMessage
    {
        public PROTO_NC_FRIEND_DEL_ACK(string charName, string friendName, ushort code) : base(NETCOMMAND.NC_FRIEND_DEL_ACK)
        {
            Write(charName, 20);
            Write(friendName, 20);
            Write(code);
        }
    }

    public class PROTO_NC_FRIEND_DEL_CMD : ProtocolMessage
    {
        public PROTO_NC_FRIEND_DEL_CMD(string charName) : base(NETCOMMAND.NC_FRIEND_DEL_CMD)
        {
            Write(charName, 20);
        }
    }

    public class PROTO_NC_FRIEND_FIND_FRIENDS_ACK : ProtocolMessage
    {
        public PROTO_NC_FRIEND_FIND_FRIENDS_ACK(ushort code, FastList<Friend> friends) : base(NETCOMMAND.NC_FRIEND_FIND_FRIENDS_ACK)
        {
            Write(code);
            // After the code, a null list goes out as a count of 0 with no entries.
            var entries = friends?.ToArray() ?? new Friend[0];
            // The search count is one byte.
            Write((byte)entries.Length);
            foreach (var friend in entries)
                FriendFields.Write(this, friend);
        }
    }

    public class PROTO_NC_FRIEND_GET_DIFF_FRIEND_POINT_CMD : ProtocolMessage
    {
        public PROTO_NC_FRIEND_GET_DIFF_FRIEND_POINT_CMD(ushort diff) : base(NETCOMMAND.NC_FRIEND_GET_DIFF_FRIEND_POINT_CMD)
        {
            Write(diff);
        }
    }

    public class PROTO_NC_FRIEND_LIST_CMD : ProtocolMessage
    {
        public PROTO_NC_FRIEND_LIST_CMD(WMCharacter character) : base(NETCOMMAND.NC_FRIEND_LIST_CMD)
        {
            var friends = character.Friends.ToArray();
            // Here the count is 16-bit, so the body is 2 bytes plus 36 per friend. Five friends
            // give 2 + 180 = 182 bytes after the command.
            Write((ushort)friends.Length);
            foreach (var friend in friends)
                FriendFields.Write(this, friend);
        }
    }

    public class PROTO_NC_FRIEND_LOGIN_CMD : ProtocolMessage
    {
        public PROTO_NC_FRIEND_LOGIN_CMD(Friend friend) : base(NETCOMMAND.NC_FRIEND_LOGIN_CMD)
        {
            // Login and map change share this layout: the 20-byte name, then the 12-byte map
            // field.
            Write(friend.Name, 20);
            Write(friend.MapIndx, 12);
        }
    }

    public class PROTO_NC_FRIEND_LOGOUT_CMD : ProtocolMessage
    {
        public PROTO_NC_FRIEND_LOGOUT_CMD(Friend friend) : base(NETCOMMAND.NC_FRIEND_LOGOUT_CMD)
        {
            // Logout carries only the name.
            Write(friend.Name, 20);
        }
    }

    public class PROTO_NC_FRIEND_MAP_CMD : ProtocolMessage
    {
        public PROTO_NC_FRIEND_MAP_CMD(Friend friend) : base(NETCOMMAND.NC_FRIEND_MAP_CMD)
        {
            Write(friend.Name, 20);
            Write(friend.MapIndx, 12);
        }
    }

    public class PROTO_NC_FRIEND_PARTY_CMD : ProtocolMessage
    {
        public PROTO_NC_FRIEND_PARTY_CMD(Friend friend) : base(NETCOMMAND.NC_FRIEND_PARTY_CMD)
        {
            Write(friend.Name, 20);
            // The party flag is one byte after the name.
            Write(friend.IsInParty);
        }
    }

    public class PROTO_NC_FRIEND_POINT_ACK : ProtocolMessage
    {
        public PROTO_NC_FRIEND_POINT_ACK(ushort friendPoints) : base(NETCOMMAND.NC_FRIEND_POINT_ACK)
        {
            Write(friendPoints);
        }
    }

    public class PROTO_NC_FRIEND_REFUSE_CMD : ProtocolMessage
    {
        public PROTO_NC_FRIEND_REFUSE_CMD(string name) : base(NETCOMMAND.NC_FRIEND_REFUSE_CMD)
        {
            Write(name, 20);
        }
    }

    public class PROTO_NC_FRIEND_SET_ACK : ProtocolMessage
    {
        public PROTO_NC_FRIEND_SET_ACK(string charName, string friendName, ushort code) : base(NETCOMMAND.NC_FRIEND_SET_ACK)
        {
            // The character's own name comes first, then the friend's, then the code. The delete
            // reply above uses the same order.
            Write(charName, 20);
            Write(friendName, 20);
            Write(code);
        }
    }

    public class PROTO_NC_FRIEND_SET_CONFIRM_REQ : ProtocolMessage
    {
        // The client echoes both names back in this order in NC_FRIEND_SET_CONFIRM_ACK.
        public PROTO_NC_FRIEND_SET_CONFIRM_REQ(string friendName, string charName) : base(NETCOMMAND.NC_FRIEND_SET_CONFIRM_REQ)
        {
            Write(friendName, 20);
            Write(charName, 20);
        }
    }
}
