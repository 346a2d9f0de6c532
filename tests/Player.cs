using System;
using System.Threading;
using REDLib.Extensions;
using REDLib.Networking.Messages;

namespace WorldManagerServer.Tests
{
    /// <summary>
    /// A game client stand-in with an account and one character on line, brought there the
    /// way a player gets there: transfer from the login server, world login, create, select.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Appended to every test's names, so a rerun on the same database meets no old rows.
        /// </summary>
        public static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 4);

        public Peer Peer { get; private set; }
        public string Name { get; private set; }
        public string User { get; private set; }

        public static Player LoginWorld(string user)
        {
            user += Run;
            TestServer.Scalar("SELECT nAccountNo FROM p_Account_Create(?)", user);
            var token = StringExtensions.ToMD5(user);
            TestServer.Login.Send(NETCOMMAND.NC_LOCAL_ADDTRANSFER_CMD, token, 64);
            Thread.Sleep(100);
            var peer = Peer.Connect(TestServer.ClientPort);
            peer.Send(NETCOMMAND.NC_USER_LOGINWORLD_REQ, user, 256, token, 64);
            peer.Expect(NETCOMMAND.NC_USER_LOGINWORLD_ACK);
            return new Player { Peer = peer, User = user };
        }

        /// <summary>
        /// A new character of this level and class in slot 0, on line in the map its tutorial
        /// skip leads to (served by zone 0).
        /// </summary>
        public static Player Online(string name, byte level = 1, byte charClass = 1, byte gender = 0)
        {
            var player = LoginWorld(name);
            player.Name = name + Run;
            player.Peer.Send(NETCOMMAND.NC_AVATAR_CREATE_REQ, (byte)0, player.Name, 20, gender, (byte)0, (byte)0, charClass);
            player.Peer.Expect(NETCOMMAND.NC_AVATAR_CREATE_SUCC_ACK);
            TestServer.Scalar("UPDATE characters SET nLevel = ? WHERE sID = ?", (int)level, player.Name);
            player.Select();
            return player;
        }

        public void Select()
        {
            Peer.Send(NETCOMMAND.NC_CHAR_LOGIN_REQ, (byte)0);
            Peer.Expect(NETCOMMAND.NC_CHAR_TUTORIAL_POPUP_REQ);
            Peer.Send(NETCOMMAND.NC_CHAR_TUTORIAL_POPUP_ACK, false);
            Peer.Expect(NETCOMMAND.NC_CHAR_LOGIN_ACK);
        }

        /// <summary>
        /// Back at character select; the game time reply comes after the logout is handled.
        /// </summary>
        public void Logout()
        {
            Send(NETCOMMAND.NC_USER_NORMALLOGOUT_CMD, (byte)0);
            Send(NETCOMMAND.NC_MISC_GAMETIME_REQ);
            Expect(NETCOMMAND.NC_MISC_GAMETIME_ACK);
        }

        public void Relogin()
        {
            Send(NETCOMMAND.NC_CHAR_LOGIN_REQ, (byte)0);
            Expect(NETCOMMAND.NC_CHAR_LOGIN_ACK);
        }

        public void Send(NETCOMMAND command, params object[] fields) => Peer.Send(command, fields);

        public NetworkMessage Expect(NETCOMMAND command) => Peer.Expect(command);
    }
}
