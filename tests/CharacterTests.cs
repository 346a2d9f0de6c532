/*
 * Drives character handling end to end: world login with a transfer token, avatar creation,
 * erasure and renaming, character selection and its zone address, option storage, the beauty shop,
 * whispers, the prison query, and logout. Requests are written field by field in wire order, and
 * replies are read back in the same order. Results are checked against both the acknowledgements
 * and the characters table. Several tests change the database directly and then reselect the
 * character, so the server reads the change when the character logs in again.
 */
using System;
using System.Linq;
using System.Threading;
using REDLib.Extensions;
using REDLib.Networking.Messages;
using Xunit;
using static REDLib.Networking.Messages.NETCOMMAND;

namespace WorldManagerServer.Tests
{
    public class CharacterTests
    {
        private static readonly string Run = Player.Run;

        /// <summary>
        /// Returns the single value of a query from TestServer.Scalar; it is null when no row
        /// matches.
        /// </summary>
        private static object Db(string sql, params object[] values) => TestServer.Scalar(sql, values);

        /// <summary>
        /// Sends the slot, a 20-byte name and four bytes. The creation test shows that 1, 2 and 3
        /// are stored as gender, hair and class. Failing cases pass the fail acknowledgement as the
        /// reply to await.
        /// </summary>
        private static NetworkMessage Create(Player p, byte slot, string name, NETCOMMAND reply = NC_AVATAR_CREATE_SUCC_ACK)
        {
            p.Send(NC_AVATAR_CREATE_REQ, slot, name, 20, (byte)1, (byte)2, (byte)0, (byte)3);
            return p.Expect(reply);
        }

        /// <summary>
        /// The token is the MD5 of tokenOf. With transfer set, the login link announces the token
        /// first. The 100 ms pause gives the server time to take it before the client presents the
        /// same token in a 64-byte field, with the user in a 256-byte field.
        /// </summary>
        private static Peer LoginWorld(string user, string tokenOf, bool transfer = true)
        {
            var token = StringExtensions.ToMD5(tokenOf);
            if (transfer)
                TestServer.Login.Send(NC_LOCAL_ADDTRANSFER_CMD, token, 64);
            Thread.Sleep(100);
            var peer = Peer.Connect(TestServer.ClientPort);
            peer.Send(NC_USER_LOGINWORLD_REQ, user, 256, token, 64);
            return peer;
        }

        private static NetworkMessage Ask(Peer peer, NETCOMMAND request, NETCOMMAND reply)
        {
            peer.Send(request);
            return peer.Expect(reply);
        }

        /// <summary>
        /// Logs out and selects slot 0 again on the same connection, so the server reloads the
        /// character after a direct database change.
        /// </summary>
        private static NetworkMessage Reselect(Player p, NETCOMMAND reply = NC_CHAR_LOGIN_ACK)
        {
            p.Send(NC_USER_NORMALLOGOUT_CMD, (byte)0);
            p.Send(NC_CHAR_LOGIN_REQ, (byte)0);
            return p.Expect(reply);
        }

        /// <summary>
        /// Field order: link count, a 20-byte target, a length byte of 5, the 5-byte "hello", then
        /// the raw link bytes, which are empty when none are given.
        /// </summary>
        private static void Whisper(Player from, string to, byte links = 0, byte[] link = null) =>
            from.Send(NC_ACT_WHISPER_REQ, links, to, 20, (byte)5, "hello", 5, link ?? new byte[0]);

        [Fact]
        public void WorldLoginListsTheAvatarsOnceATokenAllows()
        {
            var p = Player.Online("ChLogin", 7);
            var peer = LoginWorld(p.User, p.User);
            // The login acknowledgement and the avatar list share one layout, so both pass through
            // the same checks. The leading byte of the six-byte block is the 7 passed to
            // Player.Online.
            foreach (var ack in new[] { peer.Expect(NC_USER_LOGINWORLD_ACK), Ask(peer, NC_USER_AVATAR_LIST_REQ, NC_USER_AVATAR_LIST_ACK) })
            {
                Assert.Equal(1, ack.ReadByte());
                Assert.Equal(Db("SELECT nCharNo FROM characters WHERE sID = ?", p.Name), ack.ReadInt32());
                Assert.Equal(0, ack.ReadByte());
                Assert.Equal(p.Name, ack.ReadString(20));
                Assert.Equal(new byte[] { 7, 1, 0, 0, 0, 0 }, ack.ReadBytes(6));
                Assert.Equal("Town01", ack.ReadString(12));
            }
            // Each of these is refused: no announced token, a token hashed from another string,
            // and a user that does not exist.
            LoginWorld(p.User, p.User, false).ExpectNone(NC_USER_LOGINWORLD_ACK);
            LoginWorld(p.User, "Ch" + Run).ExpectNone(NC_USER_LOGINWORLD_ACK);
            LoginWorld("ChNobody" + Run, "ChNobody" + Run).ExpectNone(NC_USER_LOGINWORLD_ACK);
        }

        [Fact]
        public void CreateStoresTheAvatarAndRefusesSlotAndName()
        {
            var p = Player.LoginWorld("ChCreate");
            var (name, fail) = ("ChCreate" + Run, NC_AVATAR_CREATE_FAIL_ACK);
            var ack = Create(p, 1, name);
            Assert.Equal(Db("SELECT nCharNo FROM characters WHERE sID = ? AND nSlot = 1 AND nClass = 3 AND nGender = 1 AND nHair = 2", name), ack.ReadInt32());
            Assert.Equal(1, ack.ReadByte());
            Assert.Equal(name, ack.ReadString(20));
            Assert.Equal(new byte[] { 1, 3, 1, 2, 0, 0 }, ack.ReadBytes(6));
            Assert.Equal("Tutorial01", ack.ReadString(12));
            // The refusal codes as seen here: slot already used gives 1, an empty name gives 2,
            // and a name already taken gives 3. Only the first avatar is stored.
            Assert.Equal(1, Create(p, 1, "ChCreateB" + Run, fail).ReadUInt16());
            Assert.Equal(2, Create(p, 2, "", fail).ReadUInt16());
            Assert.Equal(3, Create(p, 2, name, fail).ReadUInt16());
            Assert.Equal(1L, Db("SELECT count(*) FROM characters JOIN accounts USING (nAccountNo) WHERE sUserID = ?", p.User));
        }

        [Fact]
        public void EraseRemovesTheAvatarAndRefusesAnEmptySlot()
        {
            var p = Player.LoginWorld("ChErase");
            Create(p, 0, "ChEraseA" + Run);
            Create(p, 1, "ChEraseB" + Run);
            p.Send(NC_AVATAR_ERASE_REQ, (byte)0);
            Assert.Equal(0, p.Expect(NC_AVATAR_ERASE_SUCC_ACK).ReadByte());
            p.Send(NC_AVATAR_ERASE_REQ, (byte)0);
            Assert.Equal(1, p.Expect(NC_AVATAR_ERASE_FAIL_ACK).ReadUInt16());
            var list = Ask(p.Peer, NC_USER_AVATAR_LIST_REQ, NC_USER_AVATAR_LIST_ACK);
            Assert.Equal(1, list.ReadByte());
            // After the count byte, each entry starts with a 4-byte character number and then the
            // slot, so byte [4] is the slot of the avatar that remains.
            Assert.Equal(1, list.ReadBytes(5)[4]);
            Assert.Null(Db("SELECT nCharNo FROM characters WHERE sID = ?", "ChEraseA" + Run));
        }

        [Fact]
        public void ErasingAMasterOrApprenticeTellsTheOtherOnLine()
        {
            foreach (var kind in new[] { "M", "A" })
            {
                var (gone, stay) = ("ChGone" + kind, "ChStay" + kind);
                var (erased, other) = (Player.LoginWorld(gone), Player.LoginWorld(stay));
                Create(erased, 0, gone += Run);
                Create(other, 0, stay += Run);
                // In round "M" the erased avatar is the master; in round "A" it is the apprentice.
                // The link is inserted directly into holy_promise.
                var (apprentice, master) = kind == "M" ? (stay, gone) : (gone, stay);
                Db("INSERT INTO holy_promise (nCharNo, nUpCharNo) SELECT a.nCharNo, m.nCharNo FROM characters a, characters m WHERE a.sID = ? AND m.sID = ?", apprentice, master);
                other.Select();
                erased.Send(NC_AVATAR_ERASE_REQ, (byte)0);
                var del = other.Expect(NC_HOLY_PROMISE_DEL_CMD);
                Assert.Equal(gone, del.ReadString(20));
                Assert.Equal(2, del.ReadByte());
                other.Expect(NC_HOLY_PROMISE_LIST_CMD);
                Reselect(other);
                // After reselecting, the list the remaining character receives is empty.
                Assert.Equal(new byte[] { 0, 0 }, other.Expect(NC_HOLY_PROMISE_LIST_CMD).ReadBytes(2));
            }
        }

        [Fact]
        public void SelectAsksTheTutorialThenGivesTheMapsZone()
        {
            var p = Player.LoginWorld("ChSelect");
            var name = "ChSelect" + Run;
            Create(p, 0, name);
            // Slot 3 holds no avatar, so login fails with code 1.
            p.Send(NC_CHAR_LOGIN_REQ, (byte)3);
            Assert.Equal(1, p.Expect(NC_CHAR_LOGINFAIL_ACK).ReadUInt16());
            p.Send(NC_CHAR_LOGIN_REQ, (byte)0);
            p.Expect(NC_CHAR_TUTORIAL_POPUP_REQ);
            p.Send(NC_CHAR_TUTORIAL_POPUP_ACK, true);
            var ack = p.Expect(NC_CHAR_LOGIN_ACK);
            Assert.Equal("127.0.0.1", ack.ReadString(16));
            Assert.Equal(9200, ack.ReadUInt16());
            Assert.Equal(1, Db("SELECT nTutorialState FROM characters WHERE sID = ? AND sMapIndx = 'Tutorial01'", name));
            Db("UPDATE characters SET sMapIndx = 'Field01' WHERE sID = ?", name);
            // The reply starts with the 16-byte address, so the port is the ushort at offset 16.
            // Moving the character to Field01 changes it from 9200 to 9201.
            Assert.Equal(9201, BitConverter.ToUInt16(Reselect(p).ReadBytes(18), 16));
            Db("UPDATE characters SET sMapIndx = 'Nowhere' WHERE sID = ?", name);
            // A map index the server does not know makes selection fail with code 2.
            Assert.Equal(2, Reselect(p, NC_CHAR_LOGINFAIL_ACK).ReadUInt16());
        }

        [Fact]
        public void RenameChangesTheSlotsCharacterAndRefusesBadNames()
        {
            var p = Player.LoginWorld("ChRename");
            Create(p, 0, "ChRenA" + Run);
            Create(p, 2, "ChRenB" + Run);
            // The type byte is the slot. Renaming slot 2 succeeds, reusing that same name for slot
            // 0 gives 1, an empty name gives 2, and an empty slot 4 gives 3.
            foreach (var (type, newName, result) in new (byte, string, ushort)[] { (2, "ChRenC" + Run, 0), (0, "ChRenC" + Run, 1), (0, "", 2), (4, "ChRenD" + Run, 3) })
            {
                p.Send(NC_USER_CONNECTION_CHANGE_CHAR_ID_REQ, type, newName, 20);
                var ack = p.Expect(NC_USER_CONNECTION_CHANGE_CHAR_ID_ACK);
                Assert.Equal(type, ack.ReadByte());
                Assert.Equal(result, ack.ReadUInt16());
            }
            Assert.Equal(2, Db("SELECT nSlot FROM characters WHERE sID = ?", "ChRenC" + Run));
        }

        [Fact]
        public void WorldSelectHandsTheAccountBackToLogin()
        {
            var p = Player.LoginWorld("ChWorld");
            var md5 = StringExtensions.ToMD5(p.User);
            var ack = Ask(p.Peer, NC_USER_WILL_WORLD_SELECT_REQ, NC_USER_WILL_WORLD_SELECT_ACK);
            // The 16-bit field before the token is not checked.
            ack.ReadUInt16();
            Assert.Equal(md5, ack.ReadString(64));
            TestServer.Login.Expect(NC_LOCAL_ADDTRANSFER_CMD, md5, 64);
        }

        [Fact]
        public void LogoutAndADroppedConnectionTakeTheCharacterOffLine()
        {
            var (a, b, c) = (Player.Online("ChOutA"), Player.Online("ChOutB"), Player.Online("ChOutC"));
            b.Send(NC_USER_NORMALLOGOUT_CMD, (byte)0);
            c.Peer.Client.Dispose();
            // The pause lets the server handle the logout and the dropped socket before the
            // whispers test that both targets are offline.
            Thread.Sleep(500);
            foreach (var target in new[] { b, c })
            {
                Whisper(a, target.Name);
                var fail = a.Expect(NC_ACT_WHISPER_FAIL_ACK);
                Assert.Equal(target.Name, fail.ReadString(20));
                Assert.Equal(1, fail.ReadUInt16());
            }
            b.Send(NC_CHAR_LOGIN_REQ, (byte)0);
            b.Expect(NC_CHAR_LOGIN_ACK);
            Whisper(a, b.Name);
            Assert.Equal(b.Name, a.Expect(NC_ACT_WHISPER_SUCCESS_ACK).ReadString(20));
        }

        [Fact]
        public void OptionBlocksComeBackByteForByteUntilABlockError()
        {
            var p = Player.Online("ChOption");
            // Four blocks of 24, 392, 308 and 86 bytes, where byte i of block k is (i*7+k+1) cut
            // to 8 bits. Block 1 at index 40 gives 282 → 26. Because the blocks differ, a block
            // swapped with another would be caught.
            var blocks = new[] { 24, 392, 308, 86 }.Select((n, k) => Enumerable.Range(0, n).Select(i => (byte)(i * 7 + k + 1)).ToArray()).ToArray();
            p.Send(NC_CHAR_OPTION_SET_SHORTCUTSIZE_CMD, blocks[0]);
            p.Send(NC_CHAR_OPTION_SET_WINDOWPOS_CMD, blocks[1]);
            p.Send(NC_CHAR_OPTION_SET_KEYMAPPING_CMD, blocks[2]);
            p.Send(NC_CHAR_OPTION_IMPROVE_SET_GAMEOPTION_REQ, blocks[3]);
            // Two shortcut entries, each an index byte, a ushort flag and a numeric info value,
            // which read back below as index:flag:info.
            p.Send(NC_CHAR_OPTION_IMPROVE_SET_SHORTCUTDATA_REQ, (byte)2, (byte)5, (ushort)1, 77, (byte)9, (ushort)2, 88);
            var row = "FROM characters WHERE sID = ?";
            for (int round = 0; round < 3; round++)
            {
                // Rounds 0 and 1 expect the stored blocks. Round 2 follows the block error sent in
                // round 1 and expects all-zero blocks of the same sizes.
                var (size, pos) = round < 2 ? (blocks[0], blocks[1]) : (new byte[24], new byte[392]);
                Assert.Equal(size, Ask(p.Peer, NC_CHAR_OPTION_GET_SHORTCUTSIZE_REQ, NC_CHAR_OPTION_GET_SHORTCUTSIZE_ACK).ReadBytes(24));
                Assert.Equal(pos, Ask(p.Peer, NC_CHAR_OPTION_GET_WINDOWPOS_REQ, NC_CHAR_OPTION_GET_WINDOWPOS_ACK).ReadBytes(392));
                if (round == 0)
                {
                    Assert.Equal(blocks[2], (byte[])Db("SELECT bKeyMapping " + row, p.Name));
                    Assert.Equal(blocks[3], (byte[])Db("SELECT bGameOption " + row, p.Name));
                    Assert.Equal("5:1:77 9:2:88", Db("SELECT string_agg(nIndex || ':' || nFlag || ':' || nInfo, ' ' ORDER BY nIndex) FROM char_shortcuts JOIN characters USING (nCharNo) WHERE sID = ?", p.Name));
                }
                if (round == 1)
                    p.Send(NC_CHAR_OPTION_LOGIN_BLOCKDATA_ERR);
                Reselect(p);
            }
            // coalesce is null only when all four option columns are null, so this counts one row
            // only if the error cleared every block and every shortcut.
            Assert.Equal(1L, Db("SELECT count(*) " + row + " AND coalesce(bShortcutSize, bWindowPos, bKeyMapping, bGameOption) IS NULL AND nCharNo NOT IN (SELECT nCharNo FROM char_shortcuts)", p.Name));
        }

        [Fact]
        public void BeautyShopChargesThroughTheZoneAndRefusesAnUnknownStyle()
        {
            var p = Player.Online("ChStyle");
            var info = Ask(p.Peer, NC_CHAR_SET_STYLE_GET_INFO_REQ, NC_CHAR_SET_STYLE_GET_INFO_ACK);
            Assert.Equal(11, info.ReadByte());
            Assert.Equal(new byte[] { 0, 0 }, info.ReadBytes(2));
            Assert.Equal(50000, info.ReadInt64());
            p.Send(NC_CHAR_SET_STYLE_REQ, (byte)0, (byte)3, (byte)2, (byte)1);
            // The charge is requested from the zone as a subtraction for this character, before
            // the client gets its acknowledgement.
            Assert.Equal(45000, TestServer.Zone0.Expect(NC_LOCAL_CHAR_SUB_MONEY_CMD, p.Name, 20).ReadInt64());
            Assert.Equal(0, p.Expect(NC_CHAR_SET_STYLE_ACK).ReadUInt16());
            // Clearing the zone queue makes the ExpectNone that follows see only messages from the
            // refused request.
            TestServer.Zone0.Clear();
            p.Send(NC_CHAR_SET_STYLE_REQ, (byte)0, (byte)9, (byte)2, (byte)1);
            Assert.Equal(1, p.Expect(NC_CHAR_SET_STYLE_ACK).ReadUInt16());
            TestServer.Zone0.ExpectNone(NC_LOCAL_CHAR_SUB_MONEY_CMD);
            // The refused style 9 leaves the values from the accepted request in place.
            Assert.Equal("3 2 1", Db("SELECT nHair || ' ' || nFace || ' ' || nVoice FROM characters WHERE sID = ?", p.Name));
        }

        [Fact]
        public void WhisperReachesTheTargetWithItsItemLinks()
        {
            var (a, b) = (Player.Online("ChWhispA"), Player.Online("ChWhispB"));
            Whisper(a, b.Name, 1, new byte[] { 4, 5, 6 });
            var cmd = b.Expect(NC_ACT_WHISPER_CMD);
            Assert.Equal(a.Name, cmd.ReadString(20));
            Assert.Equal(5, cmd.ReadByte());
            Assert.Equal("hello", cmd.ReadString(5));
            // The receiver gets the link count followed by the link bytes: 1 then 4, 5, 6.
            Assert.Equal(new byte[] { 1, 4, 5, 6 }, cmd.ReadBytes(cmd.RemainingBytes));
            Assert.Equal(b.Name, a.Expect(NC_ACT_WHISPER_SUCCESS_ACK).ReadString(20));
        }

        [Fact]
        public void PrisonAnswersOnlyWithoutPrisonTime()
        {
            var p = Player.Online("ChPrison");
            var ack = Ask(p.Peer, NC_PRISON_GET_REQ, NC_PRISON_GET_ACK);
            Assert.Equal(1, ack.ReadUInt16());
            Assert.Equal(0, ack.ReadInt32());
            Db("UPDATE characters SET nPrisonTime = 30 WHERE sID = ?", p.Name);
            Reselect(p);
            p.Send(NC_PRISON_GET_REQ);
            // With prison time set and reloaded, the server no longer answers the request.
            p.Peer.ExpectNone(NC_PRISON_GET_ACK);
        }
    }
}
