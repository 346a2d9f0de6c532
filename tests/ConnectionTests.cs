/*
 * Checks that a client connection receives a game-time reply whose hour, minute and second lie
 * within five seconds of the local clock.
 */
using System;
using REDLib.Networking.Messages;
using Xunit;

namespace WorldManagerServer.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void GameTimeAnswersAnEncryptedRequest()
        {
            var client = Peer.Connect(TestServer.ClientPort);
            client.Send(NETCOMMAND.NC_MISC_GAMETIME_REQ);
            var ack = client.Expect(NETCOMMAND.NC_MISC_GAMETIME_ACK);
            var time = new TimeSpan(ack.ReadByte(), ack.ReadByte(), ack.ReadByte());
            Assert.InRange((time - DateTime.Now.TimeOfDay).Duration().TotalSeconds, 0, 5);
        }
    }
}
