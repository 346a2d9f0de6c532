/*
 * Decodes client friend-list messages into FriendLogic calls. The acting side is taken from the
 * sender's own character, not from any name it sent. Set, confirm and delete requests each read
 * two 20-byte names, the points request is answered directly, and the find request carries no
 * payload.
 */
using WorldManagerServer.Logic;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Friend;

namespace WorldManagerServer.Handlers
{
    public static class FriendHandlers
    {
        [MessageHandler(NETCOMMAND.NC_FRIEND_SET_REQ)]
        public static void NC_FRIEND_SET_REQ(NetworkMessage msg)
        {
            // Both names are read as 20-byte fields even when unused, keeping the stream position
            // aligned with the message layout; the request is the sending client's own.
            var InitiatorName = msg.ReadString(20);
            var TargetName = msg.ReadString(20);

            FriendLogic.Add(msg.Client.WMCharacter.Name, TargetName);
        }

        [MessageHandler(NETCOMMAND.NC_FRIEND_SET_CONFIRM_ACK)]
        public static void NC_FRIEND_SET_CONFIRM_ACK(NetworkMessage msg)
        {
            var InitiatorName = msg.ReadString(20);
            var TargetName = msg.ReadString(20);
            // The confirmation flag comes after both 20-byte name fields, so it can only be read
            // once they are consumed.
            var Confirmed = msg.ReadBoolean();

            // The confirming side is the sending client's own character.
            FriendLogic.Confirm(msg.Client.WMCharacter.Name, TargetName, Confirmed);
        }

        [MessageHandler(NETCOMMAND.NC_FRIEND_POINT_REQ)]
        public static void NC_FRIEND_POINT_REQ(NetworkMessage msg)
        {
            // Replies straight from the character's FriendPoints without going through
            // FriendLogic.
            new PROTO_NC_FRIEND_POINT_ACK(msg.Client.WMCharacter.FriendPoints).Send(msg.Client);
        }

        [MessageHandler(NETCOMMAND.NC_FRIEND_DEL_REQ)]
        public static void NC_FRIEND_DEL_REQ(NetworkMessage msg)
        {
            var InitiatorName = msg.ReadString(20);
            var TargetName = msg.ReadString(20);

            // Unlike Add and Confirm, Delete receives the whole character object rather than just
            // its name.
            FriendLogic.Delete(msg.Client.WMCharacter, TargetName);
        }


        [MessageHandler(NETCOMMAND.NC_FRIEND_FIND_FRIENDS_REQ)]
        public static void NC_FRIEND_FIND_FRIENDS_REQ(NetworkMessage msg)
        {
            FriendLogic.FindFriends(msg.Client.WMCharacter);
        }
    }
}
