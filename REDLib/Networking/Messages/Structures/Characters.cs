/*
 * Tells a client which guild a character belongs to, either directly or through a guild academy,
 * as an id and a 16-byte name.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Characters
{
    public class PROTO_NC_CHAR_GUILD_CMD : ProtocolMessage
    {
        // An academy member has no guild of its own here: 0 and an empty name.
        public PROTO_NC_CHAR_GUILD_CMD(WMCharacter character) : base(NETCOMMAND.NC_CHAR_GUILD_CMD)
        {
            Write(character.Guild?.ID ?? 0);
            Write(character.Guild?.Name, 16);
        }
    }

    public class PROTO_NC_CHAR_GUILD_ACADEMY_CMD : ProtocolMessage
    {
        public PROTO_NC_CHAR_GUILD_ACADEMY_CMD(WMCharacter character) : base(NETCOMMAND.NC_CHAR_GUILD_ACADEMY_CMD)
        {
            // Only an academy member gets its academy's guild. Anyone else, or a member whose
            // academy is null, gets 0 and 16 zero bytes.
            var guild = character.IsAcademyMember ? character.GuildAcademy?.Guild : null;
            Write(guild?.ID ?? 0);
            Write(guild?.Name, 16);
        }
    }
}
