/*
 * Does per-pass connection housekeeping: logs out or unregisters cut and force-closed clients,
 * heartbeats quiet connections and drops unresponsive ones, expires stale transfers, and
 * unregisters zones whose client is disconnected. Each section works on shared static collections
 * and clears or prunes them.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Extensions;
using REDLib.Local;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Misc;
using WorldManagerServer.Logic;
using WorldManagerServer.Services;
using System.Collections.Generic;
using System.Linq;

namespace WorldManagerServer.Engines
{
    public class MiscEngine : IEngine
    {
        public void Main(long now)
        {
            //Cut Clients
            for (var i = Client.CutClients.UpperBound; i >= 0; i--)
            {
                var client = Client.CutClients[i];
                // A cut client with no character has every zone tied to it removed instead.
                if (client.WMCharacter != null)
                    CharacterLogic.Logout(client.WMCharacter);
                else
                {
                    ZoneService.Zones.RemoveAll(zone => zone.Client == client);
                }
            }
            Client.CutClients.Clear();


            //Force Closed Clients
            for (int i = Client.ForceClosedClients.GetUpperBound(); i >= 0; i--)
            {
                var client = Client.ForceClosedClients[i];
                // Only clients with a character are logged out and disposed; the rest are still
                // cleared from the list below.
                if (client.WMCharacter != null)
                {
                    CharacterLogic.Logout(client.WMCharacter);
                    client.Dispose();
                }
            }
            Client.ForceClosedClients.Clear();

            //Ping
            var pingingClients = new FastList<Client>(PingService.GetClientsToPing().Where(entry => now - entry.Value >= 12000).Select(entry => entry.Key));
            for (int i = pingingClients.GetUpperBound(); i >= 0; i--)
            {
                var client = pingingClients[i];
                if (!client.IsConnected)
                {
                    PingService.GetClientsToPing().Remove(client);
                    continue;
                }
                // With now 30000, LastPing 10000 is 20000 behind and disconnects, while LastPing
                // 20000 gets a heartbeat.
                if (now - client.LastPing >= 15000)
                {
                    REDLib.Debugging.Log.Warn($"Disconnecting {client.WMCharacter?.Name} due to a ping timeout");
                    PingService.GetClientsToPing().Remove(client);
                    client.Disconnect();
                    continue;
                }
                new PROTO_NC_MISC_HEARTBEAT_REQ().Send(client, true);
                PingService.GetClientsToPing()[client] = now; //So we don't ping repeatedly
            }

            //Transfers
            var deadTransfers = new FastList<string>(TransferService.GetTransfers().Where(entry => now - entry.Value >= 7000).Select(entry => entry.Key));
            for (var i = deadTransfers.UpperBound; i >= 0; i--)
            {
                TransferService.GetTransfers().Remove(deadTransfers[i]);
            }

            //Characters will not log out but not send a ping to the server. At least is removed from the count of zones.
            ZoneService.Zones.Where(x => !x.Client.IsConnected).ToFastList().ForEach(ZoneService.UnregisterZone);
        }
    }
}
