/*
 * Tracks login tokens that are the MD5 of a user name. TransferClientToLogin sends the token to
 * the login server and to the client. AddTransfer records incoming tokens with their arrival time,
 * and AccountLogic.Login checks and removes them through GetTransfers.
 */
using REDLib.Networking.Messages.Structures.User;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Enums;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.KQ;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.World;
using REDLib.Local;

namespace WorldManagerServer.Services
{
    static class TransferService {
        private static readonly FastDictionary<string, long> ActiveTransfers = new FastDictionary<string, long> ();

        internal static void AddTransfer (string validate_new) {
            // A repeated token keeps its original arrival time.
            if (ActiveTransfers.ContainsKey (validate_new))
                return;

            ActiveTransfers.Add (validate_new, REDLib.Platform.Time.Milliseconds ());
        }

        internal static FastDictionary<string, long> GetTransfers () {
            return ActiveTransfers;
        }

        internal static void TransferClientToLogin (Client client) {
            // The MD5 of the user name is the token that AccountLogic.Login later compares.
            string encryptedUserName = REDLib.Extensions.StringExtensions.ToMD5 (client.Account.Username);

            new PROTO_NC_LOCAL_ADDTRANSFER_CMD (encryptedUserName).SendLocal (Program.ServerInstance.LoginServer);
            new PROTO_NC_USER_WILL_WORLD_SELECT_ACK (7768, encryptedUserName).Send (client);
        }
    }
}
