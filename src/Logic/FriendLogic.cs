/*
 * Handles friend requests, confirmations, deletions, friend searches and friend-point reward draws
 * for characters, replying to clients with protocol messages. Add records the requester's name in
 * the target's ActiveFriendRequests and asks the target to confirm. Confirm must follow: it
 * consumes that pending entry, stores the friendship through FriendService and updates both
 * in-memory friend lists. Delete reverses a friendship in FriendService and in both lists. The
 * methods share state held in CharacterService.OnlineCharactersByName, FriendService.Friends and
 * each character's ActiveFriendRequests.
 */
namespace WorldManagerServer.Logic
{
    #region Using Directives

    using System;
    using System.Linq;
    using REDLib.Collections;
    using REDLib.GameObjects.Characters;
    using REDLib.GameObjects.Items;
    using REDLib.Mathematics;
    using REDLib.Networking.Messages.Structures.Friend;
    using REDLib.Networking.Messages.Structures.Local;
    using Services;

    #endregion

    /// <summary>
    ///     Provides structure and methods for friend logic.
    /// </summary>
    static class FriendLogic
    {
        /// <summary>
        ///     Adds a friend.
        /// </summary>
        /// <param name="charName"> The name of the character. </param>
        /// <param name="friendName"> The name of the friend. </param>
        internal static void Add(string charName, string friendName)
        {
            // An unknown or offline requester gets no reply, since there is no character to send
            // it to.
            if (CharacterService.OnlineCharactersByName.TryGetValue(charName, out WMCharacter @char) is false)
            {
                return;
            }

            // Each refusal below sends its own result code to the requester and returns before any
            // state changes.
            if (@char.Friends.Exists(f => f.Name == friendName) is true)
            {
                new PROTO_NC_FRIEND_SET_ACK(charName, friendName, 2373).Send(@char, true);
                return;
            }

            // The target must be online; requests to offline characters are refused, not queued.
            if (CharacterService.OnlineCharactersByName.TryGetValue(friendName, out WMCharacter friend) is false)
            {
                new PROTO_NC_FRIEND_SET_ACK(charName, friendName, 2374).Send(@char, true);
                return;
            }

            // Pending requests are kept on the target, keyed by the requester's name, so a second
            // request from the same requester while one is pending is refused.
            if (friend.ActiveFriendRequests.Contains(charName) is true)
            {
                new PROTO_NC_FRIEND_SET_ACK(charName, friendName, 2380).Send(@char, true);
                return;
            }

            // Confirm checks for and removes this entry; without it the target's answer is
            // ignored.
            friend.ActiveFriendRequests.Add(charName);

            new PROTO_NC_FRIEND_SET_CONFIRM_REQ(friendName, charName).Send(friend, true);

            new PROTO_NC_FRIEND_SET_ACK(charName, friendName, 2369).Send(@char, true);
        }

        /// <summary>
        ///     Confirms a friend request initiated.
        /// </summary>
        /// <param name="friendName"> The name of the friend. </param>
        /// <param name="charName"> The name of the character. </param>
        /// <param name="didAccept"> A indicator of whether the request was accepted. </param>
        internal static void Confirm(string friendName, string charName, bool didAccept)
        {
            // Here friendName is the character that received the request and charName is the
            // requester.
            if (CharacterService.OnlineCharactersByName.TryGetValue(friendName, out WMCharacter friend) is false)
            {
                return;
            }

            if (friend.ActiveFriendRequests.Contains(charName) is false)
            {
                return;
            }

            // The entry is removed before the accept or refuse branch, so either answer consumes
            // it, and a repeated answer stops at the check above.
            friend.ActiveFriendRequests.Remove(charName);

            // The lookup result is not checked, so chr may be null, and each message to the
            // requester is guarded.
            FriendService.Friends.TryGetValue(charName, out Friend chr);

            if (didAccept is false)
            {
                if (chr?.Character != null)
                {
                    new PROTO_NC_FRIEND_REFUSE_CMD(friendName).Send(chr.Character, true);
                }

                return;
            }

            // FriendService.Add returning 2 reports code 2375 to the accepting character, and
            // returning 3 reports it to the requester. Any other value is treated as success.
            int result = FriendService.Add(CharacterService.GetCharNo(charName),
                                           CharacterService.GetCharNo(friendName));

            if (result == 2)
            {
                new PROTO_NC_FRIEND_SET_ACK(friendName, charName, 2375).Send(friend, true);
                return;
            }

            if (result == 3)
            {
                if (chr?.Character != null)
                {
                    new PROTO_NC_FRIEND_SET_ACK(charName, friendName, 2375).Send(chr.Character, true);
                }

                return;
            }

            // The in-memory lists are updated only after FriendService.Add succeeds, so they match
            // the stored result.
            chr?.Character?.Friends.Add(friend.Friend);
            friend.Friends.Add(chr);

            if (chr?.Character != null)
            {
                new PROTO_NC_FRIEND_ADD_CMD(friend.Friend).Send(chr.Character, true);
            }

            new PROTO_NC_FRIEND_ADD_CMD(chr).Send(friend, true);
        }

        /// <summary>
        ///     Deletes a friend.
        /// </summary>
        /// <param name="character"> The character. </param>
        /// <param name="friendName"> The name of the friend. </param>
        internal static void Delete(WMCharacter character, string friendName)
        {
            // Nothing happens unless the name is known to FriendService and that entry is in the
            // character's own list, so deleting a non-friend is silent.
            if (FriendService.Friends.TryGetValue(friendName, out Friend chr) is false
                || character.Friends.Contains(chr) is false)
            {
                return;
            }

            // The stored record is removed first. The other side's list is changed only when its
            // Character is loaded.
            FriendService.Delete(character.CharNo, chr.CharNo);

            character.Friends.Remove(chr);
            chr.Character?.Friends.Remove(character.Friend);

            if (character.Friend != null && character.Friend.IsOnline)
            {
                new PROTO_NC_FRIEND_DEL_ACK(character.Name, friendName, 2385).Send(character, true);
            }

            if (chr.IsOnline)
            {
                new PROTO_NC_FRIEND_DEL_CMD(character.Name).Send(chr.Character, true);
            }
        }

        /// <summary>
        ///     Finds an assortment of online friends based on the level difference.
        /// </summary>
        /// <param name="character"> The character. </param>
        internal static void FindFriends(WMCharacter character)
        {
            // This keeps every known entry except the caller that is online, not yet a friend and
            // within FriendLvDiff levels. For example, with FriendLvDiff 5 and caller level 30,
            // levels 25 to 35 pass.
            FastList<Friend> onlineFriends = new FastList<Friend>(FriendService.Friends.Values)
                .Filter(f => f.Name != character.Name && f.IsOnline is true && character.Friends.Contains(f) is false
                             && Math.Abs(f.Level - character.Level) <= Program.SingleData["FriendLvDiff"]);

            // The 50-entry cap is applied before sorting. The sort is by signed level difference:
            // for caller level 30 and candidates 28, 33 and 30, the differences -2, 3 and 0 give
            // the order 28, 30, 33.
            onlineFriends = new FastList<Friend>(onlineFriends.Take(50));
            onlineFriends.Sort((f1, f2) => (f1.Level - character.Level).CompareTo(f2.Level - character.Level));

            new PROTO_NC_FRIEND_FIND_FRIENDS_ACK(14016, onlineFriends).Send(character, true);
        }

        /// <summary>
        ///     Uses the friend points for a reward.
        /// </summary>
        /// <param name="charName"> The name of the character. </param>
        internal static void UseFriendPoints(string charName)
        {
            if (CharacterService.OnlineCharactersByName.TryGetValue(charName, out WMCharacter @char) is false
                || @char.FriendPoints < Program.SingleData["FriendUsePoint"])
            {
                return;
            }

            // This is a weighted draw with rnd in [0, maxRate), walking the table from its upper
            // bound down. With rates [50,30,20] and rnd 35, index 2 leaves 15, and at index 1 15
            // is below 30, so index 1 is chosen.
            int maxRate = Program.FriendPointReward.Sum(fpr => fpr.Rate), rnd = Mathd.Rnd.Next(maxRate);
            FriendPointReward reward = null;

            for (int i = Program.FriendPointReward.GetUpperBound(); i >= 0; i--)
            {
                FriendPointReward tmpReward = Program.FriendPointReward[i];

                if (rnd < tmpReward.Rate)
                {
                    reward = tmpReward;
                    break;
                }

                rnd -= tmpReward.Rate;
            }

            // With an empty table or all rates zero, nothing is chosen and no points are spent.
            if (reward is null)
            {
                return;
            }

            // Points are deducted before the reward acknowledgement goes to the character's zone,
            // and Math.Max keeps the value from going below zero before the ushort cast.
            FriendService.SetFriendPoints(@char, (ushort)Math.Max(0, @char.FriendPoints - Program.SingleData["FriendUsePoint"]));
            new PROTO_NC_LOCAL_UES_FRIEND_POINT_ACK(@char, reward).SendLocal(@char.ZoneHandle.Client, true);
        }
    }
}
