/*
 * Moves kingdom quest instances through their timed states on each Main call and notifies online
 * players. Over a snapshot of Instances, quests whose wait has elapsed start if enough players
 * joined or are queued for rescheduling, and idle quests past their start time become Announced.
 * Queued reschedules and updates are then flushed in bulk.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Extensions;
using REDLib.Guild;
using REDLib.GameObjects.Characters;
using REDLib.KQ;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.KQ;
using WorldManagerServer.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace WorldManagerServer.Engines
{
    public class KQEngine : IEngine
    {
        public static DateTime LastUpdate { get; set; } = DateTime.Now;

        public static volatile FastConcurrentDictionary<int, KingdomQuestInstance> Instances = new FastConcurrentDictionary<int, KingdomQuestInstance>();
        /// <summary>
        /// Preloaded with handles 1 through 65535; 0 is never in the queue.
        /// </summary>
        public static readonly Queue<ushort> Handles = new Queue<ushort>(Enumerable.Range(1, ushort.MaxValue).Select(i => (ushort)i));
        public static volatile FastList<KingdomQuestInstance> Rescheduled = new FastList<KingdomQuestInstance>();
        private static volatile FastList<KingdomQuestInstance> InstancesToReschedule = new FastList<KingdomQuestInstance>();
        private static volatile FastList<KingdomQuestInstance> InstancesToUpdate = new FastList<KingdomQuestInstance>();
        public void Main(long now)
        {
			var instances = new FastList<KingdomQuestInstance>(Instances.Values);
            for (var i = 0; i < instances.Count; i++)
            {
                var kq = instances[i];
                if (kq.Status == KQStatus.Ending)
                    continue;
                // The wait is in minutes, so StartWaitTime 5 with StartTime 20:00 acts from 20:05;
                // instances with IsStarting set are passed over.
                if ((DateTime.Now - kq.StartTime).TotalMinutes >= kq.KQ.StartWaitTime && !kq.IsStarting)
                {
                    if (kq.Joined.Count >= kq.KQ.MinPlayerCount)
                    {
                        KQService.Start(kq);
                    }
                    else
                    {
                        // With too few players, the instance is queued and a notice with the
                        // title, joined count and minimum is broadcast for it.
                        InstancesToReschedule.Add(kq);
                        string m = Program.MsgWorldManager[1].StdFormat(kq.KQ.Title, kq.Joined.Count, kq.KQ.MinPlayerCount);
                        new PROTO_NC_KQ_NOTIFY_CMD((byte)m.Length, m).Broadcast(kq, false);
                    }
                }
                // Announcing clears Joined, so sign-ups counted by the start check begin from an
                // empty list.
                if (kq.Status == KQStatus.Idle && DateTime.Now >= kq.StartTime)
                {
                    kq.Status = KQStatus.Announced;
                    kq.Joined.Clear();
                    string msg = Program.MsgWorldManager[0].StdFormat(kq.KQ.Title);
                    new PROTO_NC_KQ_JOINING_ALARM_CMD(kq, (byte)msg.Length, msg).Send(CharacterService.OnlineCharacters.ToArray());
                    InstancesToUpdate.Add(kq);
                }
            }

            // After KQService.Reschedule runs on each, clients get the old entries as deletions
            // and Rescheduled's contents as additions; both lists are then emptied.
            for (int i = InstancesToReschedule.UpperBound; i >= 0; i--)
            {
                KQService.Reschedule(InstancesToReschedule[i]);
            }
            if (InstancesToReschedule.Count > 0)
            {
                new PROTO_NC_KQ_LIST_DELETE_ACK(InstancesToReschedule).Send(CharacterService.OnlineCharacters.ToArray());
                new PROTO_NC_KQ_LIST_ADD_ACK(Rescheduled).Send(CharacterService.OnlineCharacters.ToArray());
                InstancesToReschedule.Clear();
                Rescheduled.Clear();
            }
            if (InstancesToUpdate.Count > 0)
            {
                for (var i = CharacterService.OnlineCharacters.UpperBound; i >= 0; i--)
                {
                    // Replaces each online character's KQsToUpdate with a new list built from the
                    // pending updates, before the queue is cleared.
                    CharacterService.OnlineCharacters[i].KQsToUpdate = new FastList<KingdomQuestInstance>(InstancesToUpdate);
                }
				InstancesToUpdate.Clear();
            }

        }

        /// <summary>
        /// Queues an instance for the next Main flush, via AddSafe where Main uses Add.
        /// </summary>
        public static void Update(KingdomQuestInstance kingdomQuest)
        {
            InstancesToUpdate.AddSafe(kingdomQuest);
        }
    }
}
