/*
 * Builds the user messages. The world login answer and the avatar list answer share one body:
 * AvatarFields.WriteList writes the account's character count as a byte, then one avatar entry per
 * character. The world-select answer sends a code and the hashed user name with size 64.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.User
{
    internal static class AvatarFields
    {
        // One avatar: number, slot, name, level, class, gender, hair, face, voice, map.
        internal static void Write(ProtocolMessage message, WMCharacter character)
        {
            // The field order is the wire order for every avatar entry in both lists; the name has
            // size 20 and the map index size 12.
            message.Write(character.CharNo);
            message.Write(character.Slot);
            message.Write(character.Name, 20);
            message.Write(character.Level);
            message.Write((byte)character.Class);
            message.Write(character.Gender);
            message.Write(character.Hair);
            message.Write(character.Face);
            message.Write(character.Voice);
            message.Write(character.MapIndx, 12);
        }

        // The account's avatars, count first.
        internal static void WriteList(ProtocolMessage message, Client client)
        {
            // The array snapshot makes the count byte match the entries. An account with no
            // characters sends just a count of 0.
            var characters = client.Account.Characters.ToArray();
            message.Write((byte)characters.Length);
            foreach (var character in characters)
                Write(message, character);
        }
    }

    public class PROTO_NC_USER_LOGINWORLD_ACK : ProtocolMessage
    {
        public PROTO_NC_USER_LOGINWORLD_ACK(Client client) : base(NETCOMMAND.NC_USER_LOGINWORLD_ACK)
        {
            AvatarFields.WriteList(this, client);
        }
    }

    public class PROTO_NC_USER_AVATAR_LIST_ACK : ProtocolMessage
    {
        public PROTO_NC_USER_AVATAR_LIST_ACK(Client client) : base(NETCOMMAND.NC_USER_AVATAR_LIST_ACK)
        {
            AvatarFields.WriteList(this, client);
        }
    }

    public class PROTO_NC_USER_WILL_WORLD_SELECT_ACK : ProtocolMessage
    {
        public PROTO_NC_USER_WILL_WORLD_SELECT_ACK(ushort code, string md5UserName) : base(NETCOMMAND.NC_USER_WILL_WORLD_SELECT_ACK)
        {
            Write(code);
            Write(md5UserName, 64);
        }
    }

    public class PROTO_NC_USER_CONNECTION_CHANGE_CHAR_ID_ACK : ProtocolMessage
    {
        public PROTO_NC_USER_CONNECTION_CHANGE_CHAR_ID_ACK(byte type, ushort result) : base(NETCOMMAND.NC_USER_CONNECTION_CHANGE_CHAR_ID_ACK)
        {
            // The type byte goes first, then the ushort result.
            Write(type);
            Write(result);
        }
    }
}
