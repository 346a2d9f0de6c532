/*
 * Tests the mentor link over the wire, where an apprentice asks and the master confirms. Results
 * are checked in the acks to both players and in the holy_promise and characters tables. Ask,
 * Answer and Code hold the three steps of the handshake, Link runs them through to success, and
 * MasterOf and Money read the stored state. The tests cover earnings from a zone-reported
 * purchase, the money handed over at relogin, the refusal codes, answers that come too late, full
 * masters and apprentices gone offline.
 */
using System;
using System.Threading;
using Xunit;
using static REDLib.Networking.Messages.NETCOMMAND;

namespace WorldManagerServer.Tests
{
    public class MentorTests
    {
        /// <summary>
        /// Sends the apprentice's and the master's names, each padded to 20 bytes.
        /// </summary>
        static void Ask(Player apprentice, string master) => apprentice.Send(NC_HOLY_PROMISE_SET_UP_REQ, apprentice.Name, 20, master, 20);

        /// <summary>
        /// The master answers with the apprentice's name, its own, and true or false.
        /// </summary>
        static void Answer(Player master, Player apprentice, bool accept) => master.Send(NC_HOLY_PROMISE_SET_UP_CONFIRM_ACK, apprentice.Name, 20, master.Name, 20, accept);

        static ushort Code(Player player) => player.Expect(NC_HOLY_PROMISE_SET_UP_ACK).ReadUInt16();

        internal static void Link(Player apprentice, Player master)
        {
            Ask(apprentice, master.Name);
            master.Expect(NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ);
            Answer(master, apprentice, true);
            // 5952 is the code for success here, and it also appears in the add, del-up and
            // del-down acks.
            Assert.Equal(5952, Code(apprentice));
        }

        /// <summary>
        /// Follows nUpCharNo from the apprentice's row to the master's sID; the tests expect null
        /// once the link is removed or was never made.
        /// </summary>
        internal static object MasterOf(Player apprentice) => 
            TestServer.Scalar("SELECT sID FROM characters WHERE nCharNo = (SELECT nUpCharNo FROM holy_promise NATURAL JOIN characters WHERE sID = ?)", apprentice.Name);

        static long Money(Player master) => Convert.ToInt64(TestServer.Scalar("SELECT nPromiseMoney FROM characters WHERE sID = ?", master.Name));

        [Fact]
        public void ApprenticeLinksEarnsForItsMasterAndLeaves()
        {
            var master = Player.Online("MtMaster", 20);
            var pupil = Player.Online("MtPupil", 10);
            Ask(pupil, master.Name);
            // While the master is asked, the apprentice is told whom it is waiting on.
            Assert.Equal(master.Name, pupil.Expect(NC_HOLY_PROMISE_SET_UP_CONFIRM_ING).ReadString(20));
            var req = master.Expect(NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ);
            Assert.Equal(pupil.Name, req.ReadString(20));
            Assert.Equal(master.Name, req.ReadString(20));
            Answer(master, pupil, true);
            var ack = pupil.Expect(NC_HOLY_PROMISE_SET_UP_ACK);
            // The ack carries the code, the master's name and the master's level, 20.
            Assert.Equal(((ushort)5952, master.Name, (byte)20), (ack.ReadUInt16(), ack.ReadString(20), ack.ReadByte()));
            var add = master.Expect(NC_HOLY_PROMISE_ADD_CMD);
            Assert.Equal(((ushort)5952, pupil.Name, (byte)10), (add.ReadUInt16(), add.ReadString(20), add.ReadByte()));
            Assert.Equal(master.Name, MasterOf(pupil));

            // Zone 0 reports a purchase of 1000 by the apprentice; nPromiseMoney is polled up to
            // 40 times 50 ms because the update does not wait on the send, and 1000 ends as 100.
            TestServer.Zone0.Send(NC_LOCAL_HOLY_PROMISE_ITEM_BUY_CMD, pupil.Name, 20, 1000L);
            for (int i = 0; i < 40 && Money(master) == 0; i++)
                Thread.Sleep(50);
            Assert.Equal(100, Money(master));
            master.Expect(NC_HOLY_PROMISE_LIST_CMD);
            master.Logout();
            master.Relogin();
            Assert.Equal(master.Name, pupil.Expect(NC_HOLY_PROMISE_LOGOUT_CMD).ReadString(20));
            // At relogin the stored 100 is sent to the master and the column goes back to 0.
            Assert.Equal(100, master.Expect(NC_HOLY_PROMISE_CLIENT_GET_REMAIN_MONEY_CMD).ReadInt64());
            Assert.Equal(0, Money(master));
            var list = master.Expect(NC_HOLY_PROMISE_LIST_CMD);
            // The list begins with false, a count of 1, then the apprentice's name.
            Assert.Equal((false, (byte)1, pupil.Name), (list.ReadBoolean(), list.ReadByte(), list.ReadString(20)));
            Assert.Equal(master.Name, pupil.Expect(NC_HOLY_PROMISE_LOGIN_CMD).ReadString(20));

            // The apprentice leaving gets a byte 0 and 5952, and the master is told the name with
            // 0.
            pupil.Send(NC_HOLY_PROMISE_DEL_UP_REQ);
            var del = pupil.Expect(NC_HOLY_PROMISE_DEL_UP_ACK);
            Assert.Equal(((byte)0, (ushort)5952), (del.ReadByte(), del.ReadUInt16()));
            var told = master.Expect(NC_HOLY_PROMISE_DEL_CMD);
            Assert.Equal((pupil.Name, (byte)0), (told.ReadString(20), told.ReadByte()));
            Assert.Null(MasterOf(pupil));
        }

        [Fact]
        public void SetUpRefusedWithItsCode()
        {
            var master = Player.Online("MtRefMaster", 20);
            var low = Player.Online("MtRefLow", 11);
            Ask(low, master.Name);
            // Level 11 is refused with 5964, where level 10 is accepted; an unknown master name
            // gets 5963.
            Assert.Equal(5964, Code(low));
            Ask(low, "MtNobody" + Player.Run);
            Assert.Equal(5963, Code(low));

            var pupil = Player.Online("MtRefPupil", 10);
            Link(pupil, master);
            Ask(pupil, master.Name);
            // Asking again while already linked gets 5961; after leaving, asking again gets 5968.
            Assert.Equal(5961, Code(pupil));
            pupil.Send(NC_HOLY_PROMISE_DEL_UP_REQ);
            pupil.Expect(NC_HOLY_PROMISE_DEL_UP_ACK);
            Ask(pupil, master.Name);
            Assert.Equal(5968, Code(pupil));
        }

        [Fact]
        public void ConfirmRefusalsFullMastersAndOffLineApprentices()
        {
            var first = Player.Online("MtConfFirst", 30);
            var second = Player.Online("MtConfSecond", 30);
            var pupil = Player.Online("MtConfPupil", 10);
            Ask(pupil, first.Name);
            first.Expect(NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ);
            Answer(first, pupil, false);
            // A refusal gets 5960 and stores no link.
            Assert.Equal(5960, Code(pupil));
            Assert.Null(MasterOf(pupil));
            // Two asks are open at once; the first accept links and the second accept gets 5961,
            // so the first master stays.
            Ask(pupil, first.Name);
            Ask(pupil, second.Name);
            first.Expect(NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ);
            second.Expect(NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ);
            Answer(first, pupil, true);
            Assert.Equal(5952, Code(pupil));
            first.Expect(NC_HOLY_PROMISE_ADD_CMD);
            Answer(second, pupil, true);
            Assert.Equal(5961, Code(pupil));
            Assert.Equal(first.Name, MasterOf(pupil));

            // 20 apprentices in the database only, then after a login in memory too.
            TestServer.Scalar("WITH m AS (SELECT nCharNo, nAccountNo FROM characters WHERE sID = ?), a AS (INSERT INTO characters (nAccountNo, nSlot, sID) " +
                "SELECT m.nAccountNo, 10 + n, ? || n FROM m, generate_series(1, 20) n RETURNING nCharNo) INSERT INTO holy_promise (nCharNo, nUpCharNo) SELECT a.nCharNo, m.nCharNo FROM a, m",
                second.Name, "MtFill" + Player.Run);
            var late = Player.Online("MtConfLate", 10);
            Ask(late, second.Name);
            second.Expect(NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ);
            Answer(second, late, true);
            // The full master is refused with 5965 while those links are in the database only;
            // after relogin, asking again gets 5965 at once and the master is no longer asked.
            Assert.Equal(5965, Code(late));
            second.Logout();
            second.Relogin();
            Ask(late, second.Name);
            Assert.Equal(5965, Code(late));
            second.Peer.ExpectNone(NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ, 200);
            var fill = "MtFill" + Player.Run + "1";
            // Releasing one filler gets its name and 5952 back, and that row holds no master any
            // more.
            second.Send(NC_HOLY_PROMISE_DEL_DOWN_REQ, fill, 20);
            var released = second.Expect(NC_HOLY_PROMISE_DEL_DOWN_ACK);
            Assert.Equal((fill, (ushort)5952), (released.ReadString(20), released.ReadUInt16()));
            Assert.Null(TestServer.Scalar("SELECT nUpCharNo FROM holy_promise NATURAL JOIN characters WHERE sID = ?", fill));

            Ask(late, first.Name);
            first.Expect(NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ);
            // The apprentice logs out after the master has been asked; the 300 ms pause lets the
            // logout land before the accept.
            late.Send(NC_USER_NORMALLOGOUT_CMD, (byte)0);
            Thread.Sleep(300);
            Answer(first, late, true);
            // The accept still links the offline apprentice, and the master gets the add.
            var add = first.Expect(NC_HOLY_PROMISE_ADD_CMD);
            Assert.Equal(((ushort)5952, late.Name), (add.ReadUInt16(), add.ReadString(20)));
            Assert.Equal(first.Name, MasterOf(late));

            first.Send(NC_HOLY_PROMISE_DEL_DOWN_REQ, late.Name, 20);
            var ack = first.Expect(NC_HOLY_PROMISE_DEL_DOWN_ACK);
            Assert.Equal((late.Name, (ushort)5952), (ack.ReadString(20), ack.ReadUInt16()));
            Assert.Null(MasterOf(late));
        }
    }
}
