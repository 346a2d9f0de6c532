/*
 * Handles account-level client messages: world login with a login string and token, logout with a
 * type, return to world selection, and avatar list requests.
 */
using WorldManagerServer.Logic;
using WorldManagerServer.Services;
using REDLib.Networking.Messages;

namespace WorldManagerServer.Handlers
{
    public static class UserHandlers
    {
        [MessageHandler(NETCOMMAND.NC_USER_LOGINWORLD_REQ)]
        public static void NC_USER_LOGINWORLD_REQ(NetworkMessage msg)
        {
            // The login is a 256-byte field and the token a 64-byte field, read in that order.
            var Login = msg.ReadString(256);
            var Token = msg.ReadString(64);

            AccountLogic.Login(msg.Client, Login, Token);
        }

        [MessageHandler(NETCOMMAND.NC_USER_NORMALLOGOUT_CMD)]
        public static void NC_USER_NORMALLOGOUT_CMD(NetworkMessage msg)
        {
            // The raw type byte is cast directly to LogoutType before it is passed to
            // ClientLogic.Logout.
            var Type = (REDLib.LogoutType)msg.ReadByte();

            ClientLogic.Logout(msg.Client, Type);
        }

        [MessageHandler(NETCOMMAND.NC_USER_WILL_WORLD_SELECT_REQ)]
        public static void NC_USER_WILL_WORLD_SELECT_REQ(NetworkMessage msg)
        {
            TransferService.TransferClientToLogin(msg.Client);
        }

        [MessageHandler(NETCOMMAND.NC_USER_AVATAR_LIST_REQ)]
        public static void NC_USER_AVATAR_LIST_REQ(NetworkMessage Msg)
        {
            ClientLogic.SendAvatarList(Msg.Client);
        }
    }
}
