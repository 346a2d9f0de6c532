/*
 * Handles connection upkeep: the client's chosen encryption table index, game-time queries
 * answered with the server's local time, and heartbeat replies.
 */
using System;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Misc;

namespace WorldManagerServer.Handlers
{
    public static class MiscHandlers
    {
        [MessageHandler(NETCOMMAND.NC_MISC_SEED_ACK)]
        public static void NC_MISC_SEED_ACK(NetworkMessage msg)
        {
            var TableIndex = msg.ReadUInt16();
            msg.Client.SetEncryptionTableIndex(TableIndex);
        }

        [MessageHandler(NETCOMMAND.NC_MISC_GAMETIME_REQ)]
        public static void NC_MISC_GAMETIME_REQ(NetworkMessage msg)
        {
            new PROTO_NC_MISC_GAMETIME_ACK(new DateTimeOffset(DateTime.Now)).Send(msg.Client);
        }

        [MessageHandler(NETCOMMAND.NC_MISC_HEARTBEAT_ACK)]
        public static void NC_MISC_HEARTBEAT_ACK(NetworkMessage msg)
        {
            // Stamps LastPing with the platform clock in milliseconds each time a heartbeat reply
            // arrives.
            msg.Client.LastPing = REDLib.Platform.Time.Milliseconds();
        }
    }
}
