/*
 * Reads framed message bodies and dispatches them by command. Each connection's read thread builds
 * a message, which takes its first two bytes as the command, and queues it. HandleIncoming later
 * drains the queue on the calling thread, using the delegates RegisterHandlers built from
 * attributes, so registration must come first. The read methods then move one cursor through the
 * payload.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using REDLib.Debugging;

namespace REDLib.Networking.Messages
{
    /// <summary>
    /// A received message. The server's connections queue theirs in Incoming, and HandleIncoming
    /// runs the [MessageHandler] methods on the loop thread, one at a time.
    /// </summary>
    public class NetworkMessage
    {
        public static readonly ConcurrentQueue<NetworkMessage> Incoming = new ConcurrentQueue<NetworkMessage>();
        private static readonly Dictionary<NETCOMMAND, Action<NetworkMessage>> Handlers = new Dictionary<NETCOMMAND, Action<NetworkMessage>>();

        private readonly byte[] Data;
        /// <summary>
        /// Starts at 2 after the constructor reads the command, so handlers see only the payload.
        /// </summary>
        private int Position;

        public Client Client { get; }
        public NETCOMMAND Command { get; }

        /// <summary>
        /// Set on the message a connection queues when it closes.
        /// </summary>
        public bool IsDisconnect => Data == null;

        public int RemainingBytes => Data.Length - Position;

        public NetworkMessage(Client client, byte[] body)
        {
            Client = client;
            Data = body;
            if (body != null)
                Command = (NETCOMMAND)ReadUInt16();
        }

        public static void RegisterHandlers(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    var attribute = method.GetCustomAttribute<MessageHandlerAttribute>();
                    if (attribute != null)
                        Handlers[attribute.Command] = method.CreateDelegate<Action<NetworkMessage>>();
                }
        }

        public static void HandleIncoming()
        {
            // Keeps going until the queue is empty, including messages queued while it runs.
            while (Incoming.TryDequeue(out var msg))
            {
                if (msg.IsDisconnect)
                {
                    Client.CutClients.Add(msg.Client);
                    continue;
                }
                if (!Handlers.TryGetValue(msg.Command, out var handler))
                {
                    Log.Warn($"No handler for {msg.Command}");
                    continue;
                }
                try
                {
                    handler(msg);
                }
                catch (Exception e)
                {
                    // Logged and skipped, so one bad message, such as a short payload, does not
                    // stop the queue.
                    Log.Warn($"{msg.Command} failed: {e}");
                }
            }
        }

        /// <summary>
        /// Indexes the array directly, so reading past the end throws IndexOutOfRangeException
        /// rather than the message-naming error of ReadBytes.
        /// </summary>
        public byte ReadByte() => Data[Position++];

        public bool ReadBoolean() => ReadByte() != 0;

        public ushort ReadUInt16() => BitConverter.ToUInt16(ReadBytes(2), 0);

        public int ReadInt32() => BitConverter.ToInt32(ReadBytes(4), 0);

        public long ReadInt64() => BitConverter.ToInt64(ReadBytes(8), 0);

        public byte[] ReadBytes(int count)
        {
            if (count > RemainingBytes)
                throw new InvalidOperationException($"{Command}: {count} bytes asked, {RemainingBytes} left");
            var bytes = new byte[count];
            Array.Copy(Data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        /// <summary>
        /// A fixed-width, zero-padded string, cut at its first zero.
        /// </summary>
        public string ReadString(int length)
        {
            var bytes = ReadBytes(length);
            int end = Array.IndexOf(bytes, (byte)0);
            // E.g. length 4 over "ab\0c" gives "ab"; with no zero, all the bytes are decoded.
            return Encoding.UTF8.GetString(bytes, 0, end < 0 ? length : end);
        }
    }
}
