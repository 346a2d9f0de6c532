/*
 * Decodes character messages (login by slot, tutorial choice, guide view flag, block data error,
 * beauty shop requests) and forwards them to CharacterLogic or CharacterService for the client's
 * current character.
 */
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Char;
using REDLib.Tutorial;
using WorldManagerServer.Internal;
using WorldManagerServer.Logic;
using WorldManagerServer.Services;

namespace WorldManagerServer.Handlers
{
    public static class CharacterHandlers
    {
        [MessageHandler(NETCOMMAND.NC_CHAR_LOGIN_REQ)]
        public static void NC_CHAR_LOGIN_REQ(NetworkMessage Msg)
        {
            var Slot = Msg.ReadByte();
            CharacterLogic.SelectCharacter(Msg.Client, Slot);
        }
        /// <summary>
        /// Receives and manages the desire of a character to use the tutorial or not.
        /// </summary>
        /// <param name="Msg">Network Message</param>
        [MessageHandler(NETCOMMAND.NC_CHAR_TUTORIAL_POPUP_ACK)]
        public static void NC_CHAR_TUTORIAL_POPUP_ACK(NetworkMessage Msg)
        {
            // A false reply declines the tutorial: the state becomes FINISHED, the step is reset
            // to 0 and the map index is set to Program.TutorialMap.MapIndx; a true reply only sets
            // the state to TUTORIAL.
            if(!Msg.ReadBoolean())
            {
                Msg.Client.WMCharacter.TutorialState = TutorialState.FINISHED;
                Msg.Client.WMCharacter.TutorialStep = 0;
                Msg.Client.WMCharacter.MapIndx = Program.TutorialMap.MapIndx;
            }
            else
            {
                Msg.Client.WMCharacter.TutorialState = TutorialState.TUTORIAL;
            }
            // The state is saved first, then MoveToMap moves the client using the character fields
            // set above.
            CharacterService.SaveCharacterTutorialState(Msg.Client.WMCharacter);
            CharacterLogic.MoveToMap(Msg.Client,Msg.Client.WMCharacter);
        }
        [MessageHandler(NETCOMMAND.NC_CHAR_NEWBIE_GUIDE_VIEW_SET_CMD)]
        public static void NC_CHAR_NEWBIE_GUIDE_VIEW_SET_CMD(NetworkMessage Msg)
        {
            // The guide view flag is passed on as the raw byte, without conversion to a bool.
            var IsViewing = Msg.ReadByte();
            CharacterService.SetGuideView(Msg.Client.WMCharacter,IsViewing);
        }
        [MessageHandler(NETCOMMAND.NC_CHAR_OPTION_LOGIN_BLOCKDATA_ERR)]
        public static void NC_CHAR_OPTION_LOGIN_BLOCKDATA_ERR(NetworkMessage msg)
        {
            CharacterLogic.BlockInfoError(msg.Client.WMCharacter);
        }
        [MessageHandler(NETCOMMAND.NC_CHAR_SET_STYLE_GET_INFO_REQ)]
        public static void NC_CHAR_SET_STYLE_GET_INFO_REQ(NetworkMessage msg)
        {
            // Send cost and options available
            CharacterLogic.EnterBeautyShop(msg.Client.WMCharacter);
        }
        [MessageHandler(NETCOMMAND.NC_CHAR_SET_STYLE_REQ)]
        public static void NC_CHAR_SET_STYLE_REQ(NetworkMessage msg)
        {
            // The four style bytes arrive in the order gender, hair, face, voice and are passed
            // unchanged to ConfirmBeautyShop.
            var gender = msg.ReadByte();
            var hair = msg.ReadByte();
            var face = msg.ReadByte();
            var voice = msg.ReadByte();
            CharacterLogic.ConfirmBeautyShop(msg.Client.WMCharacter,gender,hair,face,voice);
        }
    }
}
