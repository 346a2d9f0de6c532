/*
 * Builds character-server replies: the zone address to connect to, codes for a failed login or
 * style change, a tutorial prompt with no body, and the list of style options with their costs.
 */
using REDLib.Collections;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Char
{
    public class PROTO_NC_CHAR_LOGIN_ACK : ProtocolMessage
    {
        public PROTO_NC_CHAR_LOGIN_ACK(string zoneIP, ushort zonePort) : base(NETCOMMAND.NC_CHAR_LOGIN_ACK)
        {
            // The address goes as text in 16 zero-padded bytes, then the port as two little-endian
            // bytes.
            Write(zoneIP, 16);
            Write(zonePort);
        }
    }

    public class PROTO_NC_CHAR_LOGINFAIL_ACK : ProtocolMessage
    {
        public PROTO_NC_CHAR_LOGINFAIL_ACK(ushort code) : base(NETCOMMAND.NC_CHAR_LOGINFAIL_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_CHAR_TUTORIAL_POPUP_REQ : ProtocolMessage
    {
        public PROTO_NC_CHAR_TUTORIAL_POPUP_REQ() : base(NETCOMMAND.NC_CHAR_TUTORIAL_POPUP_REQ)
        {
        }
    }

    // Count, then each style: kind (0 gender, 1 hair, 2 face, 3 voice), value, cost.
    public class PROTO_NC_CHAR_SET_STYLE_GET_INFO_ACK : ProtocolMessage
    {
        /// <summary>
        /// Each style is 10 bytes: kind, value and an 8-byte cost, after a one-byte count. With 3
        /// styles the body after the command is 1 + 3 × 10 = 31 bytes.
        /// </summary>
        public PROTO_NC_CHAR_SET_STYLE_GET_INFO_ACK(FastList<(byte Kind, byte Value, long Cost)> styles) : base(NETCOMMAND.NC_CHAR_SET_STYLE_GET_INFO_ACK)
        {
            var entries = styles.ToArray();
            Write((byte)entries.Length);
            foreach (var style in entries)
            {
                Write(style.Kind);
                Write(style.Value);
                Write(style.Cost);
            }
        }
    }

    public class PROTO_NC_CHAR_SET_STYLE_ACK : ProtocolMessage
    {
        public PROTO_NC_CHAR_SET_STYLE_ACK(ushort code) : base(NETCOMMAND.NC_CHAR_SET_STYLE_ACK)
        {
            Write(code);
        }
    }
}
