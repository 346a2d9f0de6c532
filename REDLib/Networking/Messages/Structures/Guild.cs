/*
 * Builds the guild messages sent to clients: result codes, chat, the emblem, member events, lists,
 * the guild's own info and notice, event history and war state. GuildFields holds three layouts
 * reused across messages (a member entry, an event list and a notice), and the academy messages
 * reuse them as well. The list replies take their command as a raw ushort header from the caller,
 * so one layout can go out under whichever command is passed. Member names take 20 bytes and guild
 * names 16, each zero-padded or cut to fit.
 */
using System;
using System.Text;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.Guild;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.Guild
{
    using Guild = REDLib.Guild.Guild;

    static class GuildFields
    {
        /// <summary>
        /// Writes a member entry: name, class and grade as one byte each, level at the width of its
        /// own field, map in 12 bytes, and the online flag as one byte. It is shared by the join
        /// and member-list messages here and by the academy's guild-join message.
        /// </summary>
        public static void Member(ProtocolMessage message, GuildMember member)
        {
            message.Write(member.Name, 20);
            message.Write((byte)member.Class);
            message.Write(member.Level);
            message.Write((byte)member.Grade);
            message.Write(member.MapIndx, 12);
            message.Write(member.IsOnline);
        }

        public static void History(ProtocolMessage message, FastList<GuildHistoryEvent> events)
        {
            var list = events.ToArray();
            // The count is one byte. Each event is 25 bytes: a 20-byte name, a type byte and a
            // 4-byte date. An event one day after 1970-01-01 writes 86400.
            message.Write((byte)list.Length);
            foreach (var e in list)
            {
                message.Write(e.CharName, 20);
                message.Write((byte)e.Type);
                message.Write(e.Date);
            }
        }

        /// <summary>
        /// The length goes first as two bytes, then the text padded or cut to exactly that many
        /// bytes. "Hello" with length 8 writes 08 00, the five letters, then three zeros.
        /// </summary>
        public static void Notice(ProtocolMessage message, string notice, ushort length)
        {
            message.Write(length);
            message.Write(notice, length);
        }
    }

    public class PROTO_NC_GUILD_CHAT_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_CHAT_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_CHAT_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_CHAT_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_CHAT_CMD(WMCharacter sender, byte textLength, string text, byte itemLinkDataCount, byte[] itemLinkData) : base(NETCOMMAND.NC_GUILD_CHAT_CMD)
        {
            // The sender's 20-byte name leads the shared chat body.
            WriteChat(sender, textLength, text, itemLinkDataCount, itemLinkData);
        }
    }

    public class PROTO_NC_GUILD_EMBLEM_CHECK_AVAILABILITY_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_EMBLEM_CHECK_AVAILABILITY_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_EMBLEM_CHECK_AVAILABILITY_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_EMBLEM_INFO_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_EMBLEM_INFO_CMD(Guild guild) : base(NETCOMMAND.NC_GUILD_EMBLEM_INFO_CMD)
        {
            // The guild id comes first, then the file and icon numbers of its emblem, each at the
            // width of its own field.
            Write(guild.ID);
            Write(guild.Emblem.FileNo);
            Write(guild.Emblem.IconNo);
        }
    }

    public class PROTO_NC_GUILD_EMBLEM_SAVE_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_EMBLEM_SAVE_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_EMBLEM_SAVE_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_HISTORY_LIST_ACK : ProtocolMessage
    {
        /// <summary>
        /// The command is the header the caller passes, and the body is the shared event list.
        /// </summary>
        public PROTO_NC_GUILD_HISTORY_LIST_ACK(ushort header, FastList<GuildHistoryEvent> events) : base(header)
        {
            GuildFields.History(this, events);
        }
    }

    public class PROTO_NC_GUILD_LIST_ACK : ProtocolMessage
    {
        // The total number of guilds, then this chunk's guilds.
        public PROTO_NC_GUILD_LIST_ACK(ushort header, byte nFirst, FastList<Guild> all, FastList<Guild> chunk) : base(header)
        {
            // nFirst goes out unchanged from the caller, ahead of both counts.
            Write(nFirst);
            // A null full list counts as 0. With 45 guilds in all and a chunk of 10, this writes
            // 45, then 10, then ten entries.
            Write((ushort)(all?.Count ?? 0));
            var guilds = chunk?.ToArray() ?? new Guild[0];
            Write((ushort)guilds.Length);
            foreach (var guild in guilds)
            {
                Write(guild.ID);
                Write(guild.Name, 16);
                // A guild with no master gets 20 zero bytes here.
                Write(guild.Master?.Name, 20);
                Write(guild.Grade);
                // The member count is cut to 16 bits.
                Write((ushort)guild.Members.Count);
            }
        }
    }

    public class PROTO_NC_GUILD_MAKE_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_MAKE_ACK(ushort code, int guildNo, string name, GuildType type, DateTime createDate) : base(NETCOMMAND.NC_GUILD_MAKE_ACK)
        {
            Write(code);
            Write(guildNo);
            Write(name, 16);
            Write((byte)type);
            // The creation date is written as 4-byte seconds since 1970, and earlier dates are
            // written as 0.
            Write(createDate);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_GRADE_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_GRADE_ACK(string memberName, byte grade, ushort code) : base(NETCOMMAND.NC_GUILD_MEMBER_GRADE_ACK)
        {
            Write(memberName, 20);
            // The new grade is one byte between the name and the code.
            Write(grade);
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_GRADE_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_GRADE_CMD(string memberName, byte grade) : base(NETCOMMAND.NC_GUILD_MEMBER_GRADE_CMD)
        {
            Write(memberName, 20);
            Write(grade);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_INVITE_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_INVITE_ACK(string targetName, ushort code) : base(NETCOMMAND.NC_GUILD_MEMBER_INVITE_ACK)
        {
            Write(targetName, 20);
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_JOIN_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_JOIN_CMD(GuildMember member) : base(NETCOMMAND.NC_GUILD_MEMBER_JOIN_CMD)
        {
            // A joining member gets the same entry that the member list uses.
            GuildFields.Member(this, member);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_JOIN_REQ : ProtocolMessage
    {
        // The client sends the guild name back in NC_GUILD_MEMBER_JOIN_ACK.
        public PROTO_NC_GUILD_MEMBER_JOIN_REQ(WMCharacter inviter) : base(NETCOMMAND.NC_GUILD_MEMBER_JOIN_REQ)
        {
            // An inviter with no guild sends 16 zero bytes as the guild name.
            Write(inviter.Guild?.Name, 16);
            Write(inviter.Name, 20);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_LEAVE_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_LEAVE_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_MEMBER_LEAVE_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_LEAVE_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_LEAVE_CMD(string name) : base(NETCOMMAND.NC_GUILD_MEMBER_LEAVE_CMD)
        {
            // A leave notice carries only the member's name.
            Write(name, 20);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_LIST_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_LIST_ACK(Guild guild, int start, int end) : base(NETCOMMAND.NC_GUILD_MEMBER_LIST_ACK)
        {
            var members = guild.Members.ToArray();
            // The count is end - start, or 0 when end is not above start, and in that case the
            // loop writes nothing. With start 20 and end 35 the count is 15, and members 20 to 34
            // follow.
            Write((byte)Math.Max(end - start, 0));
            for (int i = start; i < end; i++)
                GuildFields.Member(this, members[i]);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_LOGOFF_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_LOGOFF_CMD(GuildMember member) : base(NETCOMMAND.NC_GUILD_MEMBER_LOGOFF_CMD)
        {
            Write(member.Name, 20);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_LOGON_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_LOGON_CMD(GuildMember member) : base(NETCOMMAND.NC_GUILD_MEMBER_LOGON_CMD)
        {
            Write(member.Name, 20);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_MAP_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_MAP_CMD(GuildMember member) : base(NETCOMMAND.NC_GUILD_MEMBER_MAP_CMD)
        {
            Write(member.Name, 20);
            // Map and party updates both follow the member's name with one field.
            Write(member.MapIndx, 12);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_PARTY_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_PARTY_CMD(GuildMember member) : base(NETCOMMAND.NC_GUILD_MEMBER_PARTY_CMD)
        {
            Write(member.Name, 20);
            Write(member.IsInParty);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_VANISH_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_VANISH_ACK(string memberName, ushort code) : base(NETCOMMAND.NC_GUILD_MEMBER_VANISH_ACK)
        {
            Write(memberName, 20);
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_MEMBER_VANISH_CMD : ProtocolMessage
    {
        public PROTO_NC_GUILD_MEMBER_VANISH_CMD(string memberName) : base(NETCOMMAND.NC_GUILD_MEMBER_VANISH_CMD)
        {
            Write(memberName, 20);
        }
    }

    public class PROTO_NC_GUILD_MY_GUILD_INFO_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_MY_GUILD_INFO_ACK(ushort code, Guild guild) : base(NETCOMMAND.NC_GUILD_MY_GUILD_INFO_ACK)
        {
            Write(code);
            Write(guild.ID);
            Write(guild.Name, 16);
            Write((byte)guild.Type);
            Write(guild.Grade);
            Write(guild.Money);
            Write(guild.Fame);
            Write(guild.StoneLevel);
            Write(guild.EXP);
            Write(guild.MaxMemberCount);
            // Both dates are 4-byte seconds since 1970. The notice author follows in 20 bytes.
            Write(guild.CreateDate);
            Write(guild.NoticeDate);
            Write(guild.NoticeAuthor, 20);
            // The length is the notice's UTF-8 byte count, so the whole notice goes out with no
            // padding. "Hi é" is 5 bytes, since é takes two, so it writes 05 00 and then those 5
            // bytes. A null notice gives length 0 and no text.
            GuildFields.Notice(this, guild.Notice, (ushort)Encoding.UTF8.GetByteCount(guild.Notice ?? ""));
        }
    }

    public class PROTO_NC_GUILD_MY_GUILD_TOKEN_INFO_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_MY_GUILD_TOKEN_INFO_ACK(ushort code, Guild guild) : base(NETCOMMAND.NC_GUILD_MY_GUILD_TOKEN_INFO_ACK)
        {
            Write(code);
            Write(guild.Tokens);
        }
    }

    public class PROTO_NC_GUILD_NAME_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_NAME_ACK(Guild guild) : base(NETCOMMAND.NC_GUILD_NAME_ACK)
        {
            Write(guild.ID);
            Write(guild.Name, 16);
        }
    }

    public class PROTO_NC_GUILD_NOTIFY_ACK : ProtocolMessage
    {
        public PROTO_NC_GUILD_NOTIFY_ACK(ushort code) : base(NETCOMMAND.NC_GUILD_NOTIFY_ACK)
        {
            Write(code);
        }
    }

    public class PROTO_NC_GUILD_NOTIFY_CMD : ProtocolMessage
    {
        /// <summary>
        /// Here the length comes from the caller. A shorter notice is zero-padded to it and a
        /// longer one is cut, so 10 bytes of text with length 16 add 6 zeros.
        /// </summary>
        public PROTO_NC_GUILD_NOTIFY_CMD(Guild guild, ushort noticeLength) : base(NETCOMMAND.NC_GUILD_NOTIFY_CMD)
        {
            Write(guild.NoticeDate);
            Write(guild.NoticeAuthor, 20);
            GuildFields.Notice(this, guild.Notice, noticeLength);
        }
    }

    public class PROTO_NC_GUILD_WAR_LIST_ACK : ProtocolMessage
    {
        // At most one war: the count (0 or 1), then the enemy and the war's dates.
        public PROTO_NC_GUILD_WAR_LIST_ACK(ushort header, Guild guild) : base(header)
        {
            // With no enemy, the one-byte count of 0 is the whole body.
            Write((byte)(guild.Enemy != null ? 1 : 0));
            if (guild.Enemy == null)
                return;
            // The enemy is identified by this guild's EnemyNo, while the name comes from the enemy
            // guild itself.
            Write(guild.EnemyNo);
            Write(guild.Enemy.Name, 16);
            // The start and end dates are 4-byte seconds since 1970.
            Write(guild.WarStartDate);
            Write(guild.WarEndDate);
        }
    }
}
