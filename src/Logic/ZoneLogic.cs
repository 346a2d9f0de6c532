/*
 * Registers a zone server connection, refusing a duplicate client or zone number.
 */
using REDLib.Local;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Sources;
using WorldManagerServer.Services;

namespace WorldManagerServer.Logic
{
    internal static class ZoneLogic
    {
        internal static void RegisterZone(Client Client, byte Number, string IP, int Port)
        {
            // For example, if zone 3 is already registered, another request for 3 gets a false ack
            // and nothing is stored; the true ack comes only after RegisterZone.
            if (ZoneService.Zones.Exists(x => x.Client == Client || x.Number == Number))
            {
                new PROTO_NC_LOCAL_REGISTERZONE_ACK(false).SendLocal(Client);
                return;
            }
            ZoneService.RegisterZone(Client, Number, IP, Port);
            new PROTO_NC_LOCAL_REGISTERZONE_ACK(true).SendLocal(Client);
        }
    }
}
