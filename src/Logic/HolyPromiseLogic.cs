/*
 * Manages the master–apprentice bond: the apprentice's request, the master's answer, removal from
 * either side, and a money share for the master. Add checks the request and puts the apprentice's
 * name in the master's ActiveMasterRequests. Confirm acts only on a name found there, so Add must
 * run first. Each link change goes to HolyPromiseService first, then the in-memory links are
 * updated. Those links are Master on the apprentice and Apprentices on the master. The other side
 * is told only if online.
 */
using System;
using System.Linq;
using REDLib.GameObjects.Characters;
using REDLib.HolyPromise;
using REDLib.Networking.Messages.Structures.HolyPromise;
using WorldManagerServer.Services;

namespace WorldManagerServer.Logic
{
    internal sealed class HolyPromiseLogic
    {
        /// <summary>
        /// Checks run in a fixed order, and the first failure sends its code to the apprentice and
        /// stops. A request already pending with this master is dropped without any reply.
        /// </summary>
        internal static void Add(WMCharacter apprentice, string masterName)
        {
            if (apprentice.HolyPromiseMember.Master != null)
            {
                new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5961)
                    .Send(apprentice);
                return;
            }

            // Cooldown: a LastRegisterDate set 23 hours ago still fails here. Confirm and
            // RemoveMaster update it.
            if ((DateTime.Now - apprentice.HolyPromiseMember.LastRegisterDate).TotalHours < 24)
            {
                new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5968)
                    .Send(apprentice);
                return;
            }

            if (!CharacterService.OnlineCharactersByName.TryGetValue(masterName, out var master))
            {
                new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5963)
                    .Send(apprentice);
                return;
            }

            if (master.ActiveMasterRequests.Contains(apprentice.Name)) return;

            if (master.HolyPromiseMember.Apprentices.Count >= 20)
            {
                new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5965)
                    .Send(apprentice);
                return;
            }

            // The master must be at least 10 levels higher. An apprentice at 30 passes with a
            // master at 40, since 40 > 40 is false, but fails with one at 39.
            if (apprentice.Level + 10 > master.Level)
            {
                new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5964)
                    .Send(apprentice);
                return;
            }

            // Records the pending request that Confirm looks for. The apprentice is then told it
            // is waiting, and the master is asked to answer.
            master.ActiveMasterRequests.Add(apprentice.Name);

            new PROTO_NC_HOLY_PROMISE_SET_UP_CONFIRM_ING(masterName)
                .Send(apprentice);

            new PROTO_NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ(apprentice.Name, masterName)
                .Send(master);
        }

        /// <summary>
        /// The pending name is removed before any other check, so the request is used up even when
        /// the answer is no or the apprentice's record is missing.
        /// </summary>
        internal static void Confirm(WMCharacter master, string apprenticeName, bool didAccept)
        {
            if (!master.ActiveMasterRequests.Contains(apprenticeName)) return;

            master.ActiveMasterRequests.Remove(apprenticeName);

            HolyPromiseService.HolyPromiseMembers.TryGetValue(apprenticeName, out var apprentice);
            if (apprentice == null) return;

            if (!didAccept)
            {
                if (apprentice?.Character != null)
                {
                    new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5960)
                        .Send(apprentice.Character);
                }

                return;
            }

            // Result 2 rejects with the code Add sends for a master with 20 apprentices, and
            // result 4 with the code for an apprentice who already has a master. Any other result
            // links the pair.
            var result = HolyPromiseService.AddMaster(CharacterService.GetCharNo(apprenticeName), master.CharNo);

            if (result == 2)
            {
                if (apprentice?.Character != null)
                {
                    new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5965)
                        .Send(apprentice.Character);
                }

                return;
            }

            if (result == 4)
            {
                if (apprentice?.Character != null)
                {
                    new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5961)
                        .Send(apprentice.Character);
                }

                return;
            }

            // Links both directions and restarts the 24-hour cooldown that Add checks.
            master.HolyPromiseMember.Apprentices.Add(apprentice);
            apprentice.Master = master.HolyPromiseMember;
            apprentice.LastRegisterDate = DateTime.Now;

            if (apprentice.IsOnline)
            {
                new PROTO_NC_HOLY_PROMISE_SET_UP_ACK(5952, master.HolyPromiseMember)
                    .Send(apprentice.Character);
            }

            new PROTO_NC_HOLY_PROMISE_ADD_CMD(5952, apprentice)
                .Send(master);
        }

        /// <summary>
        /// The apprentice leaves its master. The master is found again by name and must still list
        /// this character; otherwise code 5956 is sent and nothing changes.
        /// </summary>
        internal static void RemoveMaster(WMCharacter character, bool isFromCharDelete = false, bool isFromLevelDiff = false)
        {
            if (character.HolyPromiseMember.Master == null) return;

            if (!HolyPromiseService.HolyPromiseMembers.TryGetValue(character.HolyPromiseMember.Master?.Name, out var master))
            {
                new PROTO_NC_HOLY_PROMISE_DEL_UP_ACK(0, 5956)
                    .Send(character);
                return;
            }

            var apprentice = master.Apprentices.FirstOrDefault(x => x.Name == character.Name);
            if (apprentice == null)
            {
                new PROTO_NC_HOLY_PROMISE_DEL_UP_ACK(0, 5956)
                    .Send(character);
                return;
            }

            HolyPromiseService.RemoveMaster(character.HolyPromiseMember.CharNo);
            character.HolyPromiseMember.Master = null;
            master.Apprentices.Remove(character.HolyPromiseMember);
            // Stamps LastRegisterDate on the matching entry in the master's list, the value Add
            // compares against 24 hours.
            apprentice.LastRegisterDate = DateTime.Now;

            // The flags set the code in the master's DEL_CMD: 2 for a deleted character, 1 for a
            // level difference, 0 otherwise. Only the last case also acknowledges the leaving
            // character.
            if (isFromCharDelete)
            {
                if (master.IsOnline)
                {
                    new PROTO_NC_HOLY_PROMISE_DEL_CMD(character.Name, 2)
                        .Send(master.Character);
                }

                return;
            }

            if (isFromLevelDiff)
            {
                if (master.IsOnline)
                {
                    new PROTO_NC_HOLY_PROMISE_DEL_CMD(character.Name, 1)
                        .Send(master.Character);
                }

                return;
            }

            if (master.IsOnline)
            {
                new PROTO_NC_HOLY_PROMISE_DEL_CMD(character.Name, 0)
                    .Send(master.Character);
            }

            new PROTO_NC_HOLY_PROMISE_DEL_UP_ACK(0, 5952)
                .Send(character);
        }

        /// <summary>
        /// A master drops an apprentice by name. The name must be a known member, must be in this
        /// master's list, and its Master must point back here; any failure sends 5957.
        /// </summary>
        internal static void RemoveApprentice(WMCharacter character, string apprenticeName, bool isFromCharDelete = false)
        {
            if (!HolyPromiseService.HolyPromiseMembers.TryGetValue(apprenticeName, out var apprentice))
            {
                new PROTO_NC_HOLY_PROMISE_DEL_DOWN_ACK(apprenticeName, 5957)
                    .Send(character);
                return;
            }

            if (!character.HolyPromiseMember.Apprentices.Contains(apprentice))
            {
                new PROTO_NC_HOLY_PROMISE_DEL_DOWN_ACK(apprenticeName, 5957)
                    .Send(character);
                return;
            }

            if (apprentice.Master != character.HolyPromiseMember)
            {
                new PROTO_NC_HOLY_PROMISE_DEL_DOWN_ACK(apprenticeName, 5957)
                    .Send(character);
                return;
            }

            HolyPromiseService.RemoveApprentice(apprentice.CharNo);
            character.HolyPromiseMember.Apprentices.Remove(apprentice);
            apprentice.Master = null;

            // As in RemoveMaster, a character deletion sends code 2 and no acknowledgement to the
            // master. Otherwise code 0 goes out and the master gets 5952.
            if (isFromCharDelete)
            {
                if (apprentice.IsOnline)
                {
                    new PROTO_NC_HOLY_PROMISE_DEL_CMD(character.Name, 2)
                        .Send(apprentice.Character);
                }

                return;
            }

            if (apprentice.IsOnline)
            {
                new PROTO_NC_HOLY_PROMISE_DEL_CMD(character.Name, 0)
                    .Send(apprentice.Character);
            }

            new PROTO_NC_HOLY_PROMISE_DEL_DOWN_ACK(apprenticeName, 5952)
                .Send(character);
        }

        /// <summary>
        /// Pays the master a tenth of the money earned by an online apprentice, and only while the
        /// master is online too.
        /// </summary>
        internal static void RewardMoney(string charName, long amount)
        {
            if (!CharacterService.OnlineCharactersByName.TryGetValue(charName, out var character)) return;
            if (character.HolyPromiseMember.Master == null) return;

            if (character.HolyPromiseMember.Master.IsOnline)
            {
                // Math.Round rounds halves to even, so 25 gives 2 and is paid, while 14 gives 1.
                // Any result of 1 or less pays nothing.
                amount = (int)Math.Round(amount * 0.1);
                if (amount <= 1)
                    return;
                HolyPromiseService.AddMoneyReward(character.CharNo, amount);
            }
        }
    }
}
