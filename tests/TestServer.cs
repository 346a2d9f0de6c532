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
        // WM_TEST_PORT_BASE lets runs side by side use their own ports.
        private static readonly int PortBase = int.TryParse(Environment.GetEnvironmentVariable("WM_TEST_PORT_BASE"), out var portBase) ? portBase : 19000;
        public static readonly int ZonePort = PortBase + 110, ClientPort = PortBase + 111, LoginPort = PortBase + 10;
        public static readonly Peer Login, Zone0, Zone1;
        public static readonly OdbcConnection Db = new OdbcConnection(ODBC);

        static TestServer()
        {
            Db.Open();
            var settings = Path.Combine(Path.GetTempPath(), $"wm-test-{Environment.ProcessId}.ini");
            File.WriteAllText(settings, $"ListenHost=127.0.0.1\nZonePort={ZonePort}\nClientPort={ClientPort}\nLoginHost=127.0.0.1\nLoginPort={LoginPort}\n" +
                $"WorldNo=0\nWorldName=TestWorld\nODBC={ODBC}\nDataFolder={Path.Combine(AppContext.BaseDirectory, "Data")}\n");
            // Locals only: the listener's thread must not wait on this type's initializer.
            Peer login = null;
            var accepted = new ManualResetEvent(false);
            Client.Listen("127.0.0.1", LoginPort, client => { login = Peer.Accepted(client); accepted.Set(); });
            new Thread(() => Program.Main(new[] { settings })) { IsBackground = true }.Start();
            Assert.True(accepted.WaitOne(30000), "the server did not connect to the login server");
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
