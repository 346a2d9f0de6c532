/*
 * Handles a request to move a character to a map. It finds the zone server hosting the map and
 * reserves an instance handle, then replies to the character's current zone with
 * PROTO_NC_LOCAL_MAP_LINK_ACK. Reply code 0 carries the handle and the requested mode, 1 means no
 * zone was found, and 2 means no handle was left.
 */
using System.Collections.Concurrent;
using REDLib.Networking.Messages.Structures.Local;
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
    static class LinkService {
        internal static void LinkTo (WMCharacter character, string mapIndx, int x, int y, int d, byte mode) {
            Map map;
            // An unknown map index returns without any reply.
            if (!Program.MapInfo.TryGetValue (mapIndx, out map))
                return;

            var zone = ZoneService.Zones.Filter (o => o.Number == map.Field.ZoneNo)[0];
            if (zone == null) {
                Log.Warn ($"Zone for map instance null or not online -> {mapIndx}");
                // Both failure replies carry handle 0 and mode 1 instead of the caller's mode.
                new PROTO_NC_LOCAL_MAP_LINK_ACK (1, character.Name, mapIndx, x, y, d, 0, 1).SendLocal (character.ZoneHandle.Client);
                return;
            }

            int instanceHandle;
            if (!MapService.StartInstance (map.IndxName, out instanceHandle)) {
                Log.Warn ($"No more handles available to create a map instance. -> {mapIndx}");
                new PROTO_NC_LOCAL_MAP_LINK_ACK (2, character.Name, mapIndx, x, y, d, 0, 1).SendLocal (character.ZoneHandle.Client);
                return;
            }

            new PROTO_NC_LOCAL_MAP_LINK_ACK (0, character.Name, mapIndx, x, y, d, instanceHandle, mode).SendLocal (character.ZoneHandle.Client);
        }
    }
}
