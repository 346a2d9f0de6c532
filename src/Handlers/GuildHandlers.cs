/*
 * Decodes client guild messages and routes them to GuildLogic for changes and to GuildService for
 * names, lists and history, with the sender's character as the actor. The token-info and
 * my-guild-info requests reply directly, and only when the character has a Guild. The other
 * handlers forward without a guild check. Notices and chat are read from length-prefixed layouts.
 */
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Guild;
using WorldManagerServer.Logic;
using WorldManagerServer.Services;

namespace WorldManagerServer.Handlers
{
    public static class GuildHandlers
    {
        [MessageHandler(NETCOMMAND.NC_GUILD_MAKE_REQ)]
        public static void NC_GUILD_MAKE_REQ(NetworkMessage msg)
        {
            // The name is 16 bytes and the password 12 bytes, read in this fixed order before the
            // type byte.
            var Name = msg.ReadString(16);
            var Password = msg.ReadString(12);
            // Only the type byte is read here; any bytes after it are left unread.
            var Type = msg.ReadByte();

            GuildLogic.Create(msg.Client.WMCharacter, Name, Password, Type);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_NAME_REQ)]
        public static void NC_GUILD_NAME_REQ(NetworkMessage msg)
        {
            // The guild id is read as a 32-bit integer, and the name reply goes back to the
            // requesting character.
            var Id = msg.ReadInt32();

            GuildService.SendName(Id, msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_EMBLEM_CHECK_AVAILABILITY_REQ)]
        public static void NC_GUILD_EMBLEM_CHECK_AVAILABILITY_REQ(NetworkMessage msg)
        {
            GuildLogic.CheckEmblemAvailability(msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_EMBLEM_SAVE_REQ)]
        public static void NC_GUILD_EMBLEM_SAVE_REQ(NetworkMessage msg)
        {
            // The file and icon numbers are one byte each, so each ranges from 0 to 255.
            var FileNo = msg.ReadByte();
            var IconNo = msg.ReadByte();

            GuildLogic.SaveEmblem(msg.Client.WMCharacter, FileNo, IconNo);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_MY_GUILD_TOKEN_INFO_REQ)]
        public static void NC_GUILD_MY_GUILD_TOKEN_INFO_REQ(NetworkMessage msg)
        {
            // Without a Guild the request is ignored, and no error reply is sent.
            if (msg.Client.WMCharacter.Guild == null)
                return;

            // The token-info and my-guild-info replies are both built from the same first argument
            // and the character's Guild object.
            new PROTO_NC_GUILD_MY_GUILD_TOKEN_INFO_ACK(3137, msg.Client.WMCharacter.Guild).Send(msg.Client);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_MY_GUILD_INFO_REQ)]
        public static void NC_GUILD_MY_GUILD_INFO_REQ(NetworkMessage msg)
        {
            if (msg.Client.WMCharacter.Guild == null)
                return;

            new PROTO_NC_GUILD_MY_GUILD_INFO_ACK(3137, msg.Client.WMCharacter.Guild).Send(msg.Client);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_MEMBER_INVITE_REQ)]
        public static void NC_GUILD_MEMBER_INVITE_REQ(NetworkMessage msg)
        {
            var MemberName = msg.ReadString(20);

            GuildLogic.Invite(msg.Client.WMCharacter, MemberName);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_MEMBER_JOIN_ACK)]
        public static void NC_GUILD_MEMBER_JOIN_ACK(NetworkMessage msg)
        {
            // The guild name identifies which invitation is being answered, and Allow carries the
            // accept or refuse choice.
            var GuildName = msg.ReadString(16);
            var Allow     = msg.ReadBoolean();

            GuildLogic.Join(msg.Client.WMCharacter, GuildName, Allow);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_HISTORY_LIST_REQ)]
        public static void NC_GUILD_HISTORY_LIST_REQ(NetworkMessage msg)
        {
            // No guild check is made here, unlike the info requests, so SendHistory receives the
            // Guild as it stands.
            GuildService.SendHistory(msg.Client.WMCharacter.Guild, msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_NOTIFY_REQ)]
        public static void NC_GUILD_NOTIFY_REQ(NetworkMessage msg)
        {
            // The 16-bit length prefix gives the exact number of notice bytes to read. Both the
            // length and the text are forwarded.
            var Length = msg.ReadUInt16();

            var Notice = msg.ReadString(Length);

            GuildLogic.ChangeNotice(msg.Client.WMCharacter, Length, Notice);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_CHAT_REQ)]
        public static void NC_GUILD_CHAT_REQ(NetworkMessage msg)
        {
            var DataLength = msg.ReadByte();
            var TextLength = msg.ReadByte();

            var Text = msg.ReadString(TextLength);

            // Any nonzero DataLength makes the handler take all remaining bytes as Data, whatever
            // their count. Zero yields an empty array.
            var Data = DataLength > 0 ? msg.ReadBytes(msg.RemainingBytes) : new byte[0];

            GuildLogic.Chat(msg.Client.WMCharacter, DataLength, TextLength, Text, Data);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_LIST_REQ)]
        public static void NC_GUILD_LIST_REQ(NetworkMessage msg)
        {
            GuildService.SendGuilds(msg.Client.WMCharacter);
        }
        
        [MessageHandler(NETCOMMAND.NC_GUILD_MEMBER_GRADE_REQ)]
        public static void NC_GUILD_MEMBER_GRADE_REQ(NetworkMessage msg)
        {
            // Grade is a single byte read after the 20-byte member name.
            var Name = msg.ReadString(20);
            var Grade = msg.ReadByte();

            GuildLogic.ChangeMemberGrade(msg.Client.WMCharacter, Name, Grade);
        }
        
        [MessageHandler(NETCOMMAND.NC_GUILD_MEMBER_LEAVE_REQ)]
        public static void NC_GUILD_MEMBER_LEAVE_REQ(NetworkMessage msg)
        {
            // Leaving carries no payload and acts only on the sender's character.
            GuildLogic.Leave(msg.Client.WMCharacter);
        }
        
        [MessageHandler(NETCOMMAND.NC_GUILD_MEMBER_VANISH_REQ)]
        public static void NC_GUILD_MEMBER_VANISH_REQ(NetworkMessage msg)
        {
            var Name = msg.ReadString(20);

            // The member to remove is named in the message, and the sender is passed as the one
            // acting.
            GuildLogic.Ban(msg.Client.WMCharacter, Name);
        }
    }
}
