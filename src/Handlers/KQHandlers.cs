/*
 * Handles KQ list refresh, status, join, player list and cancel requests; every request except the
 * refresh carries a 4-byte instance index, which is passed to KQLogic or looked up in
 * KQEngine.Instances.
 */
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.KQ;
using WorldManagerServer.Engines;
using WorldManagerServer.Internal;
using WorldManagerServer.Logic;
using WorldManagerServer.Services;

namespace WorldManagerServer.Handlers
{
    public static class KQHandlers
    {   
        [MessageHandler(NETCOMMAND.NC_KQ_LIST_REFRESH_REQ)]
        public static void NC_KQ_LIST_REFRESH_REQ(NetworkMessage msg)
        {
            KQLogic.UpdateKQList(msg.Client.WMCharacter);
        }
        [MessageHandler(NETCOMMAND.NC_KQ_STATUS_REQ)]
        public static void NC_KQ_STATUS_REQ(NetworkMessage msg)
        {
            var index = msg.ReadInt32();
            // An index with no entry in KQEngine.Instances is ignored, and the client receives no
            // reply.
            if(!KQEngine.Instances.TryGetValue(index, out var kqInstance))
            {
                return;
            }
            // The status reply is built from the found instance and sent to the client's
            // character.
            new PROTO_NC_KQ_STATUS_ACK(kqInstance).Send(msg.Client.WMCharacter);
            
        }
        [MessageHandler(NETCOMMAND.NC_KQ_JOIN_REQ)]
        public static void NC_KQ_JOIN_REQ(NetworkMessage msg)
        {
            var index = msg.ReadInt32();
            KQLogic.Join(msg.Client.WMCharacter,index);
        }
        [MessageHandler(NETCOMMAND.NC_KQ_JOIN_LIST_REQ)]
        public static void NC_KQ_JOIN_LIST_REQ(NetworkMessage msg)
        {
            var index = msg.ReadInt32();
            KQLogic.PlayerList(msg.Client.WMCharacter, index);
        }
        [MessageHandler(NETCOMMAND.NC_KQ_JOIN_CANCEL_REQ)]
        public static void NC_KQ_JOIN_CANCEL_REQ(NetworkMessage msg)
        {
            var index = msg.ReadInt32();
            KQLogic.Cancel(msg.Client.WMCharacter, index);
        }
    }
}
