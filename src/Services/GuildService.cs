/*
 * Loads guilds, their academies, members and history from the database through stored procedures,
 * keeps them in four static in-memory caches, and sends guild data to connected characters in
 * paged network messages. Loading runs in a fixed order: LoadGuild fills the guild, its members
 * and its history, and must finish before LoadGuildAcademy, which looks the guild up in the cache
 * to attach the academy. Write methods such as grade, notice, join and leave mostly update the
 * in-memory object and then call the matching procedure. Login, Logout and SetGuild tie a
 * connected character to its cached guild and academy records and tell other members of the
 * change.
 */
using REDLib;
using REDLib.SQL;
using System.Collections.Generic;
using System.Linq;
using WorldManagerServer.Engines;
using WorldManagerServer.Logic;
using REDLib.Guild;
using REDLib.GameObjects.Characters;
using System;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Collections;
using System.Data;
using REDLib.Networking.Messages.Structures.GuildAcademy;
using System.Data.Odbc;
using REDLib.Networking.Messages.Structures.Characters;

namespace WorldManagerServer.Services
{
    /// <summary>
    /// Static cache and gateway for guild state; all members share the same dictionaries, so a
    /// guild loaded once stays cached for every later caller.
    /// </summary>
    internal static class GuildService
    {
        /// <summary>
        /// Guilds keyed by guild ID; LoadGuild adds to it, and its ContainsKey check is what stops
        /// a guild being loaded twice.
        /// </summary>
        public static FastDictionary<int, Guild> Guilds = new FastDictionary<int, Guild>();
        /// <summary>
        /// Academies keyed by the ID of the guild that owns them, not by an academy number of their
        /// own.
        /// </summary>
        public static FastDictionary<int, GuildAcademy> GuildAcademies = new FastDictionary<int, GuildAcademy>();
        /// <summary>
        /// Guild members keyed by character number, so Logout can find a character's membership
        /// without knowing the guild.
        /// </summary>
        public static FastDictionary<int, GuildMember> GuildMembers = new FastDictionary<int, GuildMember>();
        /// <summary>
        /// Academy members keyed by character number, filled by LoadGuildAcademyMembers and read by
        /// Logout.
        /// </summary>
        public static FastDictionary<int, GuildAcademyMember> GuildAcademyMembers = new FastDictionary<int, GuildAcademyMember>();

        /// <summary>
        /// Loads the guild and then its academy, and returns the cached entry; if the guild is
        /// already cached both loaders return early and this is a plain lookup.
        /// </summary>
        internal static Guild Load(int nNo)
        {
            // Must come first, because LoadGuildAcademy returns without doing anything unless the
            // guild is already in Guilds.
            LoadGuild(nNo);
            LoadGuildAcademy(nNo);

            return Guilds[nNo];
        }

        /// <summary>
        /// Walks every guild number the list procedure returns and loads each guild and its academy
        /// into the caches.
        /// </summary>
        internal static void LoadAllGuilds()
        {
            using (var sp = new StoredProcedure("p_Guild_GetList", Program.ServerInstance.ODBCConnection))
            {
                using (var reader = sp.RunReader())
                {
                    // With no rows nothing is loaded and the caches stay as they were.
                    if (!reader.HasRows)
                        return;

                    while (reader.Read())
                    {
                        // Column 0 is the guild number; the guild is loaded before its academy for
                        // the same ordering reason as in Load.
                        LoadGuild(reader.GetInt32(0));
                        LoadGuildAcademy(reader.GetInt32(0));
                    }
                }
            }
        }

        /// <summary>
        /// Reads one guild row, builds the Guild with its members and history, caches it, resolves
        /// a war enemy, then reads the guild's token count with a second procedure.
        /// </summary>
        internal static void LoadGuild(int nNo)
        {
            // Guard against double loading, which also ends the recursion when two guilds name
            // each other as enemies.
            if (GuildService.Guilds.ContainsKey(nNo))
                return;

            Guild guild = null;

            // Get guild.
            using (var sp = new StoredProcedure("p_Guild_Get", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", nNo, -1);

                using (var reader = sp.RunReader())
                {
                    // A missing guild returns here with nothing cached, and the token query below
                    // is never run.
                    if (!reader.HasRows)
                        return;

                    while (reader.Read())
                    {
                        // Column order follows the result set of the procedure: 0 name through 22
                        // intro, with emblem file and icon in 23 and 24.
                        guild = new Guild
                        {
                            ID = nNo,
                            Name = reader.GetString(0),
                            Password = reader.GetString(1),
                            MaxMemberCount = (ushort)reader.GetInt16(2),
                            Money = reader.GetInt64(3),
                            Type = (GuildType)reader.GetByte(4),
                            Grade = reader.GetByte(5),
                            Fame = reader.GetInt32(6),
                            StoneLevel = (ushort)reader.GetInt16(7),
                            EXP = reader.GetInt64(8),
                            CreateDate = reader.GetDateTime(9),
                            WarRequestDate = reader.GetDateTime(10),
                            WarStartDate = reader.GetDateTime(11),
                            WarEndDate = reader.GetDateTime(12),
                            EnemyNo = reader.GetInt32(13),
                            WarWinCount = reader.GetInt32(14),
                            WarLoseCount = reader.GetInt32(15),
                            WarDrawCount = reader.GetInt32(16),
                            DismissStatus = (GuildDismissStatus)reader.GetByte(17),
                            DismissDate = reader.GetDateTime(18),
                            NoticeDate = reader.GetDateTime(19),
                            NoticeAuthor = reader.GetString(20),
                            Notice = reader.GetString(21),
                            Intro = reader.GetString(22),
                            Emblem = new GuildEmblem
                            {
                                FileNo = reader.GetByte(23),
                                IconNo = reader.GetByte(24),
                            },
                        };

                        // Members and history are filled before the guild is published in the
                        // cache.
                        LoadGuildMembers(guild);
                        LoadHistory(guild);

                        // The guild is cached before its enemy is loaded. Example: guild 3 has
                        // enemy 7 and 7 has enemy 3; loading 3 caches it, then Load(7) caches 7
                        // and calls Load(3), which hits the ContainsKey guard and returns the
                        // cached 3, so the chain stops.
                        GuildService.Guilds.Add(guild.ID, guild);

                        // An enemy number of zero or less means no linked enemy, and Enemy is left
                        // unset.
                        if (guild.EnemyNo > 0)
                            guild.Enemy = GuildService.Load(guild.EnemyNo);
                    }

                    // A result set that reported rows but produced no guild object leaves before
                    // the token query, which dereferences guild.
                    if (guild == null)
                    {
                        return;
                    }
                }
            }

            // Get guild stone tokens.
            using (var sp = new StoredProcedure("usp_Guild_GetToken", Program.ServerInstance.ODBCConnection))
            {
                // Token count comes back as an output parameter rather than a result row; the nRet
                // output is declared but not read here.
                sp.AddParameter("nNo", guild.ID, -1);
                sp.AddOutput<long>("nToken", -1);
                sp.AddOutput<int>("nRet", -1);

                guild.Tokens = sp.Run().GetOutput<long>("nToken");
            }
        }

        /// <summary>
        /// Reads every member row of the guild, registers each in the global GuildMembers map by
        /// character number and in the guild's own list, with a back link to the guild.
        /// </summary>
        internal static void LoadGuildMembers(Guild guild)
        {
            using (var sp = new StoredProcedure("p_Guild_Member_GetAll", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", guild.ID, -1);

                using (var reader = sp.RunReader())
                {
                    if (!reader.HasRows)
                        return;

                    while (reader.Read())
                    {
                        // Level comes from a 16-bit column and is narrowed to a byte, so values
                        // above 255 wrap.
                        var member = new GuildMember
                        {
                            CharNo = reader.GetInt32(0),
                            JoinDate = reader.GetDateTime(1),
                            Grade = (GuildMemberGrade)reader.GetByte(2),
                            Flags = reader.GetInt32(3),
                            EXPRatio = (ushort)reader.GetInt16(4),
                            Intro = reader.GetString(5),
                            Name = reader.GetString(6),
                            Class = (CharacterClass)reader.GetByte(7),
                            Level = (byte)reader.GetInt16(8),
                            MapIndx = reader.GetString(9),
                            LastLogin = reader.GetDateTime(10),
                            Guild = guild,
                        };

                        // The global map and the guild's list both hold the same member object, so
                        // later changes through either are seen by both.
                        GuildService.GuildMembers.Add(member.CharNo, member);
                        guild.Members.Add(member);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the academy to a guild that is already cached; it returns early if the academy
        /// is cached or if the guild has not been loaded yet.
        /// </summary>
        internal static void LoadGuildAcademy(int nNo)
        {
            Guild guild;

            if (GuildService.GuildAcademies.ContainsKey(nNo) || !GuildService.Guilds.TryGetValue(nNo, out guild))
                return;

            // Get guild academy.
            using (var sp = new StoredProcedure("usp_GuildAcademy_Get", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", nNo, -1);

                using (var reader = sp.RunReader())
                {
                    if (!reader.HasRows)
                        return;

                    while (reader.Read())
                    {
                        // Master is the guild member whose character number matches column 1; if
                        // none matches it falls back to the guild's Master. Rank starts at 1 here
                        // rather than being read from the row.
                        var guildAcademy = new GuildAcademy
                        {
                            Guild = guild,
                            Master = guild.Members.FirstOrDefault(m => m.CharNo == reader.GetInt32(1)) ?? guild.Master,
                            MaxMembers = (ushort)reader.GetInt16(2),
                            Rank = 1,
                            Points = reader.GetInt32(4),
                            BuffEndDate = reader.GetDateTime(5),
                            NoticeDate = reader.GetDateTime(6),
                            Notice = reader.GetString(7),
                            Intro = reader.GetString(8),
                        };

                        // The link from guild to academy is set before members and history are
                        // loaded, so code reached from those loaders can already see it.
                        guild.GuildAcademy = guildAcademy;

                        LoadGuildAcademyMembers(guildAcademy);
                        LoadHistory(guildAcademy);

                        // Cached under the owning guild's ID, matching the key used by the
                        // ContainsKey check above.
                        GuildService.GuildAcademies.Add(guildAcademy.Guild.ID, guildAcademy);
                    }
                }
            }
        }

        /// <summary>
        /// Reads every academy member row, registers each by character number in the global map and
        /// in the academy's list, and passes members with a positive chat ban time to
        /// GuildAcademyEngine.ChatBan.
        /// </summary>
        internal static void LoadGuildAcademyMembers(GuildAcademy guildAcademy)
        {
            using (var sp = new StoredProcedure("usp_GuildAcademy_getMemberList", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", guildAcademy.Guild.ID, -1);

                using (var reader = sp.RunReader())
                {
                    if (!reader.HasRows)
                        return;

                    while (reader.Read())
                    {
                        var member = new GuildAcademyMember
                        {
                            CharNo = reader.GetInt32(0),
                            JoinLevel = (byte)reader.GetInt16(1),
                            JoinDate = reader.GetDateTime(2),
                            Grade = (GuildAcademyMemberGrade)reader.GetByte(3),
                            Intro = reader.GetString(4),
                            ChatBanTime = reader.GetInt32(5),
                            Name = reader.GetString(6),
                            Level = (byte)reader.GetInt16(7),
                            MapIndx = reader.GetString(8),
                            LastLogin = reader.GetDate(9),
                            Class = (CharacterClass)reader.GetByte(10),
                            GuildAcademy = guildAcademy,
                        };

                        // Only positive ban times are handed on; zero or negative values leave the
                        // member unbanned.
                        if (member.ChatBanTime > 0)
                            GuildAcademyEngine.ChatBan(member);

                        GuildService.GuildAcademyMembers.Add(member.CharNo, member);
                        guildAcademy.Members.Add(member);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the guild's history with a fresh list and fills it from the database, so a
        /// second call does not duplicate events.
        /// </summary>
        internal static void LoadHistory(Guild guild)
        {
            // The new list is assigned before the query, so a guild with no history rows ends up
            // with an empty list rather than null.
            guild.History = new FastList<GuildHistoryEvent>();

            using (var sp = new StoredProcedure("p_GuildHistory_Get", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", guild.ID, -1);

                using (var reader = sp.RunReader())
                {
                    if (!reader.HasRows)
                        return;

                    while (reader.Read())
                    {
                        guild.History.Add(new GuildHistoryEvent
                        {
                            Index = reader.GetInt32(0),
                            CharName = reader.GetString(1),
                            Type = (GuildHistoryEventType)reader.GetInt32(2),
                            Date = reader.GetDateTime(3),
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Academy counterpart of the guild history loader, keyed by the owning guild's ID and
        /// reset to an empty list first in the same way.
        /// </summary>
        internal static void LoadHistory(GuildAcademy guildAcademy)
        {
            guildAcademy.History = new FastList<GuildHistoryEvent>();

            using (var sp = new StoredProcedure("p_GuildAcademyHistory_Get", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", guildAcademy.Guild.ID, -1);

                using (var reader = sp.RunReader())
                {
                    if (!reader.HasRows)
                        return;

                    while (reader.Read())
                    {
                        guildAcademy.History.Add(new GuildHistoryEvent
                        {
                            Index = reader.GetInt32(0),
                            CharName = reader.GetString(1),
                            Type = (GuildHistoryEventType)reader.GetInt32(2),
                            Date = reader.GetDateTime(3),
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Writes a history event to the database, takes the index it assigns, stamps the event
        /// with the server's local time and appends it to the cached history; a null guild is
        /// ignored.
        /// </summary>
        internal static void AddHistoryEvent(Guild guild, GuildHistoryEvent historyEvent)
        {
            if (guild == null)
                return;

            using (var sp = new StoredProcedure("p_GuildHistory_Add", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", guild.ID, -1);
                // The character name is sent as the sID parameter with a size of 20.
                sp.AddParameter("sID", historyEvent.CharName, 20);
                sp.AddParameter("nType", (int)historyEvent.Type, -1);
                sp.AddOutput<int>("nIndex", -1);
                sp.AddOutput<int>("nRet", -1);

                historyEvent.Index = sp.Run().GetOutput<int>("nIndex");
            }

            // Date is set from the server clock, not read back from the database, so the cached
            // copy may differ slightly from the stored row.
            historyEvent.Date = DateTime.Now;
            guild.History.Add(historyEvent);
        }

        /// <summary>
        /// Academy counterpart of AddHistoryEvent, with the same order: database insert, index read
        /// back, local time stamp, append to the cached list.
        /// </summary>
        internal static void AddHistoryEvent(GuildAcademy guildAcademy, GuildHistoryEvent historyEvent)
        {
            if (guildAcademy == null)
                return;

            using (var sp = new StoredProcedure("p_GuildAcademyHistory_Add", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", guildAcademy.Guild.ID, -1);
                sp.AddParameter("sID", historyEvent.CharName, 20);
                sp.AddParameter("nType", (int)historyEvent.Type, -1);
                sp.AddOutput<int>("nIndex", -1);
                sp.AddOutput<int>("nRet", -1);

                historyEvent.Index = sp.Run().GetOutput<int>("nIndex");
            }

            historyEvent.Date = DateTime.Now;
            guildAcademy.History.Add(historyEvent);
        }

        /// <summary>
        /// Saves the guild's current notice text and author, which the caller sets on the Guild
        /// beforehand; noticeLength is used as the size of the notice parameter.
        /// </summary>
        internal static void SetNotice(Guild guild, int noticeLength)
        {
            using (var sp = new StoredProcedure("p_Guild_SetNotify", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", guild.ID, -1);
                sp.AddParameter("sNotifyCharID", guild.NoticeAuthor, 20);
                sp.AddParameter("sNotify", guild.Notice, noticeLength);
                sp.AddOutput<byte>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Saves the academy notice; unlike the guild version it sends no author.
        /// </summary>
        internal static void SetNotice(GuildAcademy guildAcademy, int noticeLength)
        {
            using (var sp = new StoredProcedure("usp_GuildAcademy_setNotify", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", guildAcademy.Guild.ID, -1);
                sp.AddParameter("sNotify", guildAcademy.Notice, noticeLength);
                sp.AddOutput<byte>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Sets the grade in memory before writing it, then returns the procedure's nRet code, so
        /// the cached grade has already changed whatever the database answers.
        /// </summary>
        internal static int SetGrade(GuildMember member, GuildMemberGrade grade)
        {
            member.Grade = grade;

            using (var sp = new StoredProcedure("p_Guild_Member_SetGrade", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", member.Guild.ID, -1);
                sp.AddParameter("nCharNo", member.CharNo, -1);
                sp.AddParameter("nGrade", (byte)grade, -1);
                sp.AddOutput<int>("nRet", -1);

                return sp.Run().GetOutput<int>("nRet");
            }
        }

        /// <summary>
        /// Updates the ban time in memory and then stores it for this member of the academy.
        /// </summary>
        internal static void SetChatBanTime(GuildAcademyMember member, int time)
        {
            member.ChatBanTime = time;

            using (var sp = new StoredProcedure("usp_GuildAcademy_setChatBanTime", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", member.GuildAcademy.Guild.ID, -1);
                sp.AddParameter("nCharNo", member.CharNo, -1);
                sp.AddParameter("nChatBanTime", member.ChatBanTime, -1);
                sp.AddOutput<int>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Changes the academy master in memory first, then stores the master's character number
        /// for the owning guild.
        /// </summary>
        internal static void SetAcademyMaster(GuildAcademy acad, GuildMember guildMember)
        {
            acad.Master = guildMember;

            using (var sp = new StoredProcedure("usp_GuildAcademy_setMaster", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", acad.Guild.ID, -1);
                sp.AddParameter("nCharNo", guildMember.CharNo, -1);
                sp.AddOutput<int>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Creates a guild row using the fixed member limit and creation cost from GuildLogic, and
        /// returns the number the database assigns through nNo; it does not load the new guild into
        /// the cache.
        /// </summary>
        internal static void Create(WMCharacter character, string guildName, string password, byte type, out int nNo)
        {
            using (var sp = new StoredProcedure("p_Guild_Make", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("sName", guildName, 16);
                sp.AddParameter("sPassword", password, 12);
                sp.AddParameter("nMaxMembers", (int)GuildLogic.GUILD_MAX_MEMBERS, -1);
                sp.AddParameter("nType", type, -1);
                sp.AddParameter("nMakerCharNo", character.CharNo, -1);
                sp.AddParameter("nMakerPay", GuildLogic.GUILD_CREATE_PAY, -1);
                sp.AddParameter("nMakerNeedItemID", 65535, -1);
                sp.AddOutput<int>("nNo", -1);

                nNo = sp.Run().GetOutput<int>("nNo");
            }
        }

        /// <summary>
        /// Stores a guild membership with the member's current grade; it does not add the member to
        /// any in-memory list.
        /// </summary>
        internal static void Join(GuildMember member)
        {
            using (var sp = new StoredProcedure("p_Guild_Member_Join", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", member.Guild.ID, -1);
                sp.AddParameter("nCharNo", member.CharNo, -1);
                sp.AddParameter("nGrade", member.Grade, -1);
                sp.AddOutput<byte>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Stores an academy membership, keyed by the owning guild's ID, with the member's current
        /// grade.
        /// </summary>
        internal static void Join(GuildAcademyMember member)
        {
            using (var sp = new StoredProcedure("usp_GuildAcademy_setMember", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", member.GuildAcademy.Guild.ID, -1);
                sp.AddParameter("nCharNo", member.CharNo, -1);
                sp.AddParameter("nGrade", member.Grade, -1);
                sp.AddOutput<int>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Records a graduate in memory and in the database, then raises the character to guild
        /// MEMBER grade in the database.
        /// </summary>
        internal static void Graduate(GuildAcademyMember member)
        {
            // Insert into graduates.
            try
            {
                // Graduate level and date are taken at call time from the member's current level
                // and the server clock.
                member.GraduateLevel = member.Level;
                member.GraduateDate = DateTime.Now;

                // The member goes into the in-memory graduates list before the database call, so
                // it stays in the list even if that call throws.
                member.GuildAcademy.Graduates.Add(member);

                using (var sp = new StoredProcedure("usp_GuildAcademy_setGraduate", Program.ServerInstance.ODBCConnection))
                {
                    sp.AddParameter("nNo", member.GuildAcademy.Guild.ID, -1);
                    sp.AddParameter("nCharNo", member.CharNo, -1);
                    sp.AddParameter("sID", member.Name, 40);
                    sp.AddParameter("nClass", (byte)member.Class, -1);
                    sp.AddParameter("nGraduateLevel", (int)member.Level, -1);
                    sp.AddOutput<int>("nRet", -1);

                    sp.Run();
                }
            }
            catch { }

            // Raise guild member grade.
            using (var sp = new StoredProcedure("usp_GuildAcademy_raiseMember", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", member.GuildAcademy.Guild.ID, -1);
                sp.AddParameter("nCharNo", member.CharNo, -1);
                sp.AddParameter("nGrade", (byte)GuildMemberGrade.MEMBER, -1);
                sp.AddOutput<int>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Removes the guild membership in the database only; caches and member lists are left to
        /// the caller.
        /// </summary>
        internal static void Leave(GuildMember member)
        {
            using (var sp = new StoredProcedure("p_Guild_Member_Leave", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", member.Guild.ID, -1);
                sp.AddParameter("nCharNo", member.CharNo, -1);
                sp.AddOutput<int>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Removes the academy membership in the database only, keyed by the owning guild's ID.
        /// </summary>
        internal static void Leave(GuildAcademyMember member)
        {
            using (var sp = new StoredProcedure("usp_GuildAcademy_delMember", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nNo", member.GuildAcademy.Guild.ID, -1);
                sp.AddParameter("nCharNo", member.CharNo, -1);
                sp.AddOutput<int>("nRet", -1);

                sp.Run();
            }
        }

        /// <summary>
        /// Rebuilds a character's guild and academy links from the database membership numbers,
        /// loading guilds into the cache when needed.
        /// </summary>
        internal static void SetGuild(WMCharacter character)
        {
            int nNo = GuildService.GetGuildNo(character.CharNo);
            int academyNo = GuildService.GetGuildAcademyNo(character.CharNo);

            // All four links are cleared first so that a character who has left a guild or academy
            // keeps no stale reference.
            character.Guild = null;
            character.GuildAcademy = null;
            character.GuildMember = null;
            character.GuildAcademyMember = null;

            Guild guild = null;

            // Zero or a negative number from the lookup means no guild membership.
            if (nNo > 0 && GuildService.GetGuild(nNo, out guild))
            {
                character.Guild = guild;
                // Takes the first member with a matching character number, expecting the cached
                // member list to contain this character.
                character.GuildMember = guild.Members.Filter(m => m.CharNo == character.CharNo)[0];
                // Defaults to the guild's own academy; the block below replaces it when the
                // character is an academy member of some guild.
                character.GuildAcademy = guild.GuildAcademy;
            }

            Guild academyGuild = null;

            // Example: membership numbers 5 and 9 give Guild = guild 5 with its member record,
            // while GuildAcademy and GuildAcademyMember come from guild 9's academy.
            if (academyNo > 0 && GuildService.GetGuild(academyNo, out academyGuild))
            {
                character.GuildAcademy = academyGuild.GuildAcademy;
                character.GuildAcademyMember = academyGuild.GuildAcademy.Members.Filter(m => m.CharNo == character.CharNo)[0];
            }
        }

        /// <summary>
        /// Looks in the cache first and falls back to Load when the lookup yields null; returns
        /// whether a guild was found.
        /// </summary>
        internal static bool GetGuild(int nNo, out Guild guild)
        {
            guild = GuildService.Guilds[nNo];

            if (guild == null)
                guild = GuildService.Load(nNo);

            return guild != null;
        }

        /// <summary>
        /// Resolves a guild name to its number through the database, then looks that number up
        /// through the number overload, which may load it.
        /// </summary>
        internal static bool GetGuild(string guildName, out Guild guild)
        {
            using (var sp = new StoredProcedure("p_Guild_GetNo", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("sName", guildName, 16);
                sp.AddOutput<int>("nNo", -1);
                sp.AddOutput<int>("nRet", -1);

                return GuildService.GetGuild(sp.Run().GetOutput<int>("nNo"), out guild);
            }
        }

        /// <summary>
        /// Returns the guild number the database reports for a character, used by SetGuild where
        /// values of zero or less mean none.
        /// </summary>
        internal static int GetGuildNo(int charNo)
        {
            using (var sp = new StoredProcedure("p_Guild_GetMyNo", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nCharNo", charNo, -1);
                sp.AddOutput<int>("nNo", -1);

                return sp.Run().GetOutput<int>("nNo");
            }
        }

        /// <summary>
        /// Returns the number of the guild whose academy the character belongs to, treated the same
        /// way by SetGuild.
        /// </summary>
        internal static int GetGuildAcademyNo(int charNo)
        {
            using (var sp = new StoredProcedure("usp_GuildAcademy_GetMyNo", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nCharNo", charNo, -1);
                sp.AddOutput<int>("nNo", -1);

                return sp.Run().GetOutput<int>("nNo");
            }
        }

        /// <summary>
        /// Copies live class, level and map from the character into the cached member, marks the
        /// login time and links the character to the record.
        /// </summary>
        internal static void Assign(GuildMember member, WMCharacter character)
        {
            member.Class = character.Class;
            member.Level = character.Level;
            member.MapIndx = character.MapIndx;
            member.LastLogin = DateTime.Now;
            member.WMCharacter = character;
        }

        /// <summary>
        /// Academy version of Assign with the same fields and link.
        /// </summary>
        internal static void Assign(GuildAcademyMember member, WMCharacter character)
        {
            member.Class = character.Class;
            member.Level = character.Level;
            member.MapIndx = character.MapIndx;
            member.LastLogin = DateTime.Now;
            member.WMCharacter = character;
        }

        /// <summary>
        /// Sends the academy member list in messages of up to 38 entries, each given a start and
        /// end index. Example: 80 members go as [0,38), [38,76) and [76,80); an empty list sends
        /// nothing.
        /// </summary>
        internal static void SendAcademyMembers(GuildAcademy guildAcademy, WMCharacter character)
        {
            for (int i = 0; i < guildAcademy.Members.Count; i += 38)
                new PROTO_NC_GUILD_ACADEMY_MEMBER_LIST_ACK(guildAcademy, i, Math.Min(i + 38, guildAcademy.Members.Count)).Send(character);
        }

        /// <summary>
        /// Same 38-per-message paging as SendAcademyMembers, for guild members.
        /// </summary>
        internal static void SendGuildMembers(Guild guild, WMCharacter character)
        {
            for (int i = 0; i < guild.Members.Count; i += 38)
                new PROTO_NC_GUILD_MEMBER_LIST_ACK(guild, i, Math.Min(i + 38, guild.Members.Count)).Send(character);
        }

        /// <summary>
        /// Sends a guild's name only if it is already cached; unknown numbers are ignored without a
        /// database lookup.
        /// </summary>
        internal static void SendName(int nNo, WMCharacter character)
        {
            if (!GuildService.Guilds.TryGetValue(nNo, out var guild))
                return;

            new PROTO_NC_GUILD_NAME_ACK(guild).Send(character);
        }

        /// <summary>
        /// Sorts the cached history newest first and sends up to 30 events; the sort changes the
        /// stored list order itself.
        /// </summary>
        internal static void SendHistory(Guild guild, WMCharacter character)
        {
            if (guild == null)
                return;

            // Negating the date comparison gives descending order, so the newest event comes
            // first.
            guild.History.Sort((h1, h2) => -1 * h1.Date.CompareTo(h2.Date));

            var events = new FastList<GuildHistoryEvent>(guild.History.Take(Math.Min(30, guild.History.Count)));

            new PROTO_NC_GUILD_HISTORY_LIST_ACK((ushort)GenericHeader.NC_GUILD_HISTORY_LIST_ACK, events).Send(character);
        }

        /// <summary>
        /// Academy version of SendHistory, with the same in-place newest-first sort and 30-event
        /// limit.
        /// </summary>
        internal static void SendHistory(GuildAcademy guildAcademy, WMCharacter character)
        {
            if (guildAcademy == null)
                return;

            guildAcademy.History.Sort((h1, h2) => -1 * h1.Date.CompareTo(h2.Date));

            var events = new FastList<GuildHistoryEvent>(guildAcademy.History.Take(Math.Min(30, guildAcademy.History.Count)));

            new PROTO_NC_GUILD_ACADEMY_HISTORY_LIST_ACK((ushort)GenericHeader.NC_GUILD_ACADEMY_HISTORY_LIST_ACK, events).Send(character);
        }

        /// <summary>
        /// Sends the guild list in pages, limited to one full send per two minutes per character;
        /// within that window a small list gets an empty reply and a large one gets nothing.
        /// </summary>
        internal static void SendGuilds(WMCharacter character)
        {
            var guilds = new FastList<Guild>(GuildService.Guilds.Values);
            int count = guilds.Count;
            // A list that fits in one message is flagged 3, otherwise the first page is flagged 1
            // and later pages 0.
            byte nFirst = (byte)(count <= (int)GenericLimits.MAX_GUILD_COUNT_IN_MESSAGE ? 3 : 1);

            // Within two minutes of the last full send and with a list that fits one message, only
            // an empty reply carrying the flag goes out and the timestamp is left unchanged.
            if (DateTime.Now <= character.LastGuildListView.AddMinutes(2) && count <= (int)GenericLimits.MAX_GUILD_COUNT_IN_MESSAGE)
            {
                new PROTO_NC_GUILD_LIST_ACK((ushort)GenericHeader.NC_GUILD_LIST_ACK, nFirst, null, null).Send(character);
                return;
            }
            else if (DateTime.Now <= character.LastGuildListView.AddMinutes(2) && count >= (int)GenericLimits.MAX_GUILD_COUNT_IN_MESSAGE)
            {
                return;
            }
            else character.LastGuildListView = DateTime.Now;

            while (count > 0)
            {
                int supply = Math.Min((int)GenericLimits.MAX_GUILD_COUNT_IN_MESSAGE, guilds.Count);
                var seclist = new FastList<Guild>(guilds.Take(supply));

                // Each page message carries a fresh copy of the complete guild list together with
                // the current page.
                new PROTO_NC_GUILD_LIST_ACK((ushort)GenericHeader.EXT_PROTO_NC_GUILD_LIST_ACK, nFirst, new FastList<Guild>(GuildService.Guilds.Values), seclist).Send(character);

                guilds.RemoveRange(0, supply);
                nFirst = 0;
                count -= supply;
            }
        }

        /// <summary>
        /// Sends every cached academy in pages of 98; the first page is flagged 1, middle pages 0,
        /// and the flag becomes 2 once the list is used up.
        /// </summary>
        internal static void SendGuildAcademies(WMCharacter character)
        {
            var guilds = new FastList<GuildAcademy>(GuildService.GuildAcademies.Values);
            int count = guilds.Count;
            byte nFirst = 1;

            while (count > 0)
            {
                int supply = Math.Min(98, guilds.Count);
                var seclist = new FastList<GuildAcademy>(guilds.Take(supply));

                new PROTO_NC_GUILD_ACADEMY_LIST_ACK((ushort)GenericHeader.EXT_PROTO_NC_GUILD_ACADEMY_LIST_ACK, nFirst, new FastList<GuildAcademy>(GuildService.GuildAcademies.Values), seclist).Send(character);

                guilds.RemoveRange(0, supply);
                // Example: 200 academies go as 98 flagged 1, 98 flagged 0, then 4 flagged 2; a
                // single page keeps flag 1 because the loop ends before the 2 is sent.
                nFirst = (byte)(guilds.Count > 0 ? 0 : 2);
                count -= supply;
            }
        }

        /// <summary>
        /// Sends the academy ranking, read from the database when roundTime is 1 and otherwise
        /// copied from GuildAcademyEngine.Ranking, in pages of 92.
        /// </summary>
        internal static void SendRanking(WMCharacter character, int roundTime)
        {
            FastList<GuildAcademy> guildAcademies = new FastList<GuildAcademy>();
            FastList<GuildAcademy> collectionForSend = new FastList<GuildAcademy>();

            if (roundTime == 1)
            {
                using (var sp = new StoredProcedure("usp_GuildAcademy_getRanking", Program.ServerInstance.ODBCConnection))
                {
                    // The ranking procedure is called with a count of 2.
                    sp.AddParameter("nCount", 2, -1);
                    sp.AddOutput<int>("nRet", -1);

                    using (var reader = sp.RunReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Rows become lightweight academy objects holding only rank, guild
                                // name, master name and points, built for this message and not
                                // cached.
                                collectionForSend.Add(new GuildAcademy()
                                {
                                        Rank = reader.GetInt32(1),
                                        Guild = new Guild() { Name = reader.GetString(3) },
                                        Master = new GuildMember() { Name = reader.GetString(5) },
                                        Points = reader.GetInt32(6)
                                });
                            }
                        }
                    }
                }

                // guildAcademies keeps the full set for every message while collectionForSend is
                // consumed page by page.
                guildAcademies.AddRange(collectionForSend);
            }
            else
            {
                collectionForSend.AddRange(GuildAcademyEngine.Ranking);
                guildAcademies.AddRange(GuildAcademyEngine.Ranking);
            }

            int remaining = collectionForSend.Count;
            byte nFirst = 1;
            while (remaining > 0)
            {
                int supply = Math.Min(92, collectionForSend.Count);
                var seclist = new FastList<GuildAcademy>(collectionForSend.Take(supply));

                new PROTO_NC_GUILD_ACADEMY_GET_RANKING_LIST_ACK((ushort)GenericHeader.EXT_PROTO_NC_GUILD_ACADEMY_GET_RANKING_LIST_ACK, nFirst, GuildAcademyEngine.LastAggregationDate, guildAcademies, seclist).Send(character);

                collectionForSend.RemoveRange(0, supply);
                // Flags follow the same pattern as the academy list: 1 for the first page, 0 in
                // the middle, 2 after the last when there are several pages.
                nFirst = (byte)(collectionForSend.Count > 0 ? 0 : 2);
                remaining -= supply;
            }

            collectionForSend.Clear();
        }

        /// <summary>
        /// Looks a guild up by name, returns silently if it is not found, and sends its academy
        /// graduates in pages of 40.
        /// </summary>
        internal static void SendGraduates(string guildName, WMCharacter character)
        {
            Guild guild;

            if (!GuildService.GetGuild(guildName, out guild))
                return;

            var members = new FastList<GuildAcademyMember>(guild.GuildAcademy.Graduates);
            int count = members.Count;
            byte nFirst = 1;

            // With no graduates a single message with flag 1 and an empty list is still sent, so
            // the client always gets a reply.
            if (count == 0)
                new PROTO_NC_GUILD_ACADEMY_GET_GRADUATE_ACK((ushort)GenericHeader.EXT_PROTO_NC_GUILD_ACADEMY_GET_GRADUATE_ACK, guild.GuildAcademy, nFirst, members).Send(character);
            else
            {
                while (count > 0)
                {
                    int supply = Math.Min(40, count);
                    var seclist = new FastList<GuildAcademyMember>(members.Take(supply));

                    new PROTO_NC_GUILD_ACADEMY_GET_GRADUATE_ACK((ushort)GenericHeader.EXT_PROTO_NC_GUILD_ACADEMY_GET_GRADUATE_ACK, guild.GuildAcademy, nFirst, seclist).Send(character);

                    members.RemoveRange(0, supply);
                    // Example: 90 graduates go as 40 flagged 1, 40 flagged 0, then 10 flagged 2.
                    nFirst = (byte)(members.Count > 0 ? 0 : 2);
                    count -= supply;
                }
            }
        }

        /// <summary>
        /// Sets GuildAcademyEngine.LastResetDate from the reset log, keeping the value from the
        /// last row read.
        /// </summary>
        internal static void GetLastRankingReset()
        {
            using (var sp = new StoredProcedure("usp_GuildAcademyReset_Get", Program.ServerInstance.ODBCConnection))
            {
                using (var reader = sp.RunReader())
                {
                    if (!reader.HasRows)
                    {
                        // With no reset recorded the date is set to eight days before now in UTC.
                        GuildAcademyEngine.LastResetDate = DateTime.UtcNow.AddDays(-8);
                        return;
                    }

                    while (reader.Read())
                        GuildAcademyEngine.LastResetDate = reader.GetDateTime(0); //last record is the actual last reset, it returns in asc order
                }
            }
        }

        /// <summary>
        /// Sends a logging-in character its guild and academy state and announces it to the other
        /// members; notify forces the logon announcement even when the character has logged in
        /// before.
        /// </summary>
        internal static void Login(WMCharacter character, bool notify = false)
        {
            // Characters with a guild number of zero or less get no guild messages at all.
            if (character.GuildNo <= 0)
                return;

            new PROTO_NC_CHAR_GUILD_ACADEMY_CMD(character).Send(character);
            new PROTO_NC_CHAR_GUILD_CMD(character).Send(character);

            // Academy members get the academy view only; other characters get both the academy and
            // the guild member lists.
            if (character.IsAcademyMember)
            {
                // Refreshes the cached member from the live character before the member list is
                // sent, so the list shows current level and map.
                GuildService.Assign(character.GuildAcademyMember, character);
                GuildService.SendAcademyMembers(character.GuildAcademy, character);

                // The logon notice goes out on the first login or when notify is set, while the
                // map notice below is sent every time.
                if (!character.HasLoggedIn || notify)
                    new PROTO_NC_GUILD_ACADEMY_MEMBER_LOGON_CMD(character.GuildAcademyMember).Broadcast(character.GuildAcademy, true);

                new PROTO_NC_GUILD_ACADEMY_MEMBER_MAP_CMD(character.GuildAcademyMember).Broadcast(character.GuildAcademy, true);
            }
            else
            {
                // Guild members also receive the war list and the emblem info for their guild.
                GuildService.Assign(character.GuildMember, character);
                GuildService.SendAcademyMembers(character.GuildAcademy, character);
                GuildService.SendGuildMembers(character.Guild, character);

                new PROTO_NC_GUILD_WAR_LIST_ACK((ushort)GenericHeader.EXT_PROTO_NC_GUILD_WAR_LIST_ACK, character.Guild).Send(character);
                new PROTO_NC_GUILD_EMBLEM_INFO_CMD(character.Guild).Send(character);

                if (!character.HasLoggedIn || notify)
                    new PROTO_NC_GUILD_MEMBER_LOGON_CMD(character.GuildMember).Broadcast(character.Guild, false);

                new PROTO_NC_GUILD_MEMBER_MAP_CMD(character.GuildMember).Broadcast(character.Guild, false);
            }
        }

        /// <summary>
        /// Unlinks the character from its cached guild and academy member records and sends logoff
        /// notices, each only if that record is currently online.
        /// </summary>
        internal static void Logout(WMCharacter character)
        {
            if (GuildService.GuildMembers.TryGetValue(character.CharNo, out var guildMember) && guildMember.IsOnline)
            {
                // The link is cleared before the notices are sent to the members.
                guildMember.WMCharacter = null;

                guildMember.Guild.ToMembers(member =>
                    new PROTO_NC_GUILD_MEMBER_LOGOFF_CMD(guildMember).Send(member.WMCharacter));
            }

            if (GuildService.GuildAcademyMembers.TryGetValue(character.CharNo, out var acadMember) && acadMember.IsOnline)
            {
                acadMember.WMCharacter = null;

                acadMember.GuildAcademy.ToMembers(member =>
                    new PROTO_NC_GUILD_ACADEMY_MEMBER_LOGOFF_CMD(acadMember).Send(member.WMCharacter));

                // Academy logoff is sent to the academy's members and also to the members of the
                // parent guild.
                acadMember.GuildAcademy.Guild.ToMembers(member =>
                    new PROTO_NC_GUILD_ACADEMY_MEMBER_LOGOFF_CMD(acadMember).Send(member.WMCharacter));
            }
        }
    }
}
