/*
 * Runs each connection on its own background read thread, which hands every framed body to the
 * Received delegate; sends go out on the caller's thread under a lock. Listen starts an accept
 * thread that picks a random table offset for each connection, sends it in the seed message and
 * only then starts reading. When reading fails, the connection marks itself closed and, unless
 * Disconnect was called, posts a body-less message that NetworkMessage treats as a disconnect.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.Mathematics;
using REDLib.Networking.Messages;

namespace REDLib.Networking
{
    /// <summary>
    /// One TCP connection. A packet is its length (one byte below 256, else a zero byte and a
    /// ushort), then the command and the payload. The accepting side sends NC_MISC_SEED_ACK and
    /// XORs what it reads with the table from that index on; the connecting side XORs what it
    /// sends once SetEncryptionTableIndex is called.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// CutClients is filled by NetworkMessage.HandleIncoming for closed connections;
        /// ForceClosedClients is filled by Disconnect.
        /// </summary>
        public static FastList<Client> CutClients = new FastList<Client>();
        public static FastList<Client> ForceClosedClients = new FastList<Client>();

        private static readonly byte[] Table = BuildTable();

        private readonly TcpClient Socket;
        private readonly NetworkStream Stream;
        private readonly object SendLock = new object();
        private readonly bool DecryptsReceived;
        private int ReceiveIndex;
        /// <summary>
        /// -1 means sends go out as they are; SetEncryptionTableIndex makes it 0 or more.
        /// </summary>
        private int SendIndex = -1;
        private bool ClosedByServer;

        /// <summary>
        /// Where read messages go; the server's loop queue unless a caller sets its own.
        /// </summary>
        public Action<NetworkMessage> Received = NetworkMessage.Incoming.Enqueue;

        public WMCharacter WMCharacter { get; set; }
        public Account Account { get; set; }
        public long LastPing { get; set; }
        public bool IsConnected { get; private set; }

        /// <summary>
        /// True once the seed has set the table index for what this side sends.
        /// </summary>
        public bool Encrypts => SendIndex >= 0;

        private Client(TcpClient socket, bool decryptsReceived)
        {
            Socket = socket;
            Socket.NoDelay = true;
            Stream = socket.GetStream();
            DecryptsReceived = decryptsReceived;
            IsConnected = true;
        }

        public static Client Connect(string host, int port, Action<NetworkMessage> received = null)
        {
            var client = new Client(new TcpClient(host, port), false);
            if (received != null)
                client.Received = received;
            client.Start();
            return client;
        }

        public static TcpListener Listen(string host, int port, Action<Client> accepted = null)
        {
            var listener = new TcpListener(IPAddress.Parse(host), port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Client client;
                    try
                    {
                        // An accept failure, such as the listener being stopped, ends this thread.
                        client = new Client(listener.AcceptTcpClient(), true);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Called before reading starts, so the callback can still replace Received or
                    // set its own state first.
                    accepted?.Invoke(client);
                    client.ReceiveIndex = Mathd.Rnd.Next(Table.Length);
                    var seed = new ProtocolMessage(NETCOMMAND.NC_MISC_SEED_ACK);
                    seed.Write((ushort)client.ReceiveIndex);
                    // This side's SendIndex is still -1, so the seed goes out unmasked.
                    client.Send(seed.ToArray());
                    client.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public void SetEncryptionTableIndex(ushort index)
        {
            // Wrapped into the table, e.g. 600 becomes 101 for the 499-byte table.
            SendIndex = index % Table.Length;
        }

        public void Send(byte[] packet)
        {
            if (!IsConnected)
                return;
            lock (SendLock)
            {
                if (SendIndex >= 0)
                {
                    // Cloned so the caller's array stays unmasked and can be sent to other
                    // clients.
                    packet = (byte[])packet.Clone();
                    // Skips the length prefix: one byte, or three when the first byte is 0. The
                    // index advances inside the lock, so masked bytes stay in order.
                    Crypt(packet, packet[0] == 0 ? 3 : 1, ref SendIndex);
                }
                try
                {
                    Stream.Write(packet, 0, packet.Length);
                }
                catch (Exception)
                {
                    // A failed write marks the connection closed, so later sends return at once.
                    IsConnected = false;
                }
            }
        }

        public void Disconnect()
        {
            // Set before closing so that ReadLoop, which ends when the socket closes, posts no
            // disconnect message.
            ClosedByServer = true;
            if (WMCharacter != null)
                ForceClosedClients.Add(this);
            Dispose();
        }

        public void Dispose()
        {
            IsConnected = false;
            Socket.Close();
        }

        private void Start()
        {
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        private void ReadLoop()
        {
            try
            {
                while (true)
                {
                    int length = ReadExactly(1)[0];
                    // A zero length byte means the real length follows as a ushort.
                    if (length == 0)
                        length = BitConverter.ToUInt16(ReadExactly(2), 0);
                    var body = ReadExactly(length);
                    // The whole body, command included, is unmasked from offset 0.
                    if (DecryptsReceived)
                        Crypt(body, 0, ref ReceiveIndex);
                    Received(new NetworkMessage(this, body));
                }
            }
            catch (Exception)
            {
            }
            // Reached on any read failure or end of stream, and also when Received throws.
            IsConnected = false;
            if (!ClosedByServer)
                Received(new NetworkMessage(this, null));
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            Stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        private static void Crypt(byte[] data, int offset, ref int index)
        {
            for (int i = offset; i < data.Length; i++)
            {
                data[i] ^= Table[index];
                // Wraps at the table's end: after index 498 comes 0. XOR is its own inverse, so
                // the same routine masks and unmasks.
                index = (index + 1) % Table.Length;
            }
        }

        private static byte[] BuildTable()
        {
            // The library's own 499-byte key stream, from a fixed linear congruential sequence.
            var table = new byte[499];
            uint state = 0x5EED1234;
            for (int i = 0; i < table.Length; i++)
            {
                state = state * 1103515245 + 12345;
                table[i] = (byte)(state >> 16);
            }
            return table;
        }
    }
}
