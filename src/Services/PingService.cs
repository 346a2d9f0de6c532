/*
 * Keeps the clients to be pinged, each mapped to the millisecond time it was added. The dictionary
 * itself is handed out to whatever code does the pinging.
 */
using REDLib.Platform;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Enums;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.KQ;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.User;
using REDLib.Party;
using REDLib.World;
using REDLib.Local;

namespace WorldManagerServer.Services
{
    static class PingService {
        private static readonly FastDictionary<Client, long> ActiveClientsToPing = new FastDictionary<Client, long> ();

        internal static void AddClientToPing (Client Client) {
            // A client that is already present keeps its first timestamp.
            if (ActiveClientsToPing.ContainsKey (Client))
                return;

            ActiveClientsToPing.Add (Client, Time.Milliseconds ());
        }

        internal static FastDictionary<Client, long> GetClientsToPing () {
            return ActiveClientsToPing;
        }
    }
}
