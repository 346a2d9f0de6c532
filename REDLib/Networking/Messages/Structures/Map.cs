using REDLib.Mathematics;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Map
{
    public class PROTO_NC_MAP_LINK_CMD : ProtocolMessage
    {
        // A missing regen point (a quest without team regens) is sent as 0, 0.
        public PROTO_NC_MAP_LINK_CMD(string charName, string mapIndx, Vector2 regen, int instanceHandle, byte mode) : base(NETCOMMAND.NC_MAP_LINK_CMD)
        {
            Write(charName, 20);
            Write(mapIndx, 12);
            Write(regen?.X ?? 0);
            Write(regen?.Y ?? 0);
            Write(instanceHandle);
            Write(mode);
        }
    }
}
