/*
 * Reads key=value settings and opens the ODBC connection in the constructor. Listen opens the zone
 * and client listeners and ConnectLogin links to the login server. Stop only clears IsRunning,
 * which Program's loop polls; Close then stops the listeners, disposes the login link and closes
 * the database.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using REDLib.Networking;

namespace WorldManagerServer.Internal
{
    /// <summary>
    /// The running server: its settings (key=value lines), database connection, listeners and
    /// its link to the login server.
    /// </summary>
    public class WorldServer
    {
        public Dictionary<string, string> Settings { get; }
        public OdbcConnection ODBCConnection { get; }
        public Client LoginServer { get; private set; }
        public bool IsRunning { get; private set; } = true;

        private readonly List<TcpListener> Listeners = new List<TcpListener>();

        public WorldServer(string settingsPath)
        {
            // The key is the text before the first '=' and the value is everything after it, both
            // trimmed, so "ODBC = DSN=x;UID=y" gives key ODBC and value "DSN=x;UID=y"; a repeated
            // key makes ToDictionary throw.
            Settings = File.ReadAllLines(settingsPath)
                .Where(line => line.Contains('=') && !line.StartsWith("#"))
                .ToDictionary(line => line.Substring(0, line.IndexOf('=')).Trim(), line => line.Substring(line.IndexOf('=') + 1).Trim());
            ODBCConnection = new OdbcConnection(Settings["ODBC"]);
            ODBCConnection.Open();
        }

        public void Listen()
        {
            Listeners.Add(Client.Listen(Settings["ListenHost"], int.Parse(Settings["ZonePort"])));
            Listeners.Add(Client.Listen(Settings["ListenHost"], int.Parse(Settings["ClientPort"])));
        }

        public void ConnectLogin()
        {
            LoginServer = Client.Connect(Settings["LoginHost"], int.Parse(Settings["LoginPort"]));
        }

        public void Stop()
        {
            IsRunning = false;
        }

        public void Close()
        {
            Listeners.ForEach(listener => listener.Stop());
            // LoginServer is still null if ConnectLogin never ran.
            LoginServer?.Dispose();
            ODBCConnection.Close();
        }
    }
}
