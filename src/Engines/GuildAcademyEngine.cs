/*
 * Runs periodic guild academy upkeep on each Main call. Chat bans count down and drop out, points
 * reset weekly through two stored procedures, and the shared Ranking is rebuilt at most once per
 * RankingUpdateTick of Time.Milliseconds(). ChatBan feeds ChatBannedMembers, which Main drains as
 * ban times reach zero.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Guild;
using REDLib.Platform;
using REDLib.SQL;
using WorldManagerServer.Services;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace WorldManagerServer.Engines
{
    public class GuildAcademyEngine : IEngine
    {
        public static DateTime LastResetDate { get; set; }
        public static DateTime LastAggregationDate { get; set; }
        public static FastList<GuildAcademy> Ranking = new FastList<GuildAcademy>();
        public static FastList<GuildAcademyMember> ChatBannedMembers = new FastList<GuildAcademyMember>();

        private const long RankingUpdateTick = 300000;
        private long LastAggregation;

        private long NextChatBanUpdate;

        public void Main(long now)
        {
			// A ban counted down to 0 in an earlier pass leaves the list here.
			ChatBannedMembers.RemoveAll(member => member.ChatBanTime <= 0);
            if (NextChatBanUpdate <= now)
            {
                // There is one decrement per 60000 of now, so a ChatBanTime of 3 reaches 0 three
                // steps later.
                NextChatBanUpdate = now + 60000; //60* 1000
                for (var i = ChatBannedMembers.GetUpperBound(); i >= 0; i--)
                {
                    var member = ChatBannedMembers[i];
                    GuildService.SetChatBanTime(member, member.ChatBanTime - 1);
                }
            }
			// An unassigned LastResetDate is DateTime.MinValue, so the first pass resets at once;
			// setRanking runs before resetAll.
			if (DateTime.UtcNow >= LastResetDate.AddDays(7))
            {
				LastResetDate = DateTime.UtcNow;
				var allAcademies = new FastList<GuildAcademy>(GuildService.GuildAcademies.Values);
				for (var i = allAcademies.GetUpperBound(); i >= 0; i--)
				{
					allAcademies[i].Points = 0;
				}
				using (StoredProcedure storedProcedure = new StoredProcedure("usp_GuildAcademy_setRanking", Program.ServerInstance.ODBCConnection))
				{
					storedProcedure.AddOutput("nRet", -1);
					storedProcedure.Run();
				}
				using (StoredProcedure storedProcedure = new StoredProcedure("usp_GuildAcademy_resetAll", Program.ServerInstance.ODBCConnection))
				{
					storedProcedure.AddOutput("nRet", -1);
					storedProcedure.Run();
				}
			}
            if (Time.Milliseconds() - LastAggregation < RankingUpdateTick)
                return;
            LastAggregationDate = DateTime.Now;
            LastAggregation = Time.Milliseconds();
            // Ranking is emptied and refilled from every academy before sorting.
            Ranking.Clear();
            Ranking.AddRange(new FastList<GuildAcademy>(GuildService.GuildAcademies.Values));
            Ranking.Sort((a1, a2) => (-1) * a1.Points.CompareTo(a2.Points));

            // Ranks are dense over the descending sort, so points 50, 50, 30 give ranks 1, 1, 2.
            int nextPosition = 1, prevPoint = 0;
            for (var i = 0; i < Ranking.Count; i++)
            {
                var academy = Ranking[i];
                if (prevPoint > academy.Points)
                    nextPosition++;
                prevPoint = academy.Points;
                academy.Rank = nextPosition;
            }
        }


        /// <summary>
        /// Skips members already listed, so this method adds no duplicates.
        /// </summary>
        public static void ChatBan(GuildAcademyMember member)
        {
            if (ChatBannedMembers.Contains(member))
                return;
            ChatBannedMembers.Add(member);
        }
    }

}
