/*
 * Drives one guild through its whole life over the wire and checks each step twice: in the
 * messages that players and zone 0 receive, and in the guild tables of the database. Make and
 * InviteAndJoin hold the request/answer handshakes. Q, Db, Row and Grade read single values back
 * by guild number or character name. The main test is one ordered story, so later steps depend on
 * earlier ones. The history and notice checks count on the make, join, grade change and leave that
 * came before them. The other two tests cover the refusal codes of making and vanishing, and the
 * notices on log off and log on.
 */
using System;
using REDLib.Networking.Messages;
using static REDLib.Networking.Messages.NETCOMMAND;
using Xunit;

namespace WorldManagerServer.Tests
{
    public class GuildTests
    {
        /// <summary>
        /// Converts the first column of the scalar query to long, so count(*) results and guild
        /// numbers compare as long whatever integer type the database returns.
        /// </summary>
        internal static long Q(string sql, params object[] values) => Convert.ToInt64(TestServer.Scalar(sql, values));

        /// <summary>
        /// The guild name is written padded to 16 bytes and "pw" padded to 12, then a zero byte;
        /// the first ushort of the ack is returned so each test can compare it with the code it
        /// expects.
        /// </summary>
        internal static ushort Make(Player maker, string guild)
        {
            maker.Send(NC_GUILD_MAKE_REQ, guild, 16, "pw", 12, (byte)0);
            return maker.Expect(NC_GUILD_MAKE_ACK).ReadUInt16();
        }

        /// <summary>
        /// After the invite, the member gets a join request carrying the guild name (16 bytes) and
        /// the master's name (20), and accepts with true; the caller must still take the join, list
        /// and logon messages that follow.
        /// </summary>
        private static void InviteAndJoin(Player master, Player member, string guild)
        {
            master.Send(NC_GUILD_MEMBER_INVITE_REQ, member.Name, 20);
            var invite = master.Expect(NC_GUILD_MEMBER_INVITE_ACK);
            // Two fields are joined into one string so a single assert checks both; operands run
            // left to right, so the reads keep wire order, e.g. "GuildB…" plus 3137.
            Assert.Equal(member.Name + 3137, invite.ReadString(20) + invite.ReadUInt16());
            var req = member.Expect(NC_GUILD_MEMBER_JOIN_REQ);
            Assert.Equal(guild + master.Name, req.ReadString(16) + req.ReadString(20));
            member.Send(NC_GUILD_MEMBER_JOIN_ACK, guild, 16, true);
        }

        internal static string Db(string sql, params object[] values) => TestServer.Scalar(sql, values)?.ToString();

        /// <summary>
        /// Table and column are put into the SQL text while the name is a bound parameter; with no
        /// matching member row the result is null, which is how the leave at the end is checked.
        /// </summary>
        internal static string Row(string table, string column, string name) => Db($"SELECT m.{column} FROM {table} m JOIN characters c ON c.nCharNo = m.nCharNo WHERE c.sID = ?", name);

        private static string Grade(string name) => Row("guild_members", "nGrade", name);

        [Fact]
        public void GuildIsMadeJoinedRunAndLeft()
        {
            var a = Player.Online("GuildA", 20);
            var b = Player.Online("GuildB", 7);
            var guild = "GJob" + Player.Run;
            Assert.Equal(3137, Make(a, guild));
            // The guild number is read once here and compared later with the NC_CHAR_GUILD_CMD
            // payload and the history rows.
            var no = (int)Q("SELECT nNo FROM guilds WHERE sName = ?", guild);
            // Making the guild has zone 0 told to take 50000000 from the maker, keyed by the
            // maker's name.
            Assert.Equal(50000000L, TestServer.Zone0.Expect(NC_LOCAL_CHAR_SUB_MONEY_CMD, a.Name).ReadInt64());
            TestServer.Zone0.Expect(NC_LOCAL_GUILD_MEMBER_CHANGE_CMD, a.Name);
            Assert.Equal(a.Name, a.Expect(NC_GUILD_MEMBER_JOIN_CMD).ReadString(20));

            InviteAndJoin(a, b, guild);
            var join = a.Expect(NC_GUILD_MEMBER_JOIN_CMD);
            // The master sees the new member's name and three bytes, expected as 1, 7 and 6; the 6
            // matches the grade stored for b on the next line.
            Assert.Equal(b.Name + "1/7/6", join.ReadString(20) + $"{join.ReadByte()}/{join.ReadByte()}/{join.ReadByte()}");
            Assert.Equal("6", Grade(b.Name));
            var charGuild = b.Expect(NC_CHAR_GUILD_CMD);
            Assert.Equal(no + guild, charGuild.ReadInt32() + charGuild.ReadString(16));
            var list = b.Expect(NC_GUILD_MEMBER_LIST_ACK);
            Assert.Equal(2, list.ReadByte());
            Assert.Equal(a.Name, list.ReadString(20));
            // Skips the 16 bytes that follow the master's name in its list entry, so the next 20
            // bytes are b's name; if the entry layout changes, this offset must change with it.
            list.ReadBytes(16);
            Assert.Equal(b.Name, list.ReadString(20));
            Assert.Equal(b.Name, a.Expect(NC_GUILD_MEMBER_LOGON_CMD).ReadString(20));
            TestServer.Zone0.Expect(NC_LOCAL_GUILD_MEMBER_CHANGE_CMD, b.Name);

            a.Send(NC_GUILD_MEMBER_GRADE_REQ, b.Name, 20, (byte)2);
            var grade = a.Expect(NC_GUILD_MEMBER_GRADE_ACK);
            Assert.Equal(b.Name + 2, grade.ReadString(20) + grade.ReadByte());
            Assert.Equal(3137, grade.ReadUInt16());
            Assert.Equal("2", Grade(b.Name));

            // The notice goes as a ushort length 5 and then "Hello" padded to 5 bytes; b's copy
            // starts with an int that is skipped before the author, length and text.
            a.Send(NC_GUILD_NOTIFY_REQ, (ushort)5, "Hello", 5);
            Assert.Equal(3137, a.Expect(NC_GUILD_NOTIFY_ACK).ReadUInt16());
            var notice = b.Expect(NC_GUILD_NOTIFY_CMD);
            notice.ReadInt32();
            Assert.Equal(a.Name + 5 + "Hello", notice.ReadString(20) + notice.ReadUInt16() + notice.ReadString(5));
            Assert.Equal("Hello", Db("SELECT sNotice FROM guilds WHERE nNo = ?", no));

            b.Send(NC_GUILD_CHAT_REQ, (byte)0, (byte)2, "Hi", 2);
            // Guild chat answers 3371, not the 3137 of the other acks; the refusal test shows 3372
            // for a sender who is not a member.
            Assert.Equal(3371, b.Expect(NC_GUILD_CHAT_ACK).ReadUInt16());
            var chat = a.Expect(NC_GUILD_CHAT_CMD);
            Assert.Equal(b.Name + 2 + "Hi", chat.ReadString(20) + chat.ReadByte() + chat.ReadString(2));

            a.Send(NC_GUILD_LIST_REQ);
            // The guild list comes in pages under command 0xF001, each with a byte, the total and
            // the count on that page; pages are read until the counts add up to the total. With a
            // total of 45 in pages of 20, 20 and 5, the loop runs three times.
            int seen = 0, total;
            string mine = null;
            do
            {
                var page = a.Peer.Expect((NETCOMMAND)0xF001);
                page.ReadByte();
                total = page.ReadUInt16();
                int count = page.ReadUInt16();
                for (seen += count; count-- > 0;)
                {
                    var (id, entry) = (page.ReadInt32(), page.ReadString(16) + page.ReadString(20) + page.ReadByte() + "/" + page.ReadUInt16());
                    // Keeps only this guild's entry, found by number, as name, master, byte and
                    // ushort, e.g. guild + a.Name + "0/2".
                    mine = id == no ? entry : mine;
                }
            } while (seen < total);
            Assert.Equal(guild + a.Name + "0/2", mine);
            // A second list request from the same player gets no page within the default half
            // second.
            a.Send(NC_GUILD_LIST_REQ);
            a.Peer.ExpectNone((NETCOMMAND)0xF001);

            a.Send(NC_GUILD_HISTORY_LIST_REQ);
            var history = a.Expect(NC_GUILD_HISTORY_LIST_ACK);
            // Three history entries come newest first; their types follow the order of events: 0
            // at make, 1 at join, 4 at grade change; the leave below adds 2.
            Assert.Equal(3, history.ReadByte());
            foreach (var (name, type) in new[] { (b.Name, 4), (b.Name, 1), (a.Name, 0) })
            {
                Assert.Equal(name + type, history.ReadString(20) + history.ReadByte());
                // The int after each name and type is skipped unchecked.
                history.ReadInt32();
            }

            b.Send(NC_GUILD_MEMBER_LEAVE_REQ);
            Assert.Equal(3137, b.Expect(NC_GUILD_MEMBER_LEAVE_ACK).ReadUInt16());
            Assert.Equal(b.Name, a.Expect(NC_GUILD_MEMBER_LEAVE_CMD).ReadString(20));
            TestServer.Zone0.Expect(NC_LOCAL_GUILD_MEMBER_CHANGE_CMD, b.Name);
            // Leaving removes b's guild_members row, so the grade lookup finds nothing.
            Assert.Null(Grade(b.Name));
            // History types in nIndex order, with the leave's 2 last.
            Assert.Equal("0,1,4,2", Db("SELECT string_agg(nType::text, ',' ORDER BY nIndex) FROM guild_history WHERE nNo = ?", no));
        }

        [Fact]
        public void MakeIsRefusedBelowLevel20ForATakenNameAndToAMember()
        {
            // Level 19 is just under the level 20 that a makes a guild with.
            var low = Player.Online("GuildLow", 19);
            var a = Player.Online("GuildMkA", 20);
            var c = Player.Online("GuildMkC", 20);
            var guild = "GMk" + Player.Run;
            Assert.Equal(3266, Make(low, guild));
            Assert.Equal(3137, Make(a, guild));
            // An accept sent without any invite; the chat refusal 3372 just after shows it did not
            // make low a member.
            low.Send(NC_GUILD_MEMBER_JOIN_ACK, guild, 16, true);
            low.Send(NC_GUILD_CHAT_REQ, (byte)0, (byte)2, "Hi", 2);
            Assert.Equal(3372, low.Expect(NC_GUILD_CHAT_ACK).ReadUInt16());
            // Another player making the taken name gets 3225, and a making a second guild gets
            // 3228; the count then proves only one name with this prefix was stored.
            Assert.Equal(3225, Make(c, guild));
            Assert.Equal(3228, Make(a, guild + "2"));
            Assert.Equal(1L, Q("SELECT count(*) FROM guilds WHERE sName LIKE ?", guild + "%"));
        }

        [Fact]
        public void VanishIsRefusedForANewMemberOrTheMasterAndLogOffAndOnAreTold()
        {
            var a = Player.Online("GuildVA", 20);
            var b = Player.Online("GuildVB");
            var guild = "GVa" + Player.Run;
            Assert.Equal(3137, Make(a, guild));
            var no = (int)Q("SELECT nNo FROM guilds WHERE sName = ?", guild);
            InviteAndJoin(a, b, guild);
            // Takes the logon notice that b's join sends to a, so the logon check at the end waits
            // for the one sent after relogin.
            a.Expect(NC_GUILD_MEMBER_LOGON_CMD);
            a.Send(NC_GUILD_MEMBER_VANISH_REQ, b.Name, 20);
            var ack = a.Expect(NC_GUILD_MEMBER_VANISH_ACK);
            // Vanishing a member who has just joined is refused with 12695, echoed with the name.
            Assert.Equal(b.Name + 12695, ack.ReadString(20) + ack.ReadUInt16());
            a.Send(NC_GUILD_MEMBER_VANISH_REQ, a.Name, 20);
            // Vanishing oneself as master gets no ack at all; the grades 6 and 7 stay in the
            // database.
            a.Peer.ExpectNone(NC_GUILD_MEMBER_VANISH_ACK);
            Assert.Equal("6", Grade(b.Name));
            Assert.Equal("7", Grade(a.Name));
            b.Logout();
            Assert.Equal(b.Name, a.Expect(NC_GUILD_MEMBER_LOGOFF_CMD).ReadString(20));
            // Clear waits 300 ms, moving everything that arrives into the held list, then drops
            // it, so old messages cannot answer the expects after relogin.
            b.Peer.Clear();
            b.Relogin();
            var charGuild = b.Expect(NC_CHAR_GUILD_CMD);
            Assert.Equal(no + guild, charGuild.ReadInt32() + charGuild.ReadString(16));
            // On relogin b also gets command 0xF005, whose first byte is 0, and the guild's emblem
            // info by number.
            Assert.Equal(0, b.Peer.Expect((NETCOMMAND)0xF005).ReadByte());
            Assert.Equal(no, b.Expect(NC_GUILD_EMBLEM_INFO_CMD).ReadInt32());
            Assert.Equal(b.Name, a.Expect(NC_GUILD_MEMBER_LOGON_CMD).ReadString(20));
        }
    }
}
