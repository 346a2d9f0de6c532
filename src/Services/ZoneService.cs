/*
 * Keeps the list of connected zone servers. Registration announces the new zone to every zone
 * already listed and then adds it, all under a lock on the list. Unregistering removes a listed
 * zone and sends nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Enums;
using REDLib.Extensions;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Local;

namespace WorldManagerServer.Services
{
    static class ZoneService {
        internal static FastList<Zone> Zones = new FastList<Zone>();

        internal static void RegisterZone (Client Client, byte ZoneNo, string IP, int Port) {
            Zone NewZone = new Zone () { Client = Client, Number = ZoneNo, IPAddress = IP, Port = Port };

            lock (Zones) {
                // Existing zones are told before the new zone is added, so the newcomer is not
                // sent its own registration.
                Zones.ForEach (delegate (Zone Zone) {
                    new PROTO_NC_LOCAL_REGISTERZONE_CMD (NewZone).SendLocal (Zone.Client);
                });
                Zones.Add (NewZone);
            }
        }

        internal static void UnregisterZone (Zone Zone) {
            if (!Zones.Contains (Zone))
                return;
            Zones.Remove (Zone);
        }
    }
}
