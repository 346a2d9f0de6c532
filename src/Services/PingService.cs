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
        private static readonly FastDictionary<REDLib.Networking.Client, long> ActiveClientsToPing = new FastDictionary<REDLib.Networking.Client, long> ();

        internal static void AddClientToPing (REDLib.Networking.Client Client) {
            if (ActiveClientsToPing.ContainsKey (Client))
                return;

            ActiveClientsToPing.Add (Client, Time.Milliseconds ());
        }

        internal static FastDictionary<REDLib.Networking.Client, long> GetClientsToPing () {
            return ActiveClientsToPing;
        }
    }
}
