/*
 * Builds the kill announcement, whose body is only the 16-bit mob id.
 */
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Battle
{
    public class PROTO_NC_BAT_CLIENT_MOB_KILL_ANNOUNCE_CMD : ProtocolMessage
    {
        public PROTO_NC_BAT_CLIENT_MOB_KILL_ANNOUNCE_CMD(ushort mobId) : base(NETCOMMAND.NC_BAT_CLIENT_MOB_KILL_ANNOUNCE_CMD)
        {
            Write(mobId);
        }
    }
}
