/*
 * Checks parties over the wire: forming by invite and accept, growing to three, chat sent to every
 * member, handing over the master role, notices on log out and log in, kicks, leaves and
 * dismissal. A second test covers the refusal codes of invites, and a third the rules on who may
 * kick or hand over. Join runs one accepted invite. Reply reads a named ack and compares its code
 * with a Response value. Members reads a member list, and NoParty tests membership through the
 * chat refusal code. Zone messages are waited for by the name in their first field, so ones for
 * other parties are passed over.
 */
using REDLib.Networking;
using REDLib.Networking.Messages;
using Xunit;
using static REDLib.Networking.Messages.NETCOMMAND;

namespace WorldManagerServer.Tests
{
    public class PartyTests
    {
        [Fact]
        public void PartyFormsGrowsChatsChangesMasterAndIsDismissed()
        {
            Player a = Player.Online("PtyJobA"), b = Player.Online("PtyJobB"), c = Player.Online("PtyJobC");
            Join(a, b);
            // Both zones learn of the new party and of b joining it, each keyed by the master's
            // name.
            foreach (var zone in new[] { TestServer.Zone0, TestServer.Zone1 })
            {
                zone.Expect(NC_LOCAL_PARTY_CREATE_CMD, a.Name);
                Assert.Equal(b.Name, zone.Expect(NC_LOCAL_PARTY_MEMBER_JOIN_CMD, a.Name).ReadString(20));
            }
            Assert.Equal(a.Name, a.Expect(NC_PARTY_ITEM_JOIN_LOOTING_CMD).ReadString(20));
            Members(b, 2);
            Join(b, c);
            // This time the zone message's first field is b, the inviter.
            Assert.Equal(c.Name, TestServer.Zone0.Expect(NC_LOCAL_PARTY_MEMBER_JOIN_CMD, b.Name).ReadString(20));
            Members(c, 3);
            // a is also told of c's join.
            Reply(a, NC_PARTY_JOIN_ACK, c.Name, Response.PARTY_JOIN_SUC);

            c.Send(NC_ACT_PARTYCHAT_REQ, (byte)0, (byte)2, "hi", 2);
            // Party chat reaches every member including the sender, as name, length byte and text;
            // then the sender gets its own success ack.
            foreach (var p in new[] { a, b, c })
            {
                var chat = p.Expect(NC_ACT_PARTYCHAT_CMD);
                Assert.Equal((c.Name, 2, "hi"), (chat.ReadString(20), chat.ReadByte(), chat.ReadString(2)));
            }
            Assert.Equal((ushort)Response.PARTYCHAT_SUC, c.Expect(NC_ACT_PARTYCHAT_ACK).ReadUInt16());

            // a hands the master role to c; zone 0 is told by c's name, and b gets the ack with
            // c's name.
            a.Send(NC_PARTY_CHANGEMASTER_REQ, c.Name, 20);
            TestServer.Zone0.Expect(NC_LOCAL_PARTY_CHANGEMASTER_CMD, c.Name);
            Reply(b, NC_PARTY_CHANGEMASTER_ACK, c.Name, Response.PARTY_MASTER_SUC);

            // On logout a gets b's name; on relogin b gets the three-member list and c gets b's
            // name, two bytes of 1 and true.
            b.Send(NC_USER_NORMALLOGOUT_CMD, (byte)0);
            Assert.Equal(b.Name, a.Expect(NC_PARTY_LOGOUTINFO_CMD).ReadString(20));
            b.Relogin();
            Members(b, 3);
            var info = c.Expect(NC_PARTY_LOGININFO_CMD);
            Assert.Equal((b.Name, 1, 1, true), (info.ReadString(20), info.ReadByte(), info.ReadByte(), info.ReadBoolean()));

            // The new master kicks a; a's ack carries its own name, and zone 0 is told.
            c.Send(NC_PARTY_KICKOFF_REQ, a.Name, 20);
            Reply(a, NC_PARTY_KICKOFF_ACK, a.Name, Response.PARTY_KICK_SUC);
            TestServer.Zone0.Expect(NC_LOCAL_PARTY_MEMBER_LEAVE_CMD, a.Name);
            b.Send(NC_PARTY_LEAVE_REQ);
            Reply(c, NC_PARTY_LEAVE_ACK, b.Name, Response.PARTY_LEAVE_SUC);
            TestServer.Zone0.Expect(NC_LOCAL_PARTY_MEMBER_LEAVE_CMD, b.Name);
            // When b leaves, c is left alone and the party is dismissed.
            c.Expect(NC_PARTY_DISMISS_ACK);
            NoParty(c);
        }

        [Fact]
        public void InviteFailuresGetTheirRepliesAndRejectionIsTold()
        {
            Player m = Player.Online("PtyInvM"), n = Player.Online("PtyInvN"), o = Player.Online("PtyInvO");
            // Inviting oneself gets NOT_ONLINE.
            m.Send(NC_PARTY_JOIN_REQ, m.Name, 20);
            Reply(m, NC_PARTY_JOIN_ACK, m.Name, Response.PARTY_JOIN_FAIL_NOT_ONLINE);
            Join(m, n);
            o.Send(NC_PARTY_JOIN_REQ, n.Name, 20);
            Reply(o, NC_PARTY_JOIN_ACK, n.Name, Response.PARTY_JOIN_FAIL_ALREADY_JOINED);
            // An allow sent without any proposal from m joins nothing.
            o.Send(NC_PARTY_JOINPROPOSE_ALLOW_ACK, m.Name, 20);
            NoParty(o);

            m.Send(NC_PARTY_JOIN_REQ, o.Name, 20);
            o.Expect(NC_PARTY_JOINPROPOSE_REQ);
            // While o has m's proposal open, n's invite gets OTHER_BUSY; o's rejection is then
            // sent to m and to n.
            n.Send(NC_PARTY_JOIN_REQ, o.Name, 20);
            Reply(n, NC_PARTY_JOIN_ACK, o.Name, Response.PARTY_JOIN_FAIL_OTHER_BUSY);
            o.Send(NC_PARTY_JOINPROPOSE_REJECT_ACK, m.Name, 20);
            Reply(m, NC_PARTY_JOIN_ACK, o.Name, Response.PARTY_JOIN_FAIL_OTHER_REJECT);
            Reply(n, NC_PARTY_JOIN_ACK, o.Name, Response.PARTY_JOIN_FAIL_OTHER_REJECT);
            NoParty(o);
            // Once the rejection is done, o can be invited again.
            n.Send(NC_PARTY_JOIN_REQ, o.Name, 20);
            Assert.Equal(n.Name, o.Expect(NC_PARTY_JOINPROPOSE_REQ).ReadString(20));
        }

        [Fact]
        public void OnlyTheMasterKicksOrHandsOverAndAPartyOfOneIsDismissed()
        {
            Player m = Player.Online("PtyMstM"), n = Player.Online("PtyMstN"), o = Player.Online("PtyMstO");
            // A player with no party gets FAIL_AUTHORITY, while a member who is not master gets
            // FAIL_AUTHORITY2 or MASTER_FAIL_AUTHORITY.
            o.Send(NC_PARTY_KICKOFF_REQ, n.Name, 20);
            Reply(o, NC_PARTY_KICKOFF_ACK, n.Name, Response.PARTY_KICK_FAIL_AUTHORITY);
            Join(m, n);
            n.Send(NC_PARTY_KICKOFF_REQ, m.Name, 20);
            Reply(n, NC_PARTY_KICKOFF_ACK, m.Name, Response.PARTY_KICK_FAIL_AUTHORITY2);
            n.Send(NC_PARTY_CHANGEMASTER_REQ, n.Name, 20);
            Reply(n, NC_PARTY_CHANGEMASTER_ACK, n.Name, Response.PARTY_MASTER_FAIL_AUTHORITY);
            // Naming a player outside the party gets the EXIST failures.
            m.Send(NC_PARTY_KICKOFF_REQ, o.Name, 20);
            Reply(m, NC_PARTY_KICKOFF_ACK, o.Name, Response.PARTY_KICK_FAIL_EXIST);
            m.Send(NC_PARTY_CHANGEMASTER_REQ, o.Name, 20);
            Reply(m, NC_PARTY_CHANGEMASTER_ACK, o.Name, Response.PARTY_MASTER_FAIL_EXIST);

            // Kicking the only other member tells both players and dismisses the party.
            m.Send(NC_PARTY_KICKOFF_REQ, n.Name, 20);
            Reply(n, NC_PARTY_KICKOFF_ACK, n.Name, Response.PARTY_KICK_SUC);
            Reply(m, NC_PARTY_KICKOFF_ACK, n.Name, Response.PARTY_KICK_SUC);
            m.Expect(NC_PARTY_DISMISS_ACK);
            NoParty(m);
            NoParty(n);
        }

        private static void Join(Player inviter, Player target)
        {
            inviter.Send(NC_PARTY_JOIN_REQ, target.Name, 20);
            Assert.Equal(inviter.Name, target.Expect(NC_PARTY_JOINPROPOSE_REQ).ReadString(20));
            target.Send(NC_PARTY_JOINPROPOSE_ALLOW_ACK, inviter.Name, 20);
            // The target gets the looting notice, then both players get the join ack with the
            // target's name and success.
            target.Expect(NC_PARTY_ITEM_JOIN_LOOTING_CMD);
            foreach (var p in new[] { inviter, target })
                Reply(p, NC_PARTY_JOIN_ACK, target.Name, Response.PARTY_JOIN_SUC);
        }

        private static void Reply(Player p, NETCOMMAND command, string name, Response result)
        {
            var msg = p.Expect(command);
            Assert.Equal(name, msg.ReadString(20));
            // A join ack has one extra byte between the name and the code.
            if (command == NC_PARTY_JOIN_ACK)
                msg.ReadByte();
            Assert.Equal((ushort)result, msg.ReadUInt16());
        }

        private static void Members(Player p, int count)
        {
            var list = p.Expect(NC_PARTY_MEMBER_LIST_CMD);
            Assert.Equal(count, list.ReadByte());
            for (int i = 0; i < count; i++)
            {
                // Skips 22 bytes of each entry, then the flag is expected true for every member.
                list.ReadBytes(22);
                Assert.True(list.ReadBoolean());
            }
        }

        private static void NoParty(Player p)
        {
            // Sends a one-byte chat; only someone in no party gets the no-party code back.
            p.Send(NC_ACT_PARTYCHAT_REQ, (byte)0, (byte)1, "x", 1);
            Assert.Equal((ushort)Response.PARTYCHAT_FAIL_NO_PARTY, p.Expect(NC_ACT_PARTYCHAT_ACK).ReadUInt16());
        }
    }
}
