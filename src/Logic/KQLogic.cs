/*
 * Handles players joining and leaving quest instances held by KQEngine. UpdateKQList sends the
 * full instance list once per character, guarded by HasReceivedKQInstances. Join and Cancel keep
 * kq.Joined and the character's KQ and KQHandle in step, call KQEngine.Update, and broadcast the
 * new join list. Join starts the quest through KQService once it is full.
 */
using System.Linq;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.KQ;
using REDLib.Networking.Messages.Structures.KQ;
using WorldManagerServer.Engines;
using WorldManagerServer.Services;

namespace WorldManagerServer.Logic
{
    internal static class KQLogic
    {
        internal static void UpdateKQList(WMCharacter character)
        {
            // Pending changes in KQsToUpdate go to every online character on each call.
            if (character.KQsToUpdate.Count > 0)
            {
                new PROTO_NC_KQ_LIST_UPDATE_ACK(character.KQsToUpdate)
                    .Send(CharacterService.OnlineCharacters.ToArray());
            }

            if (character.HasReceivedKQInstances) return;

            character.HasReceivedKQInstances = true;

            new PROTO_NC_KQ_LIST_TIME_ACK(KQEngine.LastUpdate)
                .Send(character);

            var kqs = KQEngine.Instances.Values.ToFastList();

            var instanceCount = kqs.Count;

            // Sends instances in batches from a moving offset, Count minus what is left. For
            // example, 250 instances go out as 112, 112 and 26.
            while (instanceCount > 0)
            {
                var subList = kqs.Skip(kqs.Count - instanceCount).ToFastList().Take(112);
                instanceCount -= subList.Count;

                new PROTO_NC_KQ_LIST_ADD_ACK(subList)
                    .Send(character);
            }

            // Afterwards lists only the instances still waiting for players.
            new PROTO_NC_KQ_JOINING_ALARM_LIST(kqs.Filter(kq => kq.Status == KQStatus.Waiting))
                .Send(character);
        }

        /// <summary>
        /// Checks run in order, and the first failure replies with its code. A character already in
        /// any quest is refused even if otherwise eligible.
        /// </summary>
        internal static void Join(WMCharacter character, int kqHandle)
        {
            if (!KQEngine.Instances.TryGetValue(kqHandle, out var kq) ||
                kq.Status != KQStatus.Waiting)
            {
                new PROTO_NC_KQ_JOIN_ACK(kqHandle, 2450)
                    .Send(character);
                return;
            }

            if (kq.Joined.Count >= kq.KQ.MaxPlayerCount)
            {
                new PROTO_NC_KQ_JOIN_ACK(kqHandle, 2451)
                    .Send(character);
                return;
            }

            if (!character.Level.IsBetween(kq.KQ.MinLevel, kq.KQ.MaxLevel))
            {
                new PROTO_NC_KQ_JOIN_ACK(kqHandle, 2453)
                    .Send(character);
                return;

            }

            if (!kq.KQ.UseClasses.Contains(character.Class))
            {
                new PROTO_NC_KQ_JOIN_ACK(kqHandle, 2454)
                    .Send(character);
                return;

            }

            // The demanded gender is offset by one from the character's. With Any excluded, a
            // demand stored as 2 matches a character gender of 1.
            if (kq.KQ.DemandGender != KQGender.Any && (byte)kq.KQ.DemandGender - 1 != (byte)character.Gender)
            {
                new PROTO_NC_KQ_JOIN_ACK(kqHandle, 2455)
                    .Send(character);
                return;
            }

            if (character.KQ != null || kq.Joined.Exists(j => j.Name == character.Name))
            {
                new PROTO_NC_KQ_JOIN_ACK(kqHandle, 2458)
                    .Send(character);
                return;
            }

            // The links are set before the broadcast, so the list sent already includes the new
            // player.
            character.KQ = kq;
            character.KQHandle = kq.Handle;

            kq.Joined.Add(character);

            KQEngine.Update(kq);

            new PROTO_NC_KQ_JOIN_LIST_ACK(12568, kq)
                .Broadcast(kq, false);

            new PROTO_NC_KQ_JOIN_ACK(kqHandle, 2449)
                .Send(character);

            // Reaching the cap starts the quest. IsStarting stops a start that is already under
            // way from being triggered again.
            if (kq.Joined.Count >= kq.KQ.MaxPlayerCount && !kq.IsStarting)
            {
                KQService.Start(kq);
            }
            
        }

        /// <summary>
        /// Removes the character from its own quest and resets the handle to -1; any other handle
        /// is refused as unknown.
        /// </summary>
        internal static void Cancel(WMCharacter character, int handle)
        {
            if (!KQEngine.Instances.TryGetValue(handle, out var kq) || character.KQ != kq)
            {
                new PROTO_NC_KQ_JOIN_CANCEL_ACK(handle, 2466)
                    .Send(character);
                return;
            }

            kq.Joined.Remove(character);
            KQEngine.Update(kq);

            character.KQ = null;
            character.KQHandle = -1;

            new PROTO_NC_KQ_JOIN_LIST_ACK(12568, kq)
                .Broadcast(kq, false);

            new PROTO_NC_KQ_JOIN_CANCEL_ACK(handle, 2465)
                .Send(character);
        }

        /// <summary>
        /// A known handle gets 12568 and the quest's list; an unknown one gets 12569 with no quest.
        /// </summary>
        internal static void PlayerList(WMCharacter character, int handle)
        {
            if (!KQEngine.Instances.TryGetValue(handle, out var kq))
            {
                new PROTO_NC_KQ_JOIN_LIST_ACK(12569, null)
                    .Send(character);
                return;
            }

            new PROTO_NC_KQ_JOIN_LIST_ACK(12568, kq)
                .Send(character);
        }
    }
}
