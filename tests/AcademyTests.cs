/*
 * Exercises guild academy handling through request and acknowledgement exchanges with the server,
 * then checks the effect in the database. Each test brings players online, drives a scenario
 * (joining, chatting, chat bans, graduation into the guild, refused joins, and a ban loaded from
 * storage), and asserts result codes and row values. The private helpers pair one request with its
 * expected acknowledgement and return the 16-bit result code read from it. Rows written directly
 * with SQL stand in for state the server has not created itself.
 */
using System.Threading;
using REDLib.Networking.Messages;
using static REDLib.Networking.Messages.NETCOMMAND;
using Xunit;
using static WorldManagerServer.Tests.GuildTests;

namespace WorldManagerServer.Tests
{
    public class AcademyTests
    {
        /// <summary>
        /// Sends the guild name in a 16-byte field. The acknowledgement must echo that name before
        /// the 16-bit result code, so the reads have to stay in this order.
        /// </summary>
        private static ushort Join(Player student, string guild)
        {
            student.Send(NC_GUILD_ACADEMY_MEMBER_JOIN_REQ, guild, 16);
            var ack = student.Expect(NC_GUILD_ACADEMY_MEMBER_JOIN_ACK);
            Assert.Equal(guild, ack.ReadString(16));
            return ack.ReadUInt16();
        }

        /// <summary>
        /// Sends two single bytes and a 2-byte text field, then returns only the result code of the
        /// chat acknowledgement.
        /// </summary>
        private static ushort Chat(Player student)
        {
            student.Send(NC_GUILD_ACADEMY_CHAT_REQ, (byte)0, (byte)2, "Yo", 2);
            return student.Expect(NC_GUILD_ACADEMY_CHAT_ACK).ReadUInt16();
        }

        /// <summary>
        /// One helper for both directions: the cancel flag picks the cancel request and its
        /// matching acknowledgement; otherwise the plain ban pair is used. The target name goes in
        /// a 20-byte field.
        /// </summary>
        private static ushort Ban(Player master, string name, bool cancel = false)
        {
            master.Send(cancel ? NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_REQ : NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_REQ, name, 20);
            return master.Expect(cancel ? NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_ACK : NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_ACK).ReadUInt16();
        }

        private static string Member(string column, string name) => Row("academy_members", column, name);

        /// <summary>
        /// Creates a guild and its academy directly in the database, so the server has not loaded
        /// it. The academy gets its own member cap; a cap of 0 yields an academy that the refusal
        /// test expects joins to bounce off. Returns the new guild number.
        /// </summary>
        private static long NewGuild(string guild, int maxMembers)
        {
            var no = Q("INSERT INTO guilds (sName, nMaxMembers) VALUES (?, 100) RETURNING nNo", guild);
            Db("INSERT INTO guild_academies (nNo, nMaxMembers) VALUES (?, ?)", no, maxMembers);
            return no;
        }

        [Fact]
        public void StudentJoinsChatsIsBannedAndGraduates()
        {
            var m = Player.Online("AcadM", 20);
            var s = Player.Online("AcadS", 8);
            var guild = "AJob" + Player.Run;
            Assert.Equal(3137, Make(m, guild));
            var no = (int)Q("SELECT nNo FROM guilds WHERE sName = ?", guild);
            // After the join, the student receives its academy, its guild number (0, since it is
            // only a student), and a member list; the master and the zone are notified too.
            Assert.Equal(6024, Join(s, guild));
            var academy = s.Expect(NC_CHAR_GUILD_ACADEMY_CMD);
            // Concatenation turns the int and string into one string, so a guild number of 42
            // named "AJobX" must read back as "42AJobX".
            Assert.Equal(no + guild, academy.ReadInt32() + academy.ReadString(16));
            Assert.Equal(0, s.Expect(NC_CHAR_GUILD_CMD).ReadInt32());
            var list = s.Expect(NC_GUILD_ACADEMY_MEMBER_LIST_ACK);
            Assert.Equal(1 + s.Name, list.ReadByte() + list.ReadString(20));
            Assert.Equal(s.Name, m.Expect(NC_GUILD_ACADEMY_MEMBER_LOGON_CMD).ReadString(20));
            TestServer.Zone0.Expect(NC_LOCAL_GUILD_MEMBER_CHANGE_CMD, s.Name);
            // The stored join level matches the 8 passed to Player.Online for the student.
            Assert.Equal("8", Member("nJoinLevel", s.Name));

            Assert.Equal(6136, Chat(s));
            Assert.Equal(s.Name, s.Expect(NC_GUILD_ACADEMY_CHAT_CMD).ReadString(20));
            m.Send(NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_REQ, s.Name, 20);
            var ban = s.Expect(NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CMD);
            Assert.Equal(m.Name + s.Name, ban.ReadString(20) + ban.ReadString(20));
            // Two adjacent values are accepted, so the check still passes if the stored ban time
            // has already ticked down once before it is read.
            Assert.Contains(Member("nChatBanTime", s.Name), new[] { "1439", "1440" });
            Assert.Equal(6140, Chat(s));
            m.Send(NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_REQ, s.Name, 20);
            var cancel = s.Expect(NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_CMD);
            Assert.Equal(m.Name + s.Name, cancel.ReadString(20) + cancel.ReadString(20));
            Assert.Equal("0", Member("nChatBanTime", s.Name));
            // An acceptance sent with no pending invitation changes nothing: chat still works and
            // no guild_members row appears.
            s.Send(NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_ACK, guild, 16, m.Name, 20, true);
            Assert.Equal(6136, Chat(s));
            Assert.Null(Row("guild_members", "nGrade", s.Name));

            m.Send(NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_REQ, s.Name, 20);
            var invite = m.Expect(NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_ACK);
            Assert.Equal(s.Name + 6016, invite.ReadString(20) + invite.ReadUInt16());
            var req = s.Expect(NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_REQ);
            Assert.Equal(guild + m.Name, req.ReadString(16) + req.ReadString(20));
            s.Send(NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_ACK, guild, 16, m.Name, 20, true);
            var joined = m.Expect(NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_CMD);
            Assert.Equal(m.Name + s.Name, joined.ReadString(20) + joined.ReadString(20));
            Assert.Equal(no, s.Expect(NC_CHAR_GUILD_CMD).ReadInt32());
            // Graduation moves the character out of academy_members into guild_members and records
            // its level at graduation.
            Assert.Null(Member("nGrade", s.Name));
            Assert.Equal("5", Row("guild_members", "nGrade", s.Name));
            Assert.Equal("8", Row("academy_graduates", "nGraduateLevel", s.Name));

            m.Send(NC_GUILD_ACADEMY_GET_GRADUATE_REQ, guild, 16);
            // The graduate list is awaited by its raw command value. The expected string follows
            // the format below: guild name, two bytes, member name, two bytes.
            var graduates = m.Peer.Expect((NETCOMMAND)0xF004);
            Assert.Equal($"{guild}1/1/{s.Name}1/8", $"{graduates.ReadString(16)}{graduates.ReadByte()}/{graduates.ReadByte()}/{graduates.ReadString(20)}{graduates.ReadByte()}/{graduates.ReadByte()}");

            // The ranking is recomputed first, so the list the master asks for next reflects the
            // new guild.
            Db("SELECT nRet FROM usp_GuildAcademy_setRanking()");
            m.Send(NC_GUILD_ACADEMY_GET_RANKING_LIST_REQ, 1);
            var ranking = m.Peer.Expect((NETCOMMAND)0xF003);
            // The first 8 bytes of the ranking reply are skipped; the first entry's rank and name
            // must match what the ranking procedure returns.
            ranking.ReadBytes(8);
            Assert.Equal(1 + Db("SELECT sGuildName FROM usp_GuildAcademy_getRanking(1)"), ranking.ReadInt32() + ranking.ReadString(16));
        }

        [Fact]
        public void JoinIsRefusedForAnUnknownOrFullAcademyAndAfterAVanish()
        {
            var m = Player.Online("AcadJM", 20);
            var s = Player.Online("AcadJS", 5);
            Assert.Equal(6027, Join(s, "ANone" + Player.Run));
            NewGuild("AFull" + Player.Run, 0);
            Assert.Equal(6028, Join(s, "AFull" + Player.Run));
            var guild = "AJn" + Player.Run;
            Assert.Equal(3137, Make(m, guild));
            Assert.Equal(6024, Join(s, guild));
            s.Send(NC_GUILD_ACADEMY_MEMBER_LEAVE_REQ);
            Assert.Equal(6052, s.Expect(NC_GUILD_ACADEMY_MEMBER_LEAVE_ACK).ReadUInt16());
            Assert.Equal("0", Member("nGrade", s.Name));
            m.Send(NC_GUILD_ACADEMY_MEMBER_VANISH_REQ, s.Name, 20);
            var vanish = m.Expect(NC_GUILD_ACADEMY_MEMBER_VANISH_ACK);
            Assert.Equal(s.Name + 6016, vanish.ReadString(20) + vanish.ReadUInt16());
            // After a vanish, the same student is refused with a different code and no academy row
            // is recreated.
            Assert.Equal(12728, Join(s, guild));
            Assert.Null(Member("nGrade", s.Name));
            // The academy's history rows, ordered by index, must hold exactly the types 8 then 10
            // for the join and the later changes.
            Assert.Equal("8,10", Db("SELECT string_agg(h.nType::text, ',' ORDER BY h.nIndex) FROM academy_history h JOIN guilds g ON g.nNo = h.nNo WHERE g.sName = ?", guild));
        }

        [Fact]
        public void ChatBanIsRefusedTwiceReappliedOnLoadAndCountedDown()
        {
            var m = Player.Online("AcadBM", 20);
            var s = Player.Online("AcadBS", 5);
            var guild = "ABn" + Player.Run;
            Assert.Equal(3137, Make(m, guild));
            Assert.Equal(6024, Join(s, guild));
            // A master cannot ban himself, and cancelling a ban on a student who has none is
            // refused.
            Assert.Equal(6071, Ban(m, m.Name));
            Assert.Equal(12718, Ban(m, s.Name, true));
            m.Send(NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_REQ, s.Name, 20);
            Assert.Equal(6070, Ban(m, s.Name));

            // A student stored with one minute of ban in a guild the server has not loaded yet.
            var master = Player.Online("AcadBO", 20);
            var t = Player.Online("AcadBT");
            t.Logout();
            var stored = "ABs" + Player.Run;
            var no = NewGuild(stored, 60);
            // The master is written in as a guild member, and the student is written in as an
            // academy member with 1 left in nChatBanTime. The relogin that follows makes the
            // server load this stored guild.
            Db("INSERT INTO guild_members (nCharNo, nNo, nGrade) SELECT nCharNo, ?, 7 FROM characters WHERE sID = ?", no, master.Name);
            Db("INSERT INTO academy_members (nCharNo, nNo, nGrade, nJoinLevel, nChatBanTime) SELECT nCharNo, ?, 0, 1, 1 FROM characters WHERE sID = ?", no, t.Name);
            t.Relogin();
            t.Send(NC_GUILD_ACADEMY_MY_GUILD_ACADEMY_INFO_REQ);
            var info = t.Expect(NC_GUILD_ACADEMY_MY_GUILD_ACADEMY_INFO_ACK);
            Assert.Equal(6584 + stored + master.Name, info.ReadUInt16() + info.ReadString(16) + info.ReadString(20));
            Assert.Equal(6140, Chat(t));
            ushort code = 0;
            // Polls once a second, up to 70 times. The assignment inside the condition records
            // each chat result, and the loop stops as soon as the result is no longer the banned
            // code.
            for (int i = 0; i < 70 && (code = Chat(t)) == 6140; i++)
                Thread.Sleep(1000);
            Assert.Equal(6136, code);
            Assert.Equal("0", Member("nChatBanTime", t.Name));
        }
    }
}
