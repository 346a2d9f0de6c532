using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.CharOption;
using WorldManagerServer.Internal;
using WorldManagerServer.Logic;
using WorldManagerServer.Services;

namespace WorldManagerServer.Handlers
{
    public static class CharOptionHandlers
    {
        /// <summary>
        /// Receives NC_CHAR_OPTION_GET_SHORTCUTSIZE_REQ message and relays it to its logic underneath.
        /// </summary>
        /// <param name="Msg">Message</param>
        [MessageHandler(NETCOMMAND.NC_CHAR_OPTION_GET_SHORTCUTSIZE_REQ)]
        public static void NC_CHAR_OPTION_GET_SHORTCUTSIZE_REQ(NetworkMessage Msg)
        {
            new PROTO_NC_CHAR_OPTION_GET_SHORTCUTSIZE_ACK(Msg.Client.WMCharacter).Send(Msg.Client);
        }
        /// <summary>
        /// Receives NC_CHAR_OPTION_GET_WINDOWPOS_REQ message and relays it to its logic underneath.
        /// </summary>
        /// <param name="Msg">Message</param>
        [MessageHandler(NETCOMMAND.NC_CHAR_OPTION_GET_WINDOWPOS_REQ)]
        public static void NC_CHAR_OPTION_GET_WINDOWPOS_REQ(NetworkMessage Msg)
        {
            new PROTO_NC_CHAR_OPTION_GET_WINDOWPOS_ACK(Msg.Client.WMCharacter).Send(Msg.Client);
        }
        /// <summary>
        /// Receives NC_CHAR_OPTION_IMPROVE_SET_SHORTCUTDATA_REQ message and relays it to its logic underneath.
        /// </summary>
        /// <param name="Msg">Message</param>
        [MessageHandler(NETCOMMAND.NC_CHAR_OPTION_IMPROVE_SET_SHORTCUTDATA_REQ)]
        public static void NC_CHAR_OPTION_IMPROVE_SET_SHORTCUTDATA_REQ(NetworkMessage Msg)
        {
            // Count entries follow, each 7 bytes: a 1-byte index, a 2-byte flag and a 4-byte
            // value, read in that order.
            var Count = Msg.ReadByte();
            for (int i = 0; i < Count; i++)
            {
                var Index = Msg.ReadByte();
                var Flag = Msg.ReadUInt16();
                var Info = Msg.ReadInt32();
                CharacterLogic.SetShortcutData(Msg.Client.WMCharacter,Index,Flag,Info);
            }
        }
        /// <summary>
        /// Receives NC_CHAR_OPTION_SET_SHORTCUTSIZE_CMD message and relays it to its logic underneath.
        /// </summary>
        /// <param name="Msg">Message</param>
        [MessageHandler(NETCOMMAND.NC_CHAR_OPTION_SET_SHORTCUTSIZE_CMD)]
        public static void NC_CHAR_OPTION_SET_SHORTCUTSIZE_CMD(NetworkMessage Msg)
        {
            // A fixed 24-byte block is stored as received.
            var Size = Msg.ReadBytes(24);
            CharacterLogic.SaveShortcutSize(Msg.Client.WMCharacter, Size);
        }
        /// <summary>
        /// Receives NC_CHAR_OPTION_SET_WINDOWPOS_CMD message and relays it to its logic underneath.
        /// </summary>
        /// <param name="Msg">Message</param>
        [MessageHandler(NETCOMMAND.NC_CHAR_OPTION_SET_WINDOWPOS_CMD)]
        public static void NC_CHAR_OPTION_SET_WINDOWPOS_CMD(NetworkMessage Msg)
        {
            // A fixed 392-byte block is stored as received.
            var Pos = Msg.ReadBytes(392);
            CharacterLogic.SaveWindowPos(Msg.Client.WMCharacter, Pos);
        }
        /// <summary>
        /// Receives NC_CHAR_OPTION_SET_KEYMAPPING_CMD message and relays it to its logic underneath.
        /// </summary>
        /// <param name="Msg">Message</param>
        [MessageHandler(NETCOMMAND.NC_CHAR_OPTION_SET_KEYMAPPING_CMD)]
        public static void NC_CHAR_OPTION_SET_KEYMAPPING_CMD(NetworkMessage Msg)
        {
            // A fixed 308-byte block is stored as received.
            var Mapping = Msg.ReadBytes(308);
            CharacterLogic.SaveKeyMapping(Msg.Client.WMCharacter, Mapping);
        }
        /// <summary>
        /// Receives NC_CHAR_OPTION_IMPROVE_SET_GAMEOPTION_REQ message and relays it to its logic underneath.
        /// </summary>
        /// <param name="Msg">Message</param>
        [MessageHandler(NETCOMMAND.NC_CHAR_OPTION_IMPROVE_SET_GAMEOPTION_REQ)]
        public static void NC_CHAR_OPTION_IMPROVE_SET_GAMEOPTION_REQ(NetworkMessage Msg)
        {
            // A fixed 86-byte block is stored as received.
            var Settings = Msg.ReadBytes(86);
            CharacterLogic.SaveGameOptions(Msg.Client.WMCharacter, Settings);
        }
    }
}
