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
            Assert.InRange(ack.ReadByte(), 0, 23);
        }

        [Fact]
        public void CharacterGetsOnLineThroughItsZone()
        {
            var player = Player.Online("Conn");
            Assert.Equal(1L, System.Convert.ToInt64(TestServer.Scalar("SELECT count(*) FROM characters WHERE sID = ? AND nTutorialState = 2", player.Name)));
        }
    }
}
