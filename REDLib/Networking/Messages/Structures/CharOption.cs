/*
 * Sends a character's saved shortcut-size and window-position blocks back as raw bytes, with no
 * length field, so the block's own length is what the client gets.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.CharOption
{
    // The stored block, or zeros of the block's size when none is stored.
    public class PROTO_NC_CHAR_OPTION_GET_SHORTCUTSIZE_ACK : ProtocolMessage
    {
        public PROTO_NC_CHAR_OPTION_GET_SHORTCUTSIZE_ACK(WMCharacter character) : base(NETCOMMAND.NC_CHAR_OPTION_GET_SHORTCUTSIZE_ACK)
        {
            // A null character also gets the 24 zero bytes.
            Write(character?.ShortcutSize ?? new byte[24]);
        }
    }

    public class PROTO_NC_CHAR_OPTION_GET_WINDOWPOS_ACK : ProtocolMessage
    {
        public PROTO_NC_CHAR_OPTION_GET_WINDOWPOS_ACK(WMCharacter character) : base(NETCOMMAND.NC_CHAR_OPTION_GET_WINDOWPOS_ACK)
        {
            // The window block defaults to 392 zero bytes.
            Write(character?.WindowPos ?? new byte[392]);
        }
    }
}
