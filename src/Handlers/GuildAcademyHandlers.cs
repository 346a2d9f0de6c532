/*
 * Decodes client guild-academy messages and passes each to GuildLogic for changes or to
 * GuildService for list and lookup replies, with the sender's character as the actor. The info,
 * member-list and history requests stop silently when the character's GuildNo is zero or less. The
 * other handlers forward without that check. Academy names are read as 16-byte fields and
 * character names as 20-byte fields.
 */
using WorldManagerServer.Logic;
using WorldManagerServer.Services;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.GuildAcademy;

namespace WorldManagerServer.Handlers
{
    public static class GuildAcademyHandlers
    {
        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MY_GUILD_ACADEMY_INFO_REQ)]
        public static void NC_GUILD_ACADEMY_MY_GUILD_ACADEMY_INFO_REQ(NetworkMessage msg)
        {
            // A character without a positive guild number gets no reply at all, not an error
            // message.
            if (msg.Client.WMCharacter.GuildNo <= 0)
                return;

            // The first argument is passed through unchanged, and the character's GuildAcademy
            // supplies the rest of the reply.
            new PROTO_NC_GUILD_ACADEMY_MY_GUILD_ACADEMY_INFO_ACK(6584, msg.Client.WMCharacter.GuildAcademy).Send(msg.Client);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_LIST_REQ)]
        public static void NC_GUILD_ACADEMY_MEMBER_LIST_REQ(NetworkMessage msg)
        {
            if (msg.Client.WMCharacter.GuildNo <= 0)
                return;

            GuildService.SendAcademyMembers(msg.Client.WMCharacter.GuildAcademy, msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_HISTORY_LIST_REQ)]
        public static void NC_GUILD_ACADEMY_HISTORY_LIST_REQ(NetworkMessage msg)
        {
            if (msg.Client.WMCharacter.GuildNo <= 0)
                return;

            GuildService.SendHistory(msg.Client.WMCharacter.GuildAcademy, msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_NOTIFY_REQ)]
        public static void NC_GUILD_ACADEMY_NOTIFY_REQ(NetworkMessage msg)
        {
            // The notice is length-prefixed: a 16-bit length, then exactly that many bytes of
            // text. The length is also forwarded alongside the text.
            var Length = msg.ReadUInt16();
            var Notice = msg.ReadString(Length);

            GuildLogic.ChangeAcademyNotice(msg.Client.WMCharacter, Length, Notice);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_CHAT_REQ)]
        public static void NC_GUILD_ACADEMY_CHAT_REQ(NetworkMessage msg)
        {
            // The chat layout is a data-length byte, then a text-length byte, then the text, then
            // optional extra data.
            var DataLength = msg.ReadByte();
            var TextLength = msg.ReadByte();
            var Text = msg.ReadString(TextLength);
            // For example, DataLength 3 and TextLength 5 reads 5 text bytes and then everything
            // still left in the message as Data, not just 3 bytes. DataLength 0 yields an empty
            // array.
            var Data = DataLength > 0 ? msg.ReadBytes(msg.RemainingBytes) : new byte[0];

            GuildLogic.AcademyChat(msg.Client.WMCharacter, DataLength, TextLength, Text, Data);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_JOIN_REQ)]
        public static void NC_GUILD_ACADEMY_MEMBER_JOIN_REQ(NetworkMessage msg)
        {
            var AcademyName = msg.ReadString(16);

            GuildLogic.JoinAcademy(msg.Client.WMCharacter, AcademyName);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_LIST_REQ)]
        public static void NC_GUILD_ACADEMY_LIST_REQ(NetworkMessage msg)
        {
            GuildService.SendGuildAcademies(msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_GET_RANKING_LIST_REQ)]
        public static void NC_GUILD_ACADEMY_GET_RANKING_LIST_REQ(NetworkMessage msg)
        {
            // The start index is a 32-bit value passed to SendRanking unchanged.
            var StartIndex = msg.ReadInt32();

            GuildService.SendRanking(msg.Client.WMCharacter, StartIndex);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_GET_GRADUATE_REQ)]
        public static void NC_GUILD_ACADEMY_GET_GRADUATE_REQ(NetworkMessage msg)
        {
            // Graduates are looked up by the academy name read from the message, not by the
            // sender's own academy.
            var AcademyName = msg.ReadString(16);

            GuildService.SendGraduates(AcademyName, msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_LEAVE_REQ)]
        public static void NC_GUILD_ACADEMY_MEMBER_LEAVE_REQ(NetworkMessage msg)
        {
            GuildLogic.LeaveAcademy(msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_VANISH_REQ)]
        public static void NC_GUILD_ACADEMY_MEMBER_VANISH_REQ(NetworkMessage msg)
        {
            var MemberName = msg.ReadString(20);

            // The target member is named in the message, and the sender is passed as the one
            // acting.
            GuildLogic.BanFromAcademy(msg.Client.WMCharacter, MemberName);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_SET_MASTER_REQ)]
        public static void NC_GUILD_ACADEMY_SET_MASTER_REQ(NetworkMessage msg)
        {
            var Master = msg.ReadString(20);

            GuildLogic.SetAcademyMaster(msg.Client.WMCharacter, Master);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_REQ)]
        public static void NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_REQ(NetworkMessage msg)
        {
            var MemberName = msg.ReadString(20);

            GuildLogic.InviteAcademyMember(msg.Client.WMCharacter, MemberName);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_ACK)]
        public static void NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_ACK(NetworkMessage msg)
        {
            // Field order is fixed: a 16-byte academy name, then a 20-byte member name, then the
            // allow flag.
            var AcademyName = msg.ReadString(16);
            var MemberName  = msg.ReadString(20);
            var Allow       = msg.ReadBoolean();

            // Both acceptance and refusal are forwarded, and Graduate receives the flag.
            GuildLogic.Graduate(msg.Client.WMCharacter, AcademyName, MemberName, Allow);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_REQ)]
        public static void NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_REQ(NetworkMessage msg)
        {
            var Name = msg.ReadString(20);

            // The chat ban and its cancel share the same layout, a single 20-byte name.
            GuildLogic.BanAcademyChat(msg.Client.WMCharacter, Name);
        }

        [MessageHandler(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_REQ)]
        public static void NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_REQ(NetworkMessage msg)
        {
            var Name = msg.ReadString(20);

            GuildLogic.CancelAcademyChatBan(msg.Client.WMCharacter, Name);
        }
    }
}
