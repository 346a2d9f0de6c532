// Stand-in for the login server, the zone servers and the game client, which are not rebuilt here.
using System;
using System.Globalization;
using System.Threading;
using REDLib.Extensions;
using REDLib.Networking;
using REDLib.Networking.Messages;

namespace Stubs
{
    public static class Program
    {
        private static readonly ManualResetEvent Seeded = new ManualResetEvent(false);
        private static Client Connection;

        public static void Main(string[] args)
        {
            string role = args.Length > 0 ? args[0] : "";
            if (role == "login" && args.Length == 2)
            {
                Client.Listen("127.0.0.1", int.Parse(args[1]), accepted =>
                {
                    accepted.Received = msg => LoginReceived(accepted, msg);
                    Connection = accepted;
                });
            }
            else if (role == "client" && args.Length == 3)
            {
                Connection = Client.Connect(args[1], int.Parse(args[2]), Received);
                Seeded.WaitOne();
            }
            else if (role == "zone" && args.Length == 6)
            {
                Connection = Client.Connect(args[1], int.Parse(args[2]), Received);
                Seeded.WaitOne();
                var register = new ProtocolMessage(NETCOMMAND.NC_LOCAL_REGISTERZONE_REQ);
                register.Write(byte.Parse(args[3]));
                register.Write(args[4], 16);
                register.Write(int.Parse(args[5]));
                register.Send(Connection);
            }
            else
            {
                Console.Error.WriteLine("usage: login PORT | zone WMHOST ZONEPORT ZONENO ZONEIP ZONELISTENPORT | client WMHOST CLIENTPORT");
                Environment.Exit(2);
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Execute(role, line.Trim());
                }
                catch (Exception e)
                {
                    Print($"error: {line}: {e.Message}");
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Execute(string role, string line)
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
                return;
            if (parts[0] == "quit")
                Environment.Exit(0);
            if (parts[0] == "sleep")
            {
                Thread.Sleep(int.Parse(parts[1]));
                return;
            }
            if (Connection == null)
                throw new InvalidOperationException("no connection");

            ProtocolMessage msg;
            if (role == "login" && parts[0] == "transfer")
            {
                msg = new ProtocolMessage(NETCOMMAND.NC_LOCAL_ADDTRANSFER_CMD);
                msg.Write(StringExtensions.ToMD5(parts[1]), 64);
            }
            else
                msg = Build(parts);

            if (role == "login")
                msg.SendLocal(Connection);
            else
                msg.Send(Connection);
        }

        private static ProtocolMessage Build(string[] parts)
        {
            ProtocolMessage msg;
            if (parts[0].StartsWith("0x"))
                msg = new ProtocolMessage(ushort.Parse(parts[0].Substring(2), NumberStyles.HexNumber));
            else if (Enum.TryParse(parts[0], out NETCOMMAND command) && Enum.IsDefined(command))
                msg = new ProtocolMessage(command);
            else
                throw new ArgumentException($"unknown command {parts[0]}");

            for (int i = 1; i < parts.Length; i++)
            {
                int colon = parts[i].IndexOf(':');
                string kind = colon < 0 ? parts[i] : parts[i].Substring(0, colon);
                string value = colon < 0 ? "" : parts[i].Substring(colon + 1);
                if (kind == "u8") msg.Write(byte.Parse(value));
                else if (kind == "u16") msg.Write(ushort.Parse(value));
                else if (kind == "u32") msg.Write(uint.Parse(value));
                else if (kind == "i32") msg.Write(int.Parse(value));
                else if (kind == "i64") msg.Write(long.Parse(value));
                else if (kind == "bool") msg.Write(value == "1");
                else if (kind == "hex") msg.Write(Convert.FromHexString(value));
                else if (kind.Length > 1 && kind[0] == 's' && colon > 0) msg.Write(value, int.Parse(kind.Substring(1)));
                else if (kind.Length > 1 && kind[0] == 'z' && colon < 0) msg.Write(new byte[int.Parse(kind.Substring(1))]);
                else throw new ArgumentException($"bad field {parts[i]}");
            }
            return msg;
        }

        private static void Received(NetworkMessage msg)
        {
            if (msg.IsDisconnect)
            {
                Print("disconnected");
                return;
            }
            var payload = msg.ReadBytes(msg.RemainingBytes);
            Print(Format(msg.Command, payload));
            if (msg.Command == NETCOMMAND.NC_MISC_SEED_ACK && payload.Length >= 2)
            {
                msg.Client.SetEncryptionTableIndex(BitConverter.ToUInt16(payload, 0));
                Seeded.Set();
            }
            // A game client answers the server's heartbeat, or it is disconnected.
            if (msg.Command == NETCOMMAND.NC_MISC_HEARTBEAT_REQ)
                new ProtocolMessage(NETCOMMAND.NC_MISC_HEARTBEAT_ACK).Send(msg.Client);
        }

        private static void LoginReceived(Client from, NetworkMessage msg)
        {
            if (msg.IsDisconnect)
            {
                Print("disconnected");
                return;
            }
            Print(Format(msg.Command, msg.ReadBytes(msg.RemainingBytes)));
            if (msg.Command == NETCOMMAND.NC_LOCAL_REGISTERWORLD_REQ)
            {
                var ack = new ProtocolMessage(NETCOMMAND.NC_LOCAL_REGISTERWORLD_ACK);
                ack.Write(true);
                ack.SendLocal(from);
            }
        }

        private static string Format(NETCOMMAND command, byte[] payload)
        {
            string name = Enum.IsDefined(command) ? command.ToString() : $"0x{(ushort)command:X4}";
            return payload.Length == 0 ? name : $"{name} {Convert.ToHexString(payload)}";
        }

        private static void Print(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
