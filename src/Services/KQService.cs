/*
 * Runs KingdomQuestInstance objects through their life in KQEngine. Schedule takes a handle from
 * KQEngine.Handles and registers a new instance. Reschedule drops an instance, frees its joined
 * characters, pushes the quest's start time forward and schedules a fresh instance. Start moves an
 * instance from Participation to Countdown and announces it. Ten seconds later StartKQ opens a map
 * instance, splits teams when required, asks the zone server to build the instance and links every
 * joined character into it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using WorldManagerServer.Engines;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.Networking.Messages.Structures.Map;
using REDLib;
using REDLib.Platform;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Enums;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.KQ;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.User;
using REDLib.Party;
using REDLib.World;
using REDLib.Local;

namespace WorldManagerServer.Services
{
    static class KQService {
        /// <summary>
        /// Each call consumes one handle from KQEngine.Handles and starts the instance in Scheduled
        /// status with the quest's current StartTime.
        /// </summary>
        internal static KingdomQuestInstance Schedule (KingdomQuest kingdomQuest) {
            KingdomQuestInstance instance = new KingdomQuestInstance (kingdomQuest) {
                Handle = KQEngine.Handles.Dequeue(),
                StartTime = kingdomQuest.StartTime,
                Status = KQStatus.Scheduled
            };

            KQEngine.Instances.Add (instance.Handle, instance);
            return instance;
        }

        internal static void Reschedule (KingdomQuestInstance kingdomQuest) {
            KQEngine.Instances.Remove (kingdomQuest.Handle, out _);
            // Setting KQ to null and KQHandle to -1 detaches every joined character from the
            // dropped instance.
            kingdomQuest.Joined.ForEach (c => { c.KQ = null; c.KQHandle = -1; });

            // This changes the shared KingdomQuest itself. For example, a StartTime of 20:00 with
            // a NextStartDelay of 60 becomes 21:00, and later schedules start from that time.
            kingdomQuest.KQ.StartTime = kingdomQuest.KQ.StartTime.AddMinutes (kingdomQuest.KQ.NextStartDelay);
            KingdomQuestInstance instance = Schedule (kingdomQuest.KQ);

            KQEngine.Rescheduled.Add (instance);
        }

        internal static void Start (KingdomQuestInstance kingdomQuest) {
            // Only an instance in Participation status proceeds, so a repeated call after the
            // status has changed does nothing.
            if (kingdomQuest.Status != KQStatus.Participation)
                return;

            kingdomQuest.IsStarting = true;
            // The 10 passed to message template 2 matches the 10-second delay before StartKQ runs.
            string announcement = Program.MsgWorldManager[2].StdFormat (kingdomQuest.KQ.Title, 10);
            new PROTO_NC_KQ_NOTIFY_CMD ((byte) (announcement.Length), announcement).Broadcast (kingdomQuest);

            kingdomQuest.Status = KQStatus.Countdown;
            kingdomQuest.IsStarting = false;
            // The engine is updated only after the status has moved to Countdown.
            KQEngine.Update (kingdomQuest);

            // StartKQ runs 10 * 1000 ms later with the same instance.
            DelayedAction.Add (() => { StartKQ (kingdomQuest); }, 10 * 1000);
        }

        private static void StartKQ (KingdomQuestInstance kingdomQuest) {
            Map map;
            if (!Program.MapInfo.TryGetValue (kingdomQuest.KQ.Map.BaseMap, out map))
                return;

            // Takes the first zone server whose number matches the base map's zone. The null check
            // covers the case where no such zone is registered.
            var zone = ZoneService.Zones.Filter (z => z.Number == map.Field.ZoneNo)[0];
            if (zone == null) {
                Log.Warn ("Zone for KQ not online.");
                return;
            }

            int instanceHandle;
            // Maps without sub-instances share handle 0. For other maps a handle is taken from the
            // field's pool.
            if (!MapService.StartInstance (map.IndxName, out instanceHandle)) {
                Log.Warn ("No more handles available to create a KQ instance.");
                return;
            }

            // In team mode the joined characters are shuffled, and the first half, rounded down,
            // becomes red while the rest become blue. For example, 5 joined characters give red 2
            // and blue 3.
            if (kingdomQuest.KQ.KQTeam?.DivideType == KQTeamDivideType.Team) {
                var shuffled = new FastList<WMCharacter> (kingdomQuest.Joined).Shuffle ();
                int red = shuffled.Count / 2;
                int blue = shuffled.Count - red;

                var redTeam = shuffled.Take (red);
                var blueTeam = new FastList<WMCharacter> (shuffled.Skip (red).Take (blue));

                for (int i = 0; i < red; i++)
                    redTeam[i].KQTeamType = KQTeamType.RedTeam;

                for (int i = 0; i < blue; i++)
                    blueTeam[i].KQTeamType = KQTeamType.BlueTeam;
            }

            // The zone is asked to build the instance before any character is linked into it.
            new PROTO_NC_KQ_W2Z_MAKE_REQ (kingdomQuest, instanceHandle).SendLocal (zone.Client);
            for (int i = 0; i < kingdomQuest.Joined.Count; i++) {
                var character = kingdomQuest.Joined[i];
                // The map's regen point is the default spawn. Characters on a team use their
                // team's regen point instead.
                Vector2 regen = new Vector2 (map.RegenX, map.RegenY);

                if (character.KQTeamType != KQTeamType.None) {
                    if (character.KQTeamType == KQTeamType.RedTeam)
                        regen = kingdomQuest.KQ.KQTeam?.RedRegen;
                    else
                        regen = kingdomQuest.KQ.KQTeam?.BlueRegen;
                }

                // Each character is linked with mode 1 through the zone server it is currently on.
                new PROTO_NC_MAP_LINK_CMD (character.Name, map.IndxName, regen, instanceHandle, 1).SendLocal (character.ZoneHandle.Client);
            }
        }
    }
}
