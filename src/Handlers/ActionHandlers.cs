/*
 * Decodes client whisper and party chat requests and passes the parsed fields to
 * CharacterLogic.Whisper or PartyLogic.Chat for the sending client's character.
 */
using REDLib.Networking.Messages;
using WorldManagerServer.Internal;
using WorldManagerServer.Logic;
using WorldManagerServer.Services;

namespace WorldManagerServer.Handlers
{
    public static class ActionHandlers
    {
        [MessageHandler(NETCOMMAND.NC_ACT_WHISPER_REQ)]
        public static void NC_ACT_WHISPER_REQ(NetworkMessage Msg)
        {
            // Fields are read in this exact order because each Read call advances through the
            // message; the item link count comes first but its data sits at the end.
            var ItemLinkDataCount = Msg.ReadByte();
            var Target = Msg.ReadString(20);
            var Length = Msg.ReadByte();
            var Content = Msg.ReadString(Length);
            // With a count of zero nothing more is read and an empty array is passed on.
            var ItemContent = ItemLinkDataCount > 0 ? Msg.ReadBytes(Msg.RemainingBytes) : new byte[0];
            CharacterLogic.Whisper(Msg.Client.WMCharacter, ItemLinkDataCount, Target, Length, Content, ItemContent);
        }

        [MessageHandler(NETCOMMAND.NC_ACT_PARTYCHAT_REQ)]
        public static void NC_ACT_PARTYCHAT_REQ(NetworkMessage msg)
        {
            var itemLinkDataCount = msg.ReadByte();
            var length = msg.ReadByte();
            var content = msg.ReadString(length);
            var itemContent = itemLinkDataCount > 0 ? msg.ReadBytes(msg.RemainingBytes) : new byte[0];

            PartyLogic.Chat(msg.Client.WMCharacter, itemLinkDataCount, length, content, itemContent);
        }
    }
}
