/*
 * Decodes master and apprentice link requests (proposing, confirming and removing a link) and
 * forwards them to HolyPromiseLogic for the requesting character.
 */
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Char;
using REDLib.Networking.Messages.Structures.HolyPromise;
using REDLib.Sources;
using WorldManagerServer.Internal;
using WorldManagerServer.Logic;

namespace WorldManagerServer.Handlers
{
    public static class HolyPromiseHandlers
    {
        [MessageHandler(NETCOMMAND.NC_HOLY_PROMISE_SET_UP_REQ)]
        public static void NC_HOLY_PROMISE_SET_UP_REQ(NetworkMessage msg)
        {
            // Both 20-character names are read in wire order so later reads line up; only the
            // master name goes to Add, and the requester comes from the client.
            var apprenticeName = msg.ReadString(20);
            var masterName = msg.ReadString(20);
            HolyPromiseLogic.Add(msg.Client.WMCharacter, masterName);
        }
        [MessageHandler(NETCOMMAND.NC_HOLY_PROMISE_SET_UP_CONFIRM_ACK)]
        public static void NC_HOLY_PROMISE_SET_UP_CONFIRM_ACK(NetworkMessage msg)
        {
            // In the confirm message the order is reversed: master name first, then apprentice
            // name, then the accept flag.
            var masterName = msg.ReadString(20);
            var apprenticeName = msg.ReadString(20);
            var accepted = msg.ReadBoolean();
            HolyPromiseLogic.Confirm(msg.Client.WMCharacter,masterName, accepted);
        }
        [MessageHandler(NETCOMMAND.NC_HOLY_PROMISE_DEL_UP_REQ)]
        public static void NC_HOLY_PROMISE_DEL_UP_REQ(NetworkMessage msg)
        {
            HolyPromiseLogic.RemoveMaster(msg.Client.WMCharacter,false,false);
        }
        [MessageHandler(NETCOMMAND.NC_HOLY_PROMISE_DEL_DOWN_REQ)]
        public static void NC_HOLY_PROMISE_DEL_DOWN_REQ(NetworkMessage msg)
        {
            var apprenticeName = msg.ReadString(20);
            // The removal targets the named apprentice of the requesting character.
            HolyPromiseLogic.RemoveApprentice(msg.Client.WMCharacter,apprenticeName,false);
        }
    }
}
