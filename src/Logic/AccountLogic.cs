/*
 * Accepts a world login only if the token is a pending transfer equal to the MD5 of the user name
 * and the account loads, then starts ping tracking and acknowledges the login.
 */
using System.Collections.Generic;
using REDLib.Networking.Messages.Structures.User;
using WorldManagerServer.Services;
using REDLib.Collections;
using REDLib.Platform;
using REDLib.Debugging;
using REDLib.GameObjects.Characters;
using REDLib.Networking;
using REDLib.Networking.Messages;

namespace WorldManagerServer.Logic
{
    static class AccountLogic
    {
        internal static void Login (Client client, string userName, string validateNew)
        {
            // The token is removed before the hash and account checks, so a later failed check
            // still consumes it.
            if (
                    !TransferService.GetTransfers ().ContainsKey (validateNew) ||
                    !TransferService.GetTransfers ().Remove (validateNew) ||
                    REDLib.Extensions.StringExtensions.ToMD5 (userName) != validateNew ||
                    !AccountService.LoadAccount (client, userName)
                )
                return;

            client.LastPing = Time.Milliseconds ();
            PingService.AddClientToPing (client);
            new PROTO_NC_USER_LOGINWORLD_ACK (client).Send (client);
        }
    }
}
