/*
 * Decodes character creation and deletion requests, reading slot and appearance bytes in wire
 * order and passing them, with the client, to CharacterLogic.
 */
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures;
using REDLib.Networking.Messages.Structures.Char;
using WorldManagerServer.Internal;
using WorldManagerServer.Logic;
using WorldManagerServer.Services;

namespace WorldManagerServer.Handlers
{
    public static class AvatarHandlers
    {
        [MessageHandler(NETCOMMAND.NC_AVATAR_CREATE_REQ)]
        public static void NC_AVATAR_CREATE_REQ(NetworkMessage Msg)
        {
            var Slot = Msg.ReadByte();
            // The name occupies a fixed 20-character field, followed by four single-byte
            // appearance and class values.
            var Name = Msg.ReadString(20);
            var Model = Msg.ReadByte();
            var Hair = Msg.ReadByte();
            var ClassLevel = Msg.ReadByte();
            var CharClass = Msg.ReadByte();
            CharacterLogic.CreateCharacter(Msg.Client, Slot, Name, Model, Hair, ClassLevel, CharClass);
        }
        [MessageHandler(NETCOMMAND.NC_AVATAR_ERASE_REQ)]
        public static void NC_AVATAR_ERASE_REQ(NetworkMessage Msg)
        {
            var Slot = Msg.ReadByte();
            CharacterLogic.DeleteCharacter(Msg.Client, Slot);
        }
    }
}
