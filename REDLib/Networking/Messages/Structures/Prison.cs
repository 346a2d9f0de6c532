/*
 * Builds the prison answer: the error code as a ushort, then the character's prison time.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Prison
{
    public class PROTO_NC_PRISON_GET_ACK : ProtocolMessage
    {
        public PROTO_NC_PRISON_GET_ACK(PrisonErrorCode code, WMCharacter character) : base(NETCOMMAND.NC_PRISON_GET_ACK)
        {
            Write((ushort)code);
            Write(character.PrisonTime);
        }
    }
}
