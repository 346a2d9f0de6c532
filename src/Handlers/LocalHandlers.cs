/*
 * Handles messages exchanged with other servers: the login server's world-registration result,
 * transfer tokens, zone registration, and commands about characters. Most handlers forward the
 * decoded fields to a Logic or Service class. The map-link request first looks up an online
 * character by name and stops quietly if none is found. The mob-kill announcement is rebroadcast
 * to every online character.
 */
using REDLib;
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Battle;
using WorldManagerServer.Logic;
using WorldManagerServer.Services;

namespace WorldManagerServer.Handlers
{
    public static class LocalHandlers
    {
        [MessageHandler(NETCOMMAND.NC_LOCAL_REGISTERWORLD_ACK)]
        public static void NC_LOCAL_REGISTERWORLD_ACK(NetworkMessage msg)
        {
            var Success = msg.ReadBoolean();

            LoginServerLogic.DidWorldRegister(Success);
        }

        [MessageHandler(NETCOMMAND.NC_LOCAL_ADDTRANSFER_CMD)]
        public static void NC_LOCAL_ADDTRANSFER_CMD(NetworkMessage msg)
        {
            // The transfer token is a fixed 64-byte field, the same width as the token read at
            // world login.
            var Token = msg.ReadString(64);

            TransferService.AddTransfer(Token);
        }

        [MessageHandler(NETCOMMAND.NC_LOCAL_REGISTERZONE_REQ)]
        public static void NC_LOCAL_REGISTERZONE_REQ(NetworkMessage msg)
        {
            // Zone registration reads a one-byte zone number, a 16-byte IP string and a 32-bit
            // port, and passes the sending connection along with them.
            var Number = msg.ReadByte();
            var IP = msg.ReadString(16);
            var Port = msg.ReadInt32();

            ZoneLogic.RegisterZone(msg.Client, Number, IP, Port);
        }

        [MessageHandler(NETCOMMAND.NC_LOCAL_ENDLINK_REQ)]
        public static void NC_LOCAL_ENDLINK_REQ(NetworkMessage Msg)
        {
            // The instance handle and map index together identify which link to end.
            var Handle  = Msg.ReadUInt16();
            // The map index is a 12-byte field read after the 16-bit handle.
            var MapIndx = Msg.ReadString(12);

            CharacterLogic.EndLink(Handle, MapIndx);
        }

        [MessageHandler(NETCOMMAND.NC_LOCAL_UES_FRIEND_POINT_REQ)]
        public static void NC_LOCAL_UES_FRIEND_POINT_REQ(NetworkMessage msg)
        {
            var Name = msg.ReadString(20);

            FriendLogic.UseFriendPoints(Name);
        }

        [MessageHandler(NETCOMMAND.NC_LOCAL_CHAR_LEVELUP_CMD)]
        public static void NC_LOCAL_CHAR_LEVELUP_CMD(NetworkMessage msg)
        {
            var Name  = msg.ReadString(20);
            // The level is one byte, so values range from 0 to 255.
            var Level = msg.ReadByte();

            CharacterLogic.LevelUp(Name, Level);
        }

        [MessageHandler(NETCOMMAND.NC_LOCAL_MAP_LINK_REQ)]
        public static void NC_LOCAL_MAP_LINK_REQ(NetworkMessage msg)
        {
            var LinkTo = msg.ReadString(20);
            // LinkTo is a 20-byte character name. The 12-byte map index and the coordinates,
            // direction and mode fields after it are passed to LinkService unchanged.
            var MapIndx = msg.ReadString(12);

            var X = msg.ReadInt32();
            var Y = msg.ReadInt32();
            var Direction = msg.ReadInt32();
            var Mode = msg.ReadByte();

            // A name not found among the online characters ends the handler with no reply.
            if (!CharacterService.OnlineCharactersByName.TryGetValue(LinkTo, out WMCharacter character))
                return;

            LinkService.LinkTo(character, MapIndx, X, Y, Direction, Mode);
        }

        [MessageHandler(NETCOMMAND.NC_LOCAL_HOLY_PROMISE_ITEM_BUY_CMD)]
        public static void NC_LOCAL_HOLY_PROMISE_ITEM_BUY_CMD(NetworkMessage msg)
        {
            var CharacterName = msg.ReadString(20);
            // The reward is a 64-bit amount, passed on together with the character name.
            var RewardMoney   = msg.ReadInt64();

            HolyPromiseLogic.RewardMoney(CharacterName, RewardMoney);
        }

        [MessageHandler(NETCOMMAND.NC_LOCAL_MOB_KILL_ANNOUNCE_CMD)]
        public static void NC_LOCAL_MOB_KILL_ANNOUNCE_CMD(NetworkMessage msg)
        {
            var MobID = msg.ReadUInt16();

            // ToArray takes a snapshot of the online list, and the announcement is sent to each
            // character in that snapshot.
            new PROTO_NC_BAT_CLIENT_MOB_KILL_ANNOUNCE_CMD(MobID).Send(CharacterService.OnlineCharacters.ToArray());
        }
    }
}
