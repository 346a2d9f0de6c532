/*
 * Answers a prison query from the sender's character, replying only when its PrisonTime is zero or
 * less.
 */
using REDLib;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Prison;

namespace WorldManagerServer.Handlers
{
    public static class PrisonHandlers
    {
        [MessageHandler(NETCOMMAND.NC_PRISON_GET_REQ)]
        public static void NC_PRISON_GET_REQ(NetworkMessage Msg)
        {
            var character = Msg.Client.WMCharacter;

            // A positive PrisonTime gets no reply from this handler.
            if (character.PrisonTime <= 0)
                new PROTO_NC_PRISON_GET_ACK(PrisonErrorCode.ER_PLEASE_SELECT_CHAR_NAME, character).Send(Msg.Client);
        }
    }
}
