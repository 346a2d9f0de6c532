/*
 * Tests the kingdom quest engine in process: the tests reach into KQEngine.Instances and move an
 * instance's StartTime to drive it through its states, then watch the clients and zone 1 for the
 * messages that result. Fresh makes the engine replace the current instance. Open opens joining
 * and waits for the alarm. Join sends a join or cancel and returns the reply code. All tests share
 * the same engine, so each one begins with Fresh and works only on the instance that Fresh
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using REDLib.KQ;
using REDLib.Networking.Messages;
using WorldManagerServer.Engines;
using Xunit;
using static REDLib.Networking.Messages.NETCOMMAND;

namespace WorldManagerServer.Tests
{
    public class KQTests
    {
        // The engine reschedules the current quest (nobody joined): a fresh one, not yet open.
        private static KingdomQuestInstance Fresh()
        {
            // The first instance is the one to be replaced; pushing its StartTime a day back makes
            // the engine reschedule it.
            var old = TestServer.Zone1 != null ? KQEngine.Instances.Values.First() : null;
            old.StartTime = DateTime.Now.AddDays(-1);
            // Polls for up to about five seconds, 100 checks 50 ms apart; the sleep sits in the
            // increment, so the first check runs at once.
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
                foreach (var kq in KQEngine.Instances.Values)
                    if (kq != old && kq.Status == KQStatus.Idle)
                        return kq;
            throw new TimeoutException("not rescheduled");
        }

        private static NetworkMessage Open(KingdomQuestInstance kq, Player watcher)
        {
            // A start time of now opens joining; the alarm carries the handle and then 1.
            kq.StartTime = DateTime.Now;
            var alarm = watcher.Peer.Expect(NC_KQ_JOINING_ALARM_CMD);
            Assert.Equal((kq.Handle, (ushort)1), (alarm.ReadUInt16(), alarm.ReadUInt16()));
            return alarm;
        }

        /// <summary>
        /// Join and cancel share one request/ack shape; the command picks which ack to wait for,
        /// whose int must echo the handle before the ushort code is returned.
        /// </summary>
        private static ushort Join(Player player, int handle, NETCOMMAND command = NC_KQ_JOIN_REQ)
        {
            player.Send(command, handle);
            var ack = player.Expect(command == NC_KQ_JOIN_REQ ? NC_KQ_JOIN_ACK : NC_KQ_JOIN_CANCEL_ACK);
            Assert.Equal(handle, ack.ReadInt32());
            return ack.ReadUInt16();
        }

        /// <summary>
        /// A length byte, then a string of exactly that many bytes.
        /// </summary>
        private static string Text(NetworkMessage msg) => msg.ReadString(msg.ReadByte());

        /// <summary>
        /// Seconds since 1970 of the time as given; DateTime subtraction ignores Kind, so one day
        /// after the epoch gives 86400.
        /// </summary>
        private static int Seconds(DateTime time) => (int)(time - DateTime.UnixEpoch).TotalSeconds;

        [Fact]
        public void QuestOpensFillsAndStartsOnItsZone()
        {
            var kq = Fresh();
            var red = Player.Online("KqJobA", 20, 1, 0);
            var blue = Player.Online("KqJobB", 30, 4, 1);
            Assert.Equal("Arena Trial is open: join now!", Text(Open(kq, red)));
            // The first refresh returns a time ack and an add for this instance; the second gets
            // no add within 300 ms.
            red.Send(NC_KQ_LIST_REFRESH_REQ);
            red.Expect(NC_KQ_LIST_TIME_ACK);
            var list = red.Expect(NC_KQ_LIST_ADD_ACK);
            Assert.Equal(((ushort)1, kq.Handle, (ushort)1, "Arena Trial", (byte)1, Seconds(kq.StartTime), (ushort)0, (ushort)4),
                (list.ReadUInt16(), list.ReadUInt16(), list.ReadUInt16(), list.ReadString(32), list.ReadByte(), list.ReadInt32(), list.ReadUInt16(), list.ReadUInt16()));
            red.Send(NC_KQ_LIST_REFRESH_REQ);
            red.Peer.ExpectNone(NC_KQ_LIST_ADD_ACK, 300);

            Assert.Equal(2449, Join(red, kq.Handle));
            Assert.Equal(2449, Join(blue, kq.Handle));
            red.Send(NC_KQ_STATUS_REQ, (int)kq.Handle);
            var status = red.Expect(NC_KQ_STATUS_ACK);
            Assert.Equal(kq.Handle, status.ReadUInt16());
            // Skips 39 bytes to the ushort that reads 2 after both joins.
            status.ReadBytes(39);
            Assert.Equal(2, status.ReadUInt16());
            // Moving the start back by StartWaitTime minutes ends the waiting, and the ten-second
            // notice follows.
            kq.StartTime = DateTime.Now.AddMinutes(-kq.KQ.StartWaitTime);
            Assert.Equal("Arena Trial starts in 10 seconds.", Text(blue.Expect(NC_KQ_NOTIFY_CMD)));

            // Zone 1 is given 15 seconds to receive the make request with the handle, 1, the map
            // "KQArena", an instance number from 1 to 3 and the two names.
            var make = TestServer.Zone1.Expect(NC_KQ_W2Z_MAKE_REQ, 15000);
            Assert.Equal((kq.Handle, (ushort)1, "KQArena"), (make.ReadUInt16(), make.ReadUInt16(), make.ReadString(12)));
            var instance = make.ReadInt32();
            Assert.InRange(instance, 1, 3);
            Assert.Equal(2, make.ReadUInt16());
            var names = new[] { red.Name, blue.Name };
            // The received names are sorted before comparing, so red's name must sort before
            // blue's.
            Assert.Equal(names, new[] { make.ReadString(20), make.ReadString(20) }.OrderBy(n => n));
            var xs = new List<int>();
            foreach (var _ in names)
            {
                // Each player gets one map link on zone 0, in any order, to KQArena with 2000 and
                // the same instance; the first int is collected per player.
                var link = TestServer.Zone0.Expect(NC_MAP_LINK_CMD);
                Assert.Contains(link.ReadString(20), names);
                Assert.Equal("KQArena", link.ReadString(12));
                xs.Add(link.ReadInt32());
                Assert.Equal((2000, instance, (byte)1), (link.ReadInt32(), link.ReadInt32(), link.ReadByte()));
            }
            // The two collected ints are 1900 and 2100 in either order.
            Assert.Equal(new[] { 1900, 2100 }, xs.OrderBy(x => x));
            Join(red, kq.Handle, NC_KQ_JOIN_CANCEL_REQ);
            Join(blue, kq.Handle, NC_KQ_JOIN_CANCEL_REQ);
        }

        [Fact]
        public void JoinRefusedWithItsCode()
        {
            var kq = Fresh();
            var player = Player.Online("KqRefOk", 20, 1, 0);
            var low = Player.Online("KqRefLow", 9);
            var mage = Player.Online("KqRefClass", 20, 5);
            // Joining before the quest opens gets 2450.
            Assert.Equal(2450, Join(player, kq.Handle));
            Open(kq, player);
            Assert.Equal(2453, Join(low, kq.Handle));
            Assert.Equal(2454, Join(mage, kq.Handle));
            // Gender demand 2 refuses the same player with 2455; setting Any again lets the join
            // through with 2449.
            kq.KQ.DemandGender = (KQGender)2;
            Assert.Equal(2455, Join(player, kq.Handle));
            kq.KQ.DemandGender = KQGender.Any;
            Assert.Equal(2449, Join(player, kq.Handle));
            // A second join by the same player gets 2458, and the join list with 12568, the
            // handle, 1 and the name follows.
            Assert.Equal(2458, Join(player, kq.Handle));
            var joined = player.Expect(NC_KQ_JOIN_LIST_ACK);
            Assert.Equal(((ushort)12568, kq.Handle, (ushort)1, player.Name), (joined.ReadUInt16(), joined.ReadUInt16(), joined.ReadUInt16(), joined.ReadString(20)));
            Assert.Equal(2465, Join(player, kq.Handle, NC_KQ_JOIN_CANCEL_REQ));
            // A cancel for handle 0 gets 2466; the join list asked with 0 answers 12569, and the
            // status asked with 0 gets no reply within 300 ms.
            Assert.Equal(2466, Join(player, 0, NC_KQ_JOIN_CANCEL_REQ));
            player.Send(NC_KQ_JOIN_LIST_REQ, 0);
            Assert.Equal(12569, player.Expect(NC_KQ_JOIN_LIST_ACK).ReadUInt16());
            player.Send(NC_KQ_STATUS_REQ, 0);
            player.Peer.ExpectNone(NC_KQ_STATUS_ACK, 300);
        }

        [Fact]
        public void TooFewPlayersRescheduleTheQuest()
        {
            var kq = Fresh();
            var player = Player.Online("KqResJoin", 20);
            var watcher = Player.Online("KqResWatch", 20);
            Open(kq, player);
            Assert.Equal(2449, Join(player, kq.Handle));
            // The expected next start is read before StartTime moves: kq.KQ.StartTime plus
            // NextStartDelay minutes.
            var due = kq.KQ.StartTime.AddMinutes(kq.KQ.NextStartDelay);
            kq.StartTime = DateTime.Now.AddMinutes(-kq.KQ.StartWaitTime);
            // With one joined and two needed, the quest does not start and the notice names both
            // counts.
            Assert.Equal("Arena Trial did not start: 1 joined, 2 needed.", Text(player.Expect(NC_KQ_NOTIFY_CMD)));
            var gone = watcher.Expect(NC_KQ_LIST_DELETE_ACK);
            Assert.Equal(((ushort)1, kq.Handle), (gone.ReadUInt16(), gone.ReadUInt16()));
            var added = watcher.Expect(NC_KQ_LIST_ADD_ACK);
            Assert.Equal((ushort)1, added.ReadUInt16());
            var handle = added.ReadUInt16();
            Assert.NotEqual(kq.Handle, handle);
            // Skips 35 bytes, the ushort, 32-byte name and byte before the start time in the add
            // layout checked in the first test, to reach the next start in seconds.
            added.ReadBytes(35);
            Assert.Equal(Seconds(due), added.ReadInt32());
            // The player of the quest that did not start may join its next one.
            Open(KQEngine.Instances.Values.Single(), player);
            Assert.Equal(2449, Join(player, handle));
            Join(player, handle, NC_KQ_JOIN_CANCEL_REQ);
        }
    }
}
