/*
 * Builds the replies to creating and erasing a character. A success carries the new character's
 * fields or the erased slot, and a failure carries only a 16-bit code.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Avatar
{
    public class PROTO_NC_AVATAR_CREATE_SUCC_ACK : ProtocolMessage
    {
        public PROTO_NC_AVATAR_CREATE_SUCC_ACK(WMCharacter character) : base(NETCOMMAND.NC_AVATAR_CREATE_SUCC_ACK)
        {
            // User.AvatarFields writes the character's fields straight into this message, after
            // the command.
            User.AvatarFields.Write(this, character);
        }
    }

    public class PROTO_NC_AVATAR_CREATE_FAIL_ACK : ProtocolMessage
    {
        public PROTO_NC_AVATAR_CREATE_FAIL_ACK(ushort code) : base(NETCOMMAND.NC_AVATAR_CREATE_FAIL_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_AVATAR_ERASE_SUCC_ACK : ProtocolMessage
    {
        public PROTO_NC_AVATAR_ERASE_SUCC_ACK(byte slot) : base(NETCOMMAND.NC_AVATAR_ERASE_SUCC_ACK)
        {
            Write(slot);
        }
    }

    public class PROTO_NC_AVATAR_ERASE_FAIL_ACK : ProtocolMessage
    {
        public PROTO_NC_AVATAR_ERASE_FAIL_ACK(ushort code) : base(NETCOMMAND.NC_AVATAR_ERASE_FAIL_ACK)
        {
            Write(code);
        }
    }
}
