/*
 * Builds the whisper messages: the text passed on to the recipient, and the sender's success or
 * failure reply, which names the target in a 20-byte zero-padded field.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Act
{
    public class PROTO_NC_ACT_WHISPER_CMD : ProtocolMessage
    {
        /// <summary>
        /// The body is the shared WriteChat layout, so whispers, guild chat and academy chat carry
        /// the same fields after their commands.
        /// </summary>
        public PROTO_NC_ACT_WHISPER_CMD(WMCharacter sender, byte textLength, string text, byte itemLinkDataCount, byte[] itemLinkData) : base(NETCOMMAND.NC_ACT_WHISPER_CMD)
        {
            WriteChat(sender, textLength, text, itemLinkDataCount, itemLinkData);
        }
    }

    public class PROTO_NC_ACT_WHISPER_SUCCESS_ACK : ProtocolMessage
    {
        public PROTO_NC_ACT_WHISPER_SUCCESS_ACK(string targetName) : base(NETCOMMAND.NC_ACT_WHISPER_SUCCESS_ACK)
        {
            Write(targetName, 20);
        }
    }

    public class PROTO_NC_ACT_WHISPER_FAIL_ACK : ProtocolMessage
    {
        public PROTO_NC_ACT_WHISPER_FAIL_ACK(string targetName, ushort code) : base(NETCOMMAND.NC_ACT_WHISPER_FAIL_ACK)
        {
            Write(targetName, 20);
            // The 16-bit result code follows the name.
            Write(code);
        }
    }
}
