/*
 * Decodes party messages into PartyLogic calls, with the sender's character as the actor and,
 * where present, one 20-byte name. In the two join-propose answers, the name identifies the
 * inviter whose invitation is being answered.
 */
using WorldManagerServer.Logic;
using REDLib.Networking.Messages;

namespace WorldManagerServer.Handlers
{
    public static class PartyHandlers
    {
        [MessageHandler(NETCOMMAND.NC_PARTY_JOIN_REQ)]
        public static void NC_PARTY_JOIN_REQ(NetworkMessage msg)
        {
            var Target = msg.ReadString(20);

            PartyLogic.Invite(msg.Client.WMCharacter, Target);
        }

        [MessageHandler(NETCOMMAND.NC_PARTY_JOINPROPOSE_REJECT_ACK)]
        public static void NC_PARTY_JOINPROPOSE_REJECT_ACK(NetworkMessage msg)
        {
            var Inviter = msg.ReadString(20);

            // Reject and allow share the same layout, and only the PartyLogic method called
            // differs.
            PartyLogic.RejectInvite(msg.Client.WMCharacter, Inviter);
        }

        [MessageHandler(NETCOMMAND.NC_PARTY_JOINPROPOSE_ALLOW_ACK)]
        public static void NC_PARTY_JOINPROPOSE_ALLOW_ACK(NetworkMessage msg)
        {
            var Inviter = msg.ReadString(20);

            PartyLogic.AcceptInvite(msg.Client.WMCharacter, Inviter);
        }

        [MessageHandler(NETCOMMAND.NC_PARTY_LEAVE_REQ)]
        public static void NC_PARTY_LEAVE_REQ(NetworkMessage msg)
        {
            // Leaving carries no payload.
            PartyLogic.Leave(msg.Client.WMCharacter);
        }

        [MessageHandler(NETCOMMAND.NC_PARTY_KICKOFF_REQ)]
        public static void NC_PARTY_KICKOFF_REQ(NetworkMessage msg)
        {
            var Target = msg.ReadString(20);

            // Kicking and master changes both read just the target's 20-byte name.
            PartyLogic.Kick(msg.Client.WMCharacter, Target);
        }

        [MessageHandler(NETCOMMAND.NC_PARTY_CHANGEMASTER_REQ)]
        public static void NC_PARTY_CHANGEMASTER_REQ(NetworkMessage msg)
        {
            var Target = msg.ReadString(20);

            PartyLogic.ChangeMaster(msg.Client.WMCharacter, Target);
        }
    }
}
