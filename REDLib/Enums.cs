/*
 * Small enums shared across the library; their byte and ushort underlying types fix the size each
 * value takes.
 */
namespace REDLib
{
    public enum LogoutType : byte
    {
    }

    public enum PrisonErrorCode : ushort
    {
        ER_PLEASE_SELECT_CHAR_NAME = 1,
    }

    /// <summary>
    /// Commands of the messages whose header the sender chooses; the NC_ ones equal their NETCOMMAND.
    /// </summary>
    public enum GenericHeader : ushort
    {
        /// <summary>
        /// Defined from NETCOMMAND, so a header and its command cannot drift apart.
        /// </summary>
        NC_GUILD_HISTORY_LIST_ACK = Networking.Messages.NETCOMMAND.NC_GUILD_HISTORY_LIST_ACK,
        NC_GUILD_ACADEMY_HISTORY_LIST_ACK = Networking.Messages.NETCOMMAND.NC_GUILD_ACADEMY_HISTORY_LIST_ACK,
        NC_GUILD_LIST_ACK = Networking.Messages.NETCOMMAND.NC_GUILD_LIST_ACK,
        /// <summary>
        /// The EXT_PROTO_ values sit in a block of their own, consecutive from 0xF001.
        /// </summary>
        EXT_PROTO_NC_GUILD_LIST_ACK = 0xF001,
        EXT_PROTO_NC_GUILD_ACADEMY_LIST_ACK = 0xF002,
        EXT_PROTO_NC_GUILD_ACADEMY_GET_RANKING_LIST_ACK = 0xF003,
        EXT_PROTO_NC_GUILD_ACADEMY_GET_GRADUATE_ACK = 0xF004,
        EXT_PROTO_NC_GUILD_WAR_LIST_ACK = 0xF005,
    }

    public enum GenericLimits
    {
        MAX_GUILD_COUNT_IN_MESSAGE = 348,
    }
}
