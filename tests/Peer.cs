using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using REDLib.Networking;
using REDLib.Networking.Messages;
using Xunit;

namespace WorldManagerServer.Tests
{
    /// <summary>
    /// One connection playing a client, a zone or the login server: it sends typed fields and
    /// waits for replies by command.
    /// </summary>
    public class Peer
    {
        private readonly BlockingCollection<NetworkMessage> Inbox = new BlockingCollection<NetworkMessage>();
        private readonly List<NetworkMessage> Held = new List<NetworkMessage>();
        public Client Client { get; private set; }

        public static Peer Connect(int port)
        {
            var peer = new Peer();
            peer.Client = Client.Connect("127.0.0.1", port, peer.Receive);
            peer.Client.SetEncryptionTableIndex(peer.Expect(NETCOMMAND.NC_MISC_SEED_ACK).ReadUInt16());
            return peer;
        }

        public static Peer Accepted(Client client)
        {
            var peer = new Peer { Client = client };
            client.Received = peer.Inbox.Add;
            return peer;
        }

        private void Receive(NetworkMessage msg)
        {
            // Answered as a game client does, so a long test is not dropped for a ping timeout.
            if (msg.Command == NETCOMMAND.NC_MISC_HEARTBEAT_REQ)
                new ProtocolMessage(NETCOMMAND.NC_MISC_HEARTBEAT_ACK).Send(msg.Client);
            else
                Inbox.Add(msg);
        }

        /// <summary>
        /// Sends the command with its fields: byte, bool, ushort, int, long, byte[] as they are;
        /// a string as "text" padded to the width that follows it.
        /// </summary>
        public void Send(NETCOMMAND command, params object[] fields)
        {
            var msg = new ProtocolMessage(command);
            for (int i = 0; i < fields.Length; i++)
            {
                switch (fields[i])
                {
                    case byte b: msg.Write(b); break;
                    case bool b: msg.Write(b); break;
                    case ushort u: msg.Write(u); break;
                    case int n: msg.Write(n); break;
                    case long l: msg.Write(l); break;
                    case byte[] bytes: msg.Write(bytes); break;
                    case string s: msg.Write(s, (int)fields[++i]); break;
                    default: throw new ArgumentException($"field {fields[i]}");
                }
            }
            msg.Send(Client);
        }

        /// <summary>
        /// The next message with this command; others that come first are held for later.
        /// </summary>
        public NetworkMessage Expect(NETCOMMAND command, int timeoutMs = 5000)
        {
            var msg = Find(command, timeoutMs);
            Assert.True(msg != null, $"no {command}");
            return msg;
        }

        /// <summary>
        /// The next message with this command whose first field is this fixed-width string;
        /// others with the command are passed over.
        /// </summary>
        public NetworkMessage Expect(NETCOMMAND command, string first, int width = 20)
        {
            for (var msg = Expect(command); ; msg = Expect(command))
                if (msg.ReadString(width) == first)
                    return msg;
        }

        public void ExpectNone(NETCOMMAND command, int waitMs = 500)
        {
            Assert.True(Find(command, waitMs) == null, $"unexpected {command}");
        }

        public void Clear()
        {
            Find((NETCOMMAND)0xFFFF, 300);
            Held.Clear();
        }

        private NetworkMessage Find(NETCOMMAND command, int timeoutMs)
        {
            var held = Held.Find(m => m.Command == command);
            if (held != null)
            {
                Held.Remove(held);
                return held;
            }
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (Inbox.TryTake(out var msg, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (msg.Command == command)
                    return msg;
                Held.Add(msg);
            }
            return null;
        }
    }
}
