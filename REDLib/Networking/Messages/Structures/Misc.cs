/*
 * Builds the misc messages: the game time as three bytes, and a heartbeat with no body.
 */
using System;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Misc
{
    public class PROTO_NC_MISC_GAMETIME_ACK : ProtocolMessage
    {
        public PROTO_NC_MISC_GAMETIME_ACK(DateTimeOffset time) : base(NETCOMMAND.NC_MISC_GAMETIME_ACK)
        {
            // Hour, minute and second are taken in the offset's own clock time, and each fits in a
            // byte.
            Write((byte)time.Hour);
            Write((byte)time.Minute);
            Write((byte)time.Second);
        }
    }

    public class PROTO_NC_MISC_HEARTBEAT_REQ : ProtocolMessage
    {
        public PROTO_NC_MISC_HEARTBEAT_REQ() : base(NETCOMMAND.NC_MISC_HEARTBEAT_REQ)
        {
        }
    }
}
