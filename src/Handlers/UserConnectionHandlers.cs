/*
 * Reads a one-byte type and a 20-byte new name, and passes them with the client to
 * CharacterLogic.RenameCharacter.
 */
using WorldManagerServer.Logic;
using REDLib.Networking.Messages;

namespace WorldManagerServer.Handlers
{
    public static class UserConnectionHandlers
    {
        [MessageHandler(NETCOMMAND.NC_USER_CONNECTION_CHANGE_CHAR_ID_REQ)]
        public static void NC_USER_CONNECTION_CHANGE_CHAR_ID_REQ(NetworkMessage Msg)
        {
            var Type = Msg.ReadByte();
            var Name = Msg.ReadString(20);

            CharacterLogic.RenameCharacter(Msg.Client, Type, Name);
        }
    }
}
