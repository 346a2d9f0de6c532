/*
 * Exercises friendships through the server: requests and their result codes, confirmation or
 * refusal, login, logout and map notices, deletion, friend search, and friend points. Befriend
 * runs the full request-and-confirm exchange that later steps build on. Rows and Points read the
 * friends table and the characters table directly. Age backdates friendships while a character is
 * offline, so the relogin that follows is when the server sees them as old.
 */
using System;
using REDLib.Networking.Messages;
using Xunit;
using static REDLib.Networking.Messages.NETCOMMAND;

namespace WorldManagerServer.Tests
{
    public class FriendTests
    {
        [Fact]
        public void FriendsAreMadeSeeLoginAndLogoutAndAreDeleted()
        {
            Player a = Player.Online("FrdJobA"), b = Player.Online("FrdJobB");
            Befriend(a, b);
            // One row per direction, so a friendship counts 2.
            Assert.Equal(2L, Rows(a, b));

            b.Send(NC_USER_NORMALLOGOUT_CMD, (byte)0);
            Assert.Equal(b.Name, a.Expect(NC_FRIEND_LOGOUT_CMD).ReadString(20));
            // dLastLogin is pushed into the past so the check below proves that the relogin
            // refreshed it.
            TestServer.Scalar("UPDATE characters SET dLastLogin = '2000-01-01' WHERE sID = ?", b.Name);
            b.Relogin();
            Assert.Equal(1L, TestServer.Scalar("SELECT count(*) FROM characters WHERE sID = ? AND dLastLogin > localtimestamp - interval '1 minute'", b.Name));
            var list = b.Expect(NC_FRIEND_LIST_CMD);
            Assert.Equal(1, list.ReadUInt16());
            Entry(list, a.Name);
            var map = TestServer.Scalar("SELECT sMapIndx FROM characters WHERE sID = ?", b.Name);
            // The friend receives both a login notice and a map notice, each carrying the name and
            // the 12-byte map index.
            foreach (var cmd in new[] { NC_FRIEND_LOGIN_CMD, NC_FRIEND_MAP_CMD })
            {
                var msg = a.Expect(cmd);
                Assert.Equal((b.Name, map), (msg.ReadString(20), (object)msg.ReadString(12)));
            }

            a.Send(NC_FRIEND_DEL_REQ, a.Name, 20, b.Name, 20);
            SetAck(a.Expect(NC_FRIEND_DEL_ACK), a, b.Name, 2385);
            Assert.Equal(a.Name, b.Expect(NC_FRIEND_DEL_CMD).ReadString(20));
            Assert.Equal(0L, Rows(a, b));
        }

        [Fact]
        public void RequestCodesRefusalAndFindFriends()
        {
            Player a = Player.Online("FrdReqA", 87), b = Player.Online("FrdReqB", 87), far = Player.Online("FrdReqC", 70);
            a.Send(NC_FRIEND_FIND_FRIENDS_REQ);
            var names = Found(a);
            Assert.Contains(b.Name, names);
            Assert.DoesNotContain(far.Name, names);
            Assert.DoesNotContain(a.Name, names);

            a.Send(NC_FRIEND_SET_REQ, a.Name, 20, "FrdNobody", 20);
            // An unknown name is refused with 2374, a first request is answered with 2369, and
            // repeating it while still pending gives 2380.
            SetAck(a.Expect(NC_FRIEND_SET_ACK), a, "FrdNobody", 2374);
            a.Send(NC_FRIEND_SET_REQ, a.Name, 20, b.Name, 20);
            SetAck(a.Expect(NC_FRIEND_SET_ACK), a, b.Name, 2369);
            a.Send(NC_FRIEND_SET_REQ, a.Name, 20, b.Name, 20);
            SetAck(a.Expect(NC_FRIEND_SET_ACK), a, b.Name, 2380);
            // Names in the request and the confirmation are not the sender's own.
            far.Send(NC_FRIEND_SET_CONFIRM_ACK, b.Name, 20, a.Name, 20, true);
            far.Send(NC_FRIEND_SET_REQ, a.Name, 20, b.Name, 20);
            // The acknowledgement carries the sender's own name even though the request named a,
            // and the confirmation sent in b's name left no friendship behind.
            SetAck(far.Expect(NC_FRIEND_SET_ACK), far, b.Name, 2369);
            b.Send(NC_FRIEND_SET_CONFIRM_ACK, b.Name, 20, a.Name, 20, false);
            Assert.Equal(b.Name, a.Expect(NC_FRIEND_REFUSE_CMD).ReadString(20));
            Assert.Equal(0L, Rows(a, b));

            Befriend(a, b);
            a.Send(NC_FRIEND_SET_REQ, a.Name, 20, b.Name, 20);
            // Asking again once already friends gives 2373, and friend search no longer lists the
            // friend.
            SetAck(a.Expect(NC_FRIEND_SET_ACK), a, b.Name, 2373);
            a.Send(NC_FRIEND_FIND_FRIENDS_REQ);
            Assert.DoesNotContain(b.Name, Found(a));
        }

        [Fact]
        public void FriendPointsBuyAZoneRewardFromTheData()
        {
            var p = Player.Online("FrdPts");
            TestServer.Zone0.Send(NC_LOCAL_UES_FRIEND_POINT_REQ, p.Name, 20);
            // With no friend points the zone request gets no answer.
            TestServer.Zone0.ExpectNone(NC_LOCAL_UES_FRIEND_POINT_ACK);
            p.Logout();
            TestServer.Scalar("UPDATE characters SET nFriendPoint = 25 WHERE sID = ?", p.Name);
            p.Relogin();
            TestServer.Zone0.Send(NC_LOCAL_UES_FRIEND_POINT_REQ, p.Name, 20);
            var ack = TestServer.Zone0.Expect(NC_LOCAL_UES_FRIEND_POINT_ACK);
            Assert.Equal(p.Name, ack.ReadString(20));
            Assert.Contains(ack.ReadUInt16(), new ushort[] { 1001, 1002, 1003 });
            Assert.Equal(1, ack.ReadByte());
            // The reward takes 10 points: 25 stored, 15 left, nothing pending.
            Assert.Equal("15/0", Points(p));
            p.Send(NC_FRIEND_POINT_REQ);
            Assert.Equal(15, p.Expect(NC_FRIEND_POINT_ACK).ReadUInt16());
        }

        [Fact]
        public void AFriendshipOlderThanADayGivesTheFriendADailyPoint()
        {
            Player a = Player.Online("FrdDayA"), b = Player.Online("FrdDayB");
            Befriend(a, b);
            b.Logout();
            Age(a);
            // Backdating a's rows while b is offline puts one point in b's pending count.
            Assert.Equal("0/1", Points(b));
            b.Relogin();
            Assert.Equal(1, b.Expect(NC_FRIEND_GET_DIFF_FRIEND_POINT_CMD).ReadUInt16());
            // On b's relogin the pending point is reported and moved into the earned count.
            Assert.Equal("1/0", Points(b));
            Age(a);
            a.Logout();
            a.Relogin();
            b.Send(NC_FRIEND_POINT_REQ);
            Assert.Equal(2, b.Expect(NC_FRIEND_POINT_ACK).ReadUInt16());
        }

        private static void Befriend(Player a, Player b)
        {
            a.Send(NC_FRIEND_SET_REQ, a.Name, 20, b.Name, 20);
            var req = b.Expect(NC_FRIEND_SET_CONFIRM_REQ);
            Assert.Equal((b.Name, a.Name), (req.ReadString(20), req.ReadString(20)));
            // The sender's acknowledgement arrives before the target confirms. After the
            // confirmation, both sides receive an add notice for the other.
            SetAck(a.Expect(NC_FRIEND_SET_ACK), a, b.Name, 2369);
            b.Send(NC_FRIEND_SET_CONFIRM_ACK, b.Name, 20, a.Name, 20, true);
            Entry(a.Expect(NC_FRIEND_ADD_CMD), b.Name);
            Entry(b.Expect(NC_FRIEND_ADD_CMD), a.Name);
        }

        // dates a's friendships a month back while it is off line
        private static void Age(Player a)
        {
            a.Logout();
            // Only rows owned by a are backdated; the reverse rows keep their dates.
            TestServer.Scalar("UPDATE friends SET dAdded = localtimestamp - interval '1 month', dLastFriendPoint = localtimestamp - interval '1 month' WHERE nCharNo = (SELECT nCharNo FROM characters WHERE sID = ?)", a.Name);
            a.Relogin();
        }

        private static void Entry(NetworkMessage msg, string name)
        {
            Assert.Equal(name, msg.ReadString(20));
            // The 14 bytes between the name and the flag are not checked; the flag must be true.
            msg.ReadBytes(14);
            Assert.True(msg.ReadBoolean());
        }

        private static void SetAck(NetworkMessage msg, Player a, string name, int code)
        {
            // Layout: sender name, target name, then the ushort result code, compared as one
            // tuple.
            Assert.Equal((a.Name, name, code), (msg.ReadString(20), msg.ReadString(20), (int)msg.ReadUInt16()));
        }

        private static string[] Found(Player a)
        {
            // The reply starts with the 14016 code, then a count byte, then entries of a 20-byte
            // name followed by 16 bytes that are skipped.
            var ack = a.Expect(NC_FRIEND_FIND_FRIENDS_ACK);
            Assert.Equal(14016, ack.ReadUInt16());
            var names = new string[ack.ReadByte()];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = ack.ReadString(20);
                ack.ReadBytes(16);
            }
            return names;
        }

        /// <summary>
        /// Counts friends rows linking either character to either one, in both directions: 2 after
        /// Befriend, 0 after a refusal or a delete.
        /// </summary>
        private static long Rows(Player a, Player b) => Convert.ToInt64(TestServer.Scalar("SELECT count(*) FROM friends WHERE nCharNo IN " +
            "(SELECT nCharNo FROM characters WHERE sID IN (?, ?)) AND nFriendCharNo IN (SELECT nCharNo FROM characters WHERE sID IN (?, ?))", a.Name, b.Name, a.Name, b.Name));

        /// <summary>
        /// Formats the earned and pending points as "earned/pending", for example "15/0".
        /// </summary>
        private static string Points(Player p) => (string)TestServer.Scalar("SELECT nFriendPoint || '/' || nFriendPointPending FROM characters WHERE sID = ?", p.Name);
    }
}
