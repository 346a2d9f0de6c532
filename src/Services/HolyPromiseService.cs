/*
 * Keeps an in-memory graph of HolyPromiseMember nodes keyed by character name, linking each master
 * to its apprentices for online and offline characters alike. GetHolyPromises builds the
 * character's own node and links it to its master and apprentices from two stored-procedure
 * queries. Login relies on that node already being set: it registers the node, refreshes its live
 * fields, sends any money reward and the list, and notifies linked members. Logout detaches the
 * live character and notifies the same members. The remaining methods only call stored procedures
 * and do not change the in-memory graph.
 */
using System;
using System.Data.Odbc;
using System.Text;
using REDLib.Networking.Messages.Structures.HolyPromise;
using REDLib.Platform;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Enums;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.HolyPromise;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.User;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Party;
using REDLib.SQL;
using REDLib.World;
using REDLib.Local;

namespace WorldManagerServer.Services
{
    static class HolyPromiseService {
        /// <summary>
        /// Copies the character's current name, level, map and number; LastLogin, LastRegisterDate
        /// and links are left at their defaults.
        /// </summary>
        internal static HolyPromiseMember Create (WMCharacter character) {
            return new HolyPromiseMember () {
                Name = character.Name,
                Level = character.Level,
                Character = character,
                MapIndx = character.MapIndx,
                CharNo = character.CharNo
            };
        }

        internal static void GetHolyPromises (WMCharacter character) {
            // A node already stored under this name, perhaps created earlier as another
            // character's master or apprentice, is reused so its links survive. A node built by
            // Create is not added to the dictionary here; Login does that.
            character.HolyPromiseMember = HolyPromiseMembers[character.Name] ?? Create (character);

            // Each row of this query describes the character's own upward link. Column 0 holds the
            // master's character number and column 5 its name.
            using (var sp = new StoredProcedure ("p_HolyPromise_Get", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter ("nCharNo", character.CharNo)
                    .AddOutput<int>("nRet");

                using (var reader = sp.RunReader ()) {
                    if (reader.HasRows) {
                        while (reader.Read ()) {
                            // A zero in column 0 means the row names no master, so only its column
                            // 2 date is kept as this character's LastRegisterDate.
                            if (reader.GetInt32 (0) == 0) {
                                character.HolyPromiseMember.LastRegisterDate = reader.GetDateTime (2);
                            } else {
                                // A node is built from the row only when the name is unknown, so a
                                // node that is already loaded or online is never replaced by
                                // database values.
                                if (!HolyPromiseMembers.ContainsKey (reader.GetString (5))) {
                                    HolyPromiseMembers.Add (reader.GetString (5), new HolyPromiseMember () {
                                        CharNo = reader.GetInt32 (0),
                                            Name = reader.GetString (5),
                                            Level = Convert.ToByte (reader.GetValue (6)),
                                            LastLogin = reader.GetDateTime (7),
                                            LastRegisterDate = reader.GetDateTime (2)
                                    });
                                }

                                // The Contains check keeps the master's apprentice list free of
                                // duplicates when this character's data is loaded more than once.
                                if (!HolyPromiseMembers[reader.GetString (5)].Apprentices.Contains (character.HolyPromiseMember))
                                    HolyPromiseMembers[reader.GetString (5)].Apprentices.Add (character.HolyPromiseMember);
                                character.HolyPromiseMember.Master = HolyPromiseMembers[reader.GetString (5)];
                            }
                        }
                    }
                }
            }

            // Each row of this query is an apprentice of the character. The nodes are built the
            // same way as above, but the links run downward.
            using (var sp = new StoredProcedure ("p_HolyPromise_GetMember", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter("nCharNo", character.CharNo)
                .AddOutput<int>("nNumOfMember");

                using (var reader = sp.RunReader ()) {
                    if (reader.HasRows) {
                        while (reader.Read ()) {
                            if (!HolyPromiseMembers.ContainsKey (reader.GetString (5))) {
                                HolyPromiseMembers.Add (reader.GetString (5), new HolyPromiseMember () {
                                    CharNo = reader.GetInt32 (0),
                                        Name = reader.GetString (5),
                                        Level = Convert.ToByte (reader.GetValue (6)),
                                        LastLogin = reader.GetDateTime (7),
                                        LastRegisterDate = reader.GetDateTime (2)
                                } );
                            }

                            if (!character.HolyPromiseMember.Apprentices.Contains (HolyPromiseMembers[reader.GetString (5)]))
                                character.HolyPromiseMember.Apprentices.Add (HolyPromiseMembers[reader.GetString (5)]);
                            // Each apprentice's Master is set to this character's node, replacing
                            // any earlier value.
                            HolyPromiseMembers[reader.GetString (5)].Master = character.HolyPromiseMember;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a master link with a cap of 20 members and flags 0. It returns the procedure's
        /// nRet status unchanged.
        /// </summary>
        internal static int AddMaster (int apprenticeNo, int masterNo) {
            using (var sp = new StoredProcedure ("p_HolyPromise_Set", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter ("nMAXPROMISEMEMBER", (short) 20)
                    .AddParameter ("nCharNo", apprenticeNo)
                    .AddParameter ("nUpCharNo", masterNo)
                    .AddParameter ("nFlags", (byte) 0)
                    .AddOutput<int>("nRet");

                return sp.Run ().GetOutput<int>("nRet");
            }
        }

        /// <summary>
        /// Deletes by character number through p_HolyPromise_DelChar. The nRet output is requested
        /// but ignored.
        /// </summary>
        internal static void RemoveApprentice (int charNo) {
            using (var sp = new StoredProcedure ("p_HolyPromise_DelChar", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter ("nDelCharNo", charNo)
                .AddOutput<int>("nRet");

                sp.Run ();
            }
        }

        /// <summary>
        /// Uses p_HolyPromise_Del with the character's own number. Its nRet is also ignored.
        /// </summary>
        internal static void RemoveMaster (int charNo) {
            using (var sp = new StoredProcedure ("p_HolyPromise_Del", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter ("nCharNo", charNo)
                .AddOutput<int>("nRet");

                sp.Run ();
            }
        }

        /// <summary>
        /// The node is registered only when the name is absent. If the name is already present, the
        /// existing entry is kept.
        /// </summary>
        internal static void Login (WMCharacter character) {
            if (!HolyPromiseMembers.ContainsKey (character.Name))
                HolyPromiseMembers.Add (character.Name, character.HolyPromiseMember);

            // Refreshes the node's live fields from the character. LastLogin becomes the local
            // time now.
            character.HolyPromiseMember.Character = character;
            character.HolyPromiseMember.CharNo = character.CharNo;
            character.HolyPromiseMember.MapIndx = character.MapIndx;
            character.HolyPromiseMember.Level = character.Level;
            character.HolyPromiseMember.LastLogin = DateTime.Now;

            long amount;
            // The remaining money is sent only when the lookup returns 0.
            if (GetMoneyReward (character.CharNo, out amount) == 0)
                new PROTO_NC_HOLY_PROMISE_CLIENT_GET_REMAIN_MONEY_CMD (amount).Send (character);

            new PROTO_NC_HOLY_PROMISE_LIST_CMD (character).Send (character);            
            // Each member that ToAll visits is told that this character logged in.
            character.HolyPromiseMember.ToAll (member => {
                new PROTO_NC_HOLY_PROMISE_LOGIN_CMD (character.Name).Send (member.Character);
            });
        }

        internal static void Logout (WMCharacter character) {
            HolyPromiseMember member;
            // Returns when no node is stored under the name or the node is not online, so no
            // logout notice goes out in either case.
            if (!HolyPromiseMembers.TryGetValue (character.Name, out member) || !member.IsOnline)
                return;

            // Character is cleared before the notices are sent. The node stays in the dictionary,
            // so its links remain for the next login.
            member.Character = null;
            member.ToAll (m => new PROTO_NC_HOLY_PROMISE_LOGOUT_CMD (character.Name).Send (m.Character));
        }

        /// <summary>
        /// Stores a reward for the apprentice with a fixed level gap of 10. The nRet status is
        /// ignored.
        /// </summary>
        internal static void AddMoneyReward (int apprenticeNo, long amount) {
            using (var sp = new StoredProcedure ("usp_HolyPromise_setMoney", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter ("nCharNo", apprenticeNo)
                .AddParameter ("nRewardMoney", amount)
                .AddParameter ("nLevelGap", 10)
                .AddOutput<int>("nRet");

                sp.Run ();
            }
        }

        /// <summary>
        /// amount stays 0 unless nRet is 0. For example, an nRet of 3 returns 3 with amount 0, and
        /// an nRet of 0 reads nAmount and returns 0.
        /// </summary>
        internal static int GetMoneyReward (int masterNo, out long amount) {
            amount = 0;
            using (var sp = new StoredProcedure ("usp_HolyPromise_getRemainMoney", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter ("nCharNo", masterNo)
                .AddOutput<int>("nRet")
                .AddOutput<long>("nAmount");

                sp.Run ();

                int result = sp.GetOutput<int>("nRet");
                if (result != 0)
                    return result;

                amount = sp.GetOutput<long>("nAmount");
            }

            return 0;
        }

        /// <summary>
        /// This shared map from character name to node holds online characters and offline masters
        /// and apprentices that were loaded from query rows.
        /// </summary>
        public static FastDictionary<string, HolyPromiseMember> HolyPromiseMembers = new FastDictionary<string, HolyPromiseMember> ();
    }
}
