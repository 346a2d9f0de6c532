using REDLib;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.User;

namespace WorldManagerServer.Logic
{
    internal static class ClientLogic
    {
        /// <summary>
        /// Takes the client's character off line; the client stays connected at character select.
        /// </summary>
        internal static void Logout(Client client, LogoutType type)
        {
            if (client.WMCharacter != null)
                CharacterLogic.Logout(client.WMCharacter);
        }

        internal static void SendAvatarList(Client client)
        {
            new PROTO_NC_USER_AVATAR_LIST_ACK(client).Send(client);
        }
    }
}
