/*
 * Builds the guild-academy messages, which parallel the guild ones: chat and chat bans, member
 * events, lists and rankings, graduates, the academy's own info and notice, and master changes.
 * AcademyFields holds the academy member entry and the summary that the academy list and the info
 * reply share. The event list, guild-member entries and the notice layout come from GuildFields in
 * the guild namespace, so a change there also changes these messages. As with guilds, the list
 * replies take their command as a raw header from the caller, and names are fixed 20-byte fields
 * with guild names in 16.
 */
using System;
using System.Text;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.Guild;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Guild;

namespace REDLib.Networking.Messages.Structures.GuildAcademy
{
    using Guild = REDLib.Guild.Guild;
    using GuildAcademy = REDLib.Guild.GuildAcademy;

    static class AcademyFields
    {
        /// <summary>
        /// The entry follows the field order of GuildFields.Member but reads from
        /// GuildAcademyMember, so a change to one layout does not carry over to the other.
        /// </summary>
        public static void Member(ProtocolMessage message, GuildAcademyMember member)
        {
            message.Write(member.Name, 20);
            message.Write((byte)member.Class);
            message.Write(member.Level);
            message.Write((byte)member.Grade);
            message.Write(member.MapIndx, 12);
            message.Write(member.IsOnline);
        }

        public static void Summary(ProtocolMessage message, GuildAcademy academy)
        {
            // An academy with no guild or no master gets zero bytes for that name.
            message.Write(academy.Guild?.Name, 16);
            message.Write(academy.Master?.Name, 20);
            // The member count is cut to 16 bits. The maximum members, rank and points follow,
            // each at the width of its own field.
            message.Write((ushort)academy.Members.Count);
            message.Write(academy.MaxMembers);
            message.Write(academy.Rank);
            message.Write(academy.Points);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_CHAT_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_CHAT_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_CHAT_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_CHAT_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_CHAT_CMD(WMCharacter sender, byte textLength, string text, byte itemLinkDataCount, byte[] itemLinkData) : base(NETCOMMAND.NC_GUILD_ACADEMY_CHAT_CMD)
        {
            // The sender's 20-byte name leads the shared chat body.
            WriteChat(sender, textLength, text, itemLinkDataCount, itemLinkData);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_GET_GRADUATE_ACK : ProtocolMessage
    {
        /// <summary>
        /// The academy and the graduate list must be non-null, since both are read without a check.
        /// </summary>
        public PROTO_NC_GUILD_ACADEMY_GET_GRADUATE_ACK(ushort header, GuildAcademy academy, byte nFirst, FastList<GuildAcademyMember> graduates) : base(header)
        {
            Write(academy.Guild?.Name, 16);
            // nFirst from the caller comes before the one-byte graduate count.
            Write(nFirst);
            var list = graduates.ToArray();
            Write((byte)list.Length);
            foreach (var member in list)
            {
                // Each graduate entry holds the name, a class byte, the level at graduation and
                // the graduation date as seconds since 1970.
                Write(member.Name, 20);
                Write((byte)member.Class);
                Write(member.GraduateLevel);
                Write(member.GraduateDate);
            }
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_GET_RANKING_LIST_ACK : ProtocolMessage
    {
        // Ranking entries hold only rank, guild name, master name and points.
        public PROTO_NC_GUILD_ACADEMY_GET_RANKING_LIST_ACK(ushort header, byte nFirst, DateTime lastAggregation, FastList<GuildAcademy> all, FastList<GuildAcademy> chunk) : base(header)
        {
            Write(nFirst);
            // The last aggregation time is 4-byte seconds since 1970.
            Write(lastAggregation);
            // Both lists must be non-null, because all.Count and chunk.ToArray are called
            // directly. The total is 16 bits and the chunk count is one byte.
            Write((ushort)all.Count);
            var list = chunk.ToArray();
            Write((byte)list.Length);
            foreach (var academy in list)
            {
                // Rank leads each entry, and a missing guild or master leaves its name as zeros.
                Write(academy.Rank);
                Write(academy.Guild?.Name, 16);
                Write(academy.Master?.Name, 20);
                Write(academy.Points);
            }
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_HISTORY_LIST_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_HISTORY_LIST_ACK(ushort header, FastList<GuildHistoryEvent> events) : base(header)
        {
            // This is the same event-list layout as the guild's own history reply.
            GuildFields.History(this, events);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_LIST_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_LIST_ACK(ushort header, byte nFirst, FastList<GuildAcademy> all, FastList<GuildAcademy> chunk) : base(header)
        {
            Write(nFirst);
            // With 30 academies in all and a chunk of 10, this writes 1E 00, then 0A, then ten
            // summaries.
            Write((ushort)all.Count);
            var list = chunk.ToArray();
            Write((byte)list.Length);
            foreach (var academy in list)
                AcademyFields.Summary(this, academy);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_CMD(string byName, string memberName) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_CMD)
        {
            // byName comes first and memberName second, and the cancel message keeps the same
            // order.
            Write(byName, 20);
            Write(memberName, 20);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CMD(string byName, string memberName) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CMD)
        {
            Write(byName, 20);
            Write(memberName, 20);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_ACK(string memberName, ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_ACK)
        {
            Write(memberName, 20);
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_CMD(string guildMemberName, GuildMember member) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_CMD)
        {
            // The 20-byte name is followed by a full guild member entry, built from a GuildMember
            // and not an academy member.
            Write(guildMemberName, 20);
            GuildFields.Member(this, member);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_REQ : ProtocolMessage
    {
        // The client sends both names back in NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_ACK.
        public PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_REQ(Guild guild, GuildMember inviter) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_REQ)
        {
            // The guild name takes 16 bytes and the inviter's name 20.
            Write(guild.Name, 16);
            Write(inviter.Name, 20);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_ACK(string academyName, ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_JOIN_ACK)
        {
            // The academy name is given the 16-byte width of a guild name.
            Write(academyName, 16);
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_CMD(GuildAcademyMember member) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_JOIN_CMD)
        {
            // A joining academy member gets the same entry that the academy member list uses.
            AcademyFields.Member(this, member);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_LEAVE_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_LEAVE_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_LEAVE_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_LEAVE_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_LEAVE_CMD(string name) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_LEAVE_CMD)
        {
            Write(name, 20);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_LIST_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_LIST_ACK(GuildAcademy academy, int start, int end) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_LIST_ACK)
        {
            var members = academy.Members.ToArray();
            // The range rule is the guild list's: the count is end - start or 0, and members start
            // to end-1 follow.
            Write((byte)Math.Max(end - start, 0));
            for (int i = start; i < end; i++)
                AcademyFields.Member(this, members[i]);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_LOGOFF_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_LOGOFF_CMD(GuildAcademyMember member) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_LOGOFF_CMD)
        {
            // Logon and logoff notices carry only the member's name.
            Write(member.Name, 20);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_LOGON_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_LOGON_CMD(GuildAcademyMember member) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_LOGON_CMD)
        {
            Write(member.Name, 20);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_MAP_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_MAP_CMD(GuildAcademyMember member) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_MAP_CMD)
        {
            Write(member.Name, 20);
            Write(member.MapIndx, 12);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_PARTY_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_PARTY_CMD(GuildAcademyMember member) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_PARTY_CMD)
        {
            Write(member.Name, 20);
            // The party flag is one byte after the name.
            Write(member.IsInParty);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_VANISH_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_VANISH_ACK(string memberName, ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_VANISH_ACK)
        {
            Write(memberName, 20);
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MEMBER_VANISH_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MEMBER_VANISH_CMD(string memberName) : base(NETCOMMAND.NC_GUILD_ACADEMY_MEMBER_VANISH_CMD)
        {
            Write(memberName, 20);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_MY_GUILD_ACADEMY_INFO_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_MY_GUILD_ACADEMY_INFO_ACK(ushort code, GuildAcademy academy) : base(NETCOMMAND.NC_GUILD_ACADEMY_MY_GUILD_ACADEMY_INFO_ACK)
        {
            Write(code);
            // The summary follows the code. Unlike the guild info reply, no notice author is
            // written.
            AcademyFields.Summary(this, academy);
            Write(academy.BuffEndDate);
            Write(academy.NoticeDate);
            // The whole notice goes out, sized by its UTF-8 byte count, and a null notice gives
            // length 0.
            GuildFields.Notice(this, academy.Notice, (ushort)Encoding.UTF8.GetByteCount(academy.Notice ?? ""));
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_NOTIFY_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_NOTIFY_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_NOTIFY_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_NOTIFY_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_NOTIFY_CMD(GuildAcademy academy, ushort noticeLength) : base(NETCOMMAND.NC_GUILD_ACADEMY_NOTIFY_CMD)
        {
            Write(academy.NoticeDate);
            // The length comes from the caller, so the notice is padded or cut to it, and only a
            // date precedes it.
            GuildFields.Notice(this, academy.Notice, noticeLength);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_SET_MASTER_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_SET_MASTER_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_ACADEMY_SET_MASTER_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_SET_MASTER_BY_LEAVE_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_SET_MASTER_BY_LEAVE_CMD(string oldMasterName, string newMasterName) : base(NETCOMMAND.NC_GUILD_ACADEMY_SET_MASTER_BY_LEAVE_CMD)
        {
            // The master who left comes first, then the new master.
            Write(oldMasterName, 20);
            Write(newMasterName, 20);
        }
    }

    public class PROTO_NC_GUILD_ACADEMY_SET_MASTER_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_ACADEMY_SET_MASTER_CMD(string masterName) : base(NETCOMMAND.NC_GUILD_ACADEMY_SET_MASTER_CMD)
        {
            // The new master's name is the whole body.
            Write(masterName, 20);
        }
    }
}
