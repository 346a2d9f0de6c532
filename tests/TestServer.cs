using System;
using System.Data.Odbc;
using System.IO;
using System.Threading;
using REDLib.Networking;
using REDLib.Networking.Messages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorldManagerServer.Tests
{
    /// <summary>
    /// Starts the server once per run the way its Program does, with settings pointing at
    /// loopback ports and the database .ci/run loaded; the login server, zone 0 and zone 1 are
    /// played by peers.
    /// </summary>
    public static class TestServer
    {
        public const string ODBC = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=wm;Uid=wm;Pwd=wm;";
        public const int ZonePort = 19110, ClientPort = 19111, LoginPort = 19010;
        public static readonly Peer Login, Zone0, Zone1;
        public static readonly OdbcConnection Db = new OdbcConnection(ODBC);
        private static readonly ManualResetEvent Accepted = new ManualResetEvent(false);

        static TestServer()
        {
            Db.Open();
            var settings = Path.Combine(Path.GetTempPath(), $"wm-test-{Environment.ProcessId}.ini");
            File.WriteAllText(settings, $"ListenHost=127.0.0.1\nZonePort={ZonePort}\nClientPort={ClientPort}\nLoginHost=127.0.0.1\nLoginPort={LoginPort}\n" +
                $"WorldNo=0\nWorldName=TestWorld\nODBC={ODBC}\nDataFolder={Path.Combine(AppContext.BaseDirectory, "Data")}\n");
            Peer login = null;
            Client.Listen("127.0.0.1", LoginPort, client => { login = Peer.Accepted(client); Accepted.Set(); });
            new Thread(() => Program.Main(new[] { settings })) { IsBackground = true }.Start();
            Assert.True(Accepted.WaitOne(30000), "the server did not connect to the login server");
            Login = login;
            Login.Expect(NETCOMMAND.NC_LOCAL_REGISTERWORLD_REQ, 30000);
            Login.Send(NETCOMMAND.NC_LOCAL_REGISTERWORLD_ACK, true);
            Zone0 = RegisterZone(0);
            Zone1 = RegisterZone(1);
        }

        public static Peer RegisterZone(byte number)
        {
            var zone = Peer.Connect(ZonePort);
            zone.Send(NETCOMMAND.NC_LOCAL_REGISTERZONE_REQ, number, "127.0.0.1", 16, 9200 + number);
            Assert.True(zone.Expect(NETCOMMAND.NC_LOCAL_REGISTERZONE_ACK).ReadBoolean());
            return zone;
        }

        public static object Scalar(string sql, params object[] values)
        {
            using var cmd = new OdbcCommand(sql, Db);
            foreach (var value in values)
                cmd.Parameters.Add(new OdbcParameter { Value = value });
            return cmd.ExecuteScalar();
        }
    }
}
