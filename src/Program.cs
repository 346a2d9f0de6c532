/*
 * Starts the world manager. It builds the WorldServer from the settings file, hooks Ctrl+C and
 * SIGTERM to Stop, and loads game data into static properties that the logic classes read. It then
 * loads guilds, schedules kingdom quests, registers message handlers, listens and connects to the
 * login server. One loop handles incoming messages, registers the world with the login server once
 * and runs each engine with the current time, until IsRunning turns false and the server is
 * closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Extensions;
using REDLib.GameObjects.Items;
using REDLib.KQ;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Platform;
using REDLib.Sources;
using REDLib.Tutorial;
using REDLib.World;
using WorldManagerServer.Engines;
using WorldManagerServer.Internal;
using WorldManagerServer.Services;

namespace WorldManagerServer
{
    public static class Program
    {
        public static WorldServer ServerInstance { get; private set; }
        public static Dictionary<string, int> SingleData { get; private set; }
        public static string[] MsgWorldManager { get; private set; }
        public static Dictionary<string, Map> MapInfo { get; private set; }
        public static Dictionary<string, Field> Field { get; private set; }
        public static TutorialMap TutorialMap { get; private set; }
        public static string StartMap { get; private set; }
        public static FastList<FriendPointReward> FriendPointReward { get; private set; }
        public static FastList<KingdomQuest> KingdomQuests { get; private set; }
        /// <summary>
        /// Each entry holds a style kind, value and cost; a BeautyShop.csv row Hair, 5, 1000
        /// becomes (1, 5, 1000).
        /// </summary>
        public static FastList<(byte Kind, byte Value, long Cost)> BeautyShop { get; private set; }

        /// <summary>
        /// Runs the server until ServerInstance.Stop(); the first argument is the settings file.
        /// </summary>
        public static void Main(string[] args)
        {
            Log.Info($"WorldManagerServer {Dalledor.REDVersion.PublicVersion} ({Dalledor.REDVersion.CopyrightYear})");
            // Without an argument, WorldManagerServer.ini next to the executable is used.
            var settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "WorldManagerServer.ini");
            ServerInstance = new WorldServer(settingsPath);
            // Cancelling the event keeps the process alive, so the loop can end and Close can run.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; ServerInstance.Stop(); };
            // The registration lives until Main returns; cancelling keeps SIGTERM from ending the
            // process before Close.
            using var stopOnTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; ServerInstance.Stop(); });

            // DataFolder is resolved against the settings file's folder: with settings in folder A
            // and DataFolder Data, files load from A/Data, while an absolute DataFolder is used as
            // it stands.
            var dataFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsPath)), ServerInstance.Settings["DataFolder"]);
            // LoadMaps also returns the field table by map index, which EndLink uses to return
            // instance handles.
            MapInfo = GameData.LoadMaps(Path.Combine(dataFolder, "MapInfo.csv"), out var fields);
            Field = fields;
            SingleData = GameData.LoadSingleData(Path.Combine(dataFolder, "SingleData.csv"));
            MsgWorldManager = File.ReadAllLines(Path.Combine(dataFolder, "MsgWorldManager.txt"));
            FriendPointReward = GameData.LoadFriendPointRewards(Path.Combine(dataFolder, "FriendPointReward.csv"));
            KingdomQuests = GameData.LoadKingdomQuests(Path.Combine(dataFolder, "KingdomQuest.csv"));
            // The style kinds stand in the order of the wire's kind byte.
            BeautyShop = GameData.ReadCsv(Path.Combine(dataFolder, "BeautyShop.csv")).Select(row =>
                ((byte)Array.IndexOf(new[] { "Gender", "Hair", "Face", "Voice" }, row[0]), byte.Parse(row[1]), long.Parse(row[2]))).ToFastList();
            // Both the StartMap and TutorialMap rows must be present, or the lookups throw; a
            // repeated key makes ToDictionary throw.
            var startMaps = GameData.ReadCsv(Path.Combine(dataFolder, "StartMaps.csv")).ToDictionary(row => row[0], row => row[1]);
            StartMap = startMaps["StartMap"];
            TutorialMap = new TutorialMap { MapIndx = startMaps["TutorialMap"] };

            GuildService.LoadAllGuilds();
            GuildService.GetLastRankingReset();
            foreach (var kingdomQuest in KingdomQuests)
                KQService.Schedule(kingdomQuest);

            NetworkMessage.RegisterHandlers(typeof(Program).Assembly);
            ServerInstance.Listen();
            Log.Info($"Listening for zones on {ServerInstance.Settings["ZonePort"]} and clients on {ServerInstance.Settings["ClientPort"]}");
            ServerInstance.ConnectLogin();

            // Each pass runs the engines in this order with one timestamp.
            var engines = new IEngine[] { new DelayedActionEngine(), new GuildAcademyEngine(), new KQEngine(), new MiscEngine() };
            bool registered = false;
            while (ServerInstance.IsRunning)
            {
                NetworkMessage.HandleIncoming();
                // The registration goes out once the login server's seed has set the encryption.
                if (!registered && ServerInstance.LoginServer.Encrypts)
                {
                    // The flag limits the registration to a single send.
                    registered = true;
                    new PROTO_NC_LOCAL_REGISTERWORLD_REQ(byte.Parse(ServerInstance.Settings["WorldNo"]), ServerInstance.Settings["WorldName"],
                        ServerInstance.Settings["ListenHost"], int.Parse(ServerInstance.Settings["ClientPort"])).SendLocal(ServerInstance.LoginServer);
                }
                var now = Time.Milliseconds();
                foreach (var engine in engines)
                {
                    // An engine that throws is logged and skipped for this pass only; the other
                    // engines and the loop go on.
                    try
                    {
                        engine.Main(now);
                    }
                    catch (Exception e)
                    {
                        Log.Warn($"{engine.GetType().Name}: {e}");
                    }
                }
                // The pause keeps the loop from spinning, allowing at most about 200 passes a
                // second.
                Thread.Sleep(5);
            }
            // Close runs only after Stop has ended the loop.
            ServerInstance.Close();
            Log.Info("Stopped");
        }
    }
}
