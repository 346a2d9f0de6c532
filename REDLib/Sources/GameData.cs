using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using REDLib.Collections;
using REDLib.Enums;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.KQ;
using REDLib.Mathematics;
using REDLib.World;

namespace REDLib.Sources
{
    /// <summary>
    /// Reads the game data: comma-separated text files with a header line.
    /// </summary>
    public static class GameData
    {
        public static FastList<string[]> ReadCsv(string path)
        {
            return File.ReadAllLines(path).Skip(1).Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(',').Select(field => field.Trim()).ToArray()).ToFastList();
        }

        /// <summary>
        /// MapInfo.csv: IndxName, ZoneNo, RegenX, RegenY, SubFrom, SubTo. A map whose SubFrom and
        /// SubTo are numbers is instanced, with the handles SubFrom to SubTo free.
        /// </summary>
        public static Dictionary<string, Map> LoadMaps(string path, out Dictionary<string, Field> fields)
        {
            var maps = new Dictionary<string, Map>();
            fields = new Dictionary<string, Field>();
            foreach (var row in ReadCsv(path))
            {
                var field = new Field { ZoneNo = byte.Parse(row[1]), SubFrom = row[4], SubTo = row[5] };
                if (int.TryParse(row[4], out int from) && int.TryParse(row[5], out int to))
                    for (int handle = from; handle <= to; handle++)
                        field.SubHandles.Enqueue(handle);
                maps[row[0]] = new Map { IndxName = row[0], Field = field, RegenX = int.Parse(row[2]), RegenY = int.Parse(row[3]) };
                fields[row[0]] = field;
            }
            return maps;
        }

        /// <summary>
        /// SingleData.csv: Key, Value.
        /// </summary>
        public static Dictionary<string, int> LoadSingleData(string path)
        {
            return ReadCsv(path).ToDictionary(row => row[0], row => int.Parse(row[1]));
        }

        /// <summary>
        /// FriendPointReward.csv: ItemID, Count, Rate.
        /// </summary>
        public static FastList<FriendPointReward> LoadFriendPointRewards(string path)
        {
            return ReadCsv(path).Select(row => new FriendPointReward
            {
                ItemID = ushort.Parse(row[0]),
                Count = byte.Parse(row[1]),
                Rate = int.Parse(row[2]),
            }).ToFastList();
        }

        /// <summary>
        /// KingdomQuest.csv: ID, Title, StartTime ("+N": N minutes after loading, or "HH:mm": the
        /// next such time), StartWaitTime, NextStartDelay (minutes), MinPlayerCount,
        /// MaxPlayerCount, MinLevel, MaxLevel, UseClasses (class numbers joined by |),
        /// DemandGender, BaseMap, DivideType, RedX, RedY, BlueX, BlueY.
        /// </summary>
        public static FastList<KingdomQuest> LoadKingdomQuests(string path)
        {
            return ReadCsv(path).Select(row => new KingdomQuest
            {
                ID = ushort.Parse(row[0]),
                Title = row[1],
                StartTime = ParseStartTime(row[2]),
                StartWaitTime = int.Parse(row[3]),
                NextStartDelay = int.Parse(row[4]),
                MinPlayerCount = int.Parse(row[5]),
                MaxPlayerCount = int.Parse(row[6]),
                MinLevel = byte.Parse(row[7]),
                MaxLevel = byte.Parse(row[8]),
                UseClasses = row[9].Split('|').Select(c => (CharacterClass)byte.Parse(c)).ToFastList(),
                DemandGender = (KQGender)byte.Parse(row[10]),
                Map = new KQMap { BaseMap = row[11] },
                KQTeam = new KQTeam
                {
                    DivideType = (KQTeamDivideType)byte.Parse(row[12]),
                    RedRegen = new Vector2(int.Parse(row[13]), int.Parse(row[14])),
                    BlueRegen = new Vector2(int.Parse(row[15]), int.Parse(row[16])),
                },
            }).ToFastList();
        }

        private static DateTime ParseStartTime(string value)
        {
            if (value.StartsWith("+"))
                return DateTime.Now.AddMinutes(double.Parse(value.Substring(1), CultureInfo.InvariantCulture));
            var time = DateTime.Today.Add(TimeSpan.ParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture));
            return time < DateTime.Now ? time.AddDays(1) : time;
        }
    }
}
