/*
 * Drives the world manager's zone side through the shared TestServer peers: zone registration and
 * its announcement to Zone1, map link instance handles, level-up reports that end a mentor link,
 * and mob kill announcements relayed to clients. Helpers send one zone request and read the
 * reply's fields in order, so their reads must match the ack layout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using static REDLib.Networking.Messages.NETCOMMAND;

namespace WorldManagerServer.Tests
{
    public class ZoneTests
    {
        private static bool Register(Peer zone, byte number, int port)
        {
            zone.Send(NC_LOCAL_REGISTERZONE_REQ, number, "127.0.0.1", 16, port);
            return zone.Expect(NC_LOCAL_REGISTERZONE_ACK).ReadBoolean();
        }

        private static void Told(int port)
        {
            // Zone1 is already registered, so it is told of the new zone; both registrations in
            // the fact use number 7.
            var cmd = TestServer.Zone1.Expect(NC_LOCAL_REGISTERZONE_CMD);
            Assert.Equal(((byte)7, "127.0.0.1", port), (cmd.ReadByte(), cmd.ReadString(16), cmd.ReadInt32()));
        }

        private static (byte, int) Link(Player player, string map)
        {
            TestServer.Zone0.Send(NC_LOCAL_MAP_LINK_REQ, player.Name, 20, map, 12, 10, 20, 30, (byte)3);
            var ack = TestServer.Zone0.Expect(NC_LOCAL_MAP_LINK_ACK);
            var result = ack.ReadByte();
            // The ack echoes the name, map and three ints; they must be read before the handle
            // that follows.
            Assert.Equal((player.Name, map, 10, 20, 30), (ack.ReadString(20), ack.ReadString(12), ack.ReadInt32(), ack.ReadInt32(), ack.ReadInt32()));
            // The last int is the instance handle: 0 for an ordinary map such as Field01.
            return (result, ack.ReadInt32());
        }

        private static long Level(Player player) => Convert.ToInt64(TestServer.Scalar("SELECT nLevel FROM characters WHERE sID = ?", player.Name));

        [Fact]
        public void ZoneRegistersOnceAndIsDroppedWithItsConnection()
        {
            var zone = Peer.Connect(TestServer.ZonePort);
            Assert.True(Register(zone, 7, 9207));
            Told(9207);
            // A second registration on the same connection is refused.
            Assert.False(Register(zone, 8, 9208));
            var second = Peer.Connect(TestServer.ZonePort);
            // Number 7 stays taken while the first connection is open.
            Assert.False(Register(second, 7, 9307));
            zone.Client.Disconnect();
            // The drop after disconnect is not instant, so this retries up to 20 times, 100 ms
            // apart.
            for (int i = 0; i < 20 && !Register(second, 7, 9307); i++)
                Thread.Sleep(100);
            Told(9307);
        }

        [Fact]
        public void MapLinkGivesInstanceHandlesUntilUsedUp()
        {
            var player = Player.Online("ZnLink");
            Assert.Equal(((byte)0, 0), Link(player, "Field01"));
            var handles = new List<int>();
            (byte, int) link;
            // The count guard keeps the loop finite if the server never runs out of handles.
            while ((link = Link(player, "KQArena")).Item1 == 0 && handles.Count < 4)
                handles.Add(link.Item2);
            // Result 2 with handle 0 marks the instances as used up, after at most three handles
            // in 1..3.
            Assert.Equal(((byte)2, 0), link);
            Assert.All(handles, h => Assert.InRange(h, 1, 3));
            TestServer.Zone0.Send(NC_LOCAL_ENDLINK_REQ, (ushort)handles[0], "KQArena", 12);
            // Ending one handle frees it, and the next link gets exactly that handle back.
            Assert.Equal(((byte)0, handles[0]), Link(player, "KQArena"));
            foreach (var handle in handles)
                TestServer.Zone0.Send(NC_LOCAL_ENDLINK_REQ, (ushort)handle, "KQArena", 12);
        }

        [Fact]
        public void LevelUpPastTheMastersLimitEndsTheLink()
        {
            var master = Player.Online("ZnMaster", 21);
            var pupil = Player.Online("ZnPupil", 10);
            MentorTests.Link(pupil, master);
            TestServer.Zone0.Send(NC_LOCAL_CHAR_LEVELUP_CMD, pupil.Name, 20, (byte)11);
            // The level-up command has no reply, so this polls the database up to 40 times, 50 ms
            // apart.
            for (int i = 0; i < 40 && Level(pupil) != 11; i++)
                Thread.Sleep(50);
            Assert.Equal(11, Level(pupil));
            Assert.Equal(master.Name, MentorTests.MasterOf(pupil));
            TestServer.Zone0.Send(NC_LOCAL_CHAR_LEVELUP_CMD, pupil.Name, 20, (byte)12);
            var del = master.Expect(NC_HOLY_PROMISE_DEL_CMD);
            Assert.Equal((pupil.Name, (byte)1), (del.ReadString(20), del.ReadByte()));
            Assert.Equal(12, Level(pupil));
            Assert.Null(MentorTests.MasterOf(pupil));
        }

        [Fact]
        public void MobKillIsAnnouncedToClients()
        {
            var player = Player.Online("ZnMob");
            TestServer.Zone1.Send(NC_LOCAL_MOB_KILL_ANNOUNCE_CMD, (ushort)4321);
            Assert.Equal(4321, player.Expect(NC_BAT_CLIENT_MOB_KILL_ANNOUNCE_CMD).ReadUInt16());
        }
    }
}
