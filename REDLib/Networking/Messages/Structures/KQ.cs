/*
 * Builds the kingdom-quest messages, each constructor writing its command's fields in wire order.
 * KQFields gives the full quest entry, used alone by the status answer and as a counted list by
 * the list-add and list-update answers. The alarm list, delete list, join list and zone make
 * request write smaller per-quest layouts of their own. Every list takes a snapshot array first
 * and writes its length as a ushort before the entries.
 */
using System;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.KQ;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.KQ
{
    internal static class KQFields
    {
        // One quest entry: handle, quest id, title, status, start time, joined and maximum players.
        internal static void Write(ProtocolMessage message, KingdomQuestInstance kq)
        {
            // Handle and quest id open the entry, as in the alarm and make messages. The title is
            // written with size 32.
            message.Write(kq.Handle);
            message.Write(kq.KQ.ID);
            message.Write(kq.KQ.Title, 32);
            // The status enum is sent as a byte, and the joined and maximum player counts each go
            // as a ushort.
            message.Write((byte)kq.Status);
            message.Write(kq.StartTime);
            message.Write((ushort)kq.Joined.Count);
            message.Write((ushort)kq.KQ.MaxPlayerCount);
        }

        /// <summary>
        /// Writes a ushort count, then one full entry per quest; for two quests that is 2 followed
        /// by two entries.
        /// </summary>
        internal static void WriteList(ProtocolMessage message, FastList<KingdomQuestInstance> kqs)
        {
            var entries = kqs.ToArray();
            message.Write((ushort)entries.Length);
            foreach (var kq in entries)
                Write(message, kq);
        }
    }

    public class PROTO_NC_KQ_JOINING_ALARM_CMD : ProtocolMessage
    {
        public PROTO_NC_KQ_JOINING_ALARM_CMD(KingdomQuestInstance kq, byte msgLength, string msg) : base(NETCOMMAND.NC_KQ_JOINING_ALARM_CMD)
        {
            Write(kq.Handle);
            Write(kq.KQ.ID);
            // msgLength is written first and is also passed as the text's size, so the two always
            // agree.
            Write(msgLength);
            Write(msg, msgLength);
        }
    }

    public class PROTO_NC_KQ_JOINING_ALARM_LIST : ProtocolMessage
    {
        public PROTO_NC_KQ_JOINING_ALARM_LIST(FastList<KingdomQuestInstance> kqs) : base(NETCOMMAND.NC_KQ_JOINING_ALARM_LIST)
        {
            var entries = kqs.ToArray();
            Write((ushort)entries.Length);
            foreach (var kq in entries)
            {
                // Each alarm entry is only the handle and quest id, not the full KQFields entry.
                Write(kq.Handle);
                Write(kq.KQ.ID);
            }
        }
    }

    public class PROTO_NC_KQ_JOIN_ACK : ProtocolMessage
    {
        public PROTO_NC_KQ_JOIN_ACK(int kqHandle, ushort code) : base(NETCOMMAND.NC_KQ_JOIN_ACK)
        {
            Write(kqHandle);
            Write(code);
        }
    }

    public class PROTO_NC_KQ_JOIN_CANCEL_ACK : ProtocolMessage
    {
        public PROTO_NC_KQ_JOIN_CANCEL_ACK(int kqHandle, ushort code) : base(NETCOMMAND.NC_KQ_JOIN_CANCEL_ACK)
        {
            Write(kqHandle);
            Write(code);
        }
    }

    public class PROTO_NC_KQ_JOIN_LIST_ACK : ProtocolMessage
    {
        // A null instance (unknown handle) gives handle 0 and no names.
        public PROTO_NC_KQ_JOIN_LIST_ACK(ushort code, KingdomQuestInstance kq) : base(NETCOMMAND.NC_KQ_JOIN_LIST_ACK)
        {
            Write(code);
            // Unlike the other messages, the handle is cast to ushort here. With a null instance,
            // both the handle and the name count are 0.
            Write((ushort)(kq?.Handle ?? 0));
            // A null instance yields an empty array, so the count is 0 and the loop writes no
            // names.
            var joined = kq?.Joined.ToArray() ?? new WMCharacter[0];
            Write((ushort)joined.Length);
            foreach (var character in joined)
                Write(character.Name, 20);
        }
    }

    public class PROTO_NC_KQ_LIST_ADD_ACK : ProtocolMessage
    {
        public PROTO_NC_KQ_LIST_ADD_ACK(FastList<KingdomQuestInstance> kqs) : base(NETCOMMAND.NC_KQ_LIST_ADD_ACK)
        {
            KQFields.WriteList(this, kqs);
        }
    }

    public class PROTO_NC_KQ_LIST_DELETE_ACK : ProtocolMessage
    {
        public PROTO_NC_KQ_LIST_DELETE_ACK(FastList<KingdomQuestInstance> kqs) : base(NETCOMMAND.NC_KQ_LIST_DELETE_ACK)
        {
            // Deletion needs only handles: a ushort count, then one handle per quest.
            var entries = kqs.ToArray();
            Write((ushort)entries.Length);
            foreach (var kq in entries)
                Write(kq.Handle);
        }
    }

    public class PROTO_NC_KQ_LIST_TIME_ACK : ProtocolMessage
    {
        public PROTO_NC_KQ_LIST_TIME_ACK(DateTime lastUpdate) : base(NETCOMMAND.NC_KQ_LIST_TIME_ACK)
        {
            Write(lastUpdate);
        }
    }

    public class PROTO_NC_KQ_LIST_UPDATE_ACK : ProtocolMessage
    {
        public PROTO_NC_KQ_LIST_UPDATE_ACK(FastList<KingdomQuestInstance> kqs) : base(NETCOMMAND.NC_KQ_LIST_UPDATE_ACK)
        {
            KQFields.WriteList(this, kqs);
        }
    }

    public class PROTO_NC_KQ_NOTIFY_CMD : ProtocolMessage
    {
        public PROTO_NC_KQ_NOTIFY_CMD(byte msgLength, string msg) : base(NETCOMMAND.NC_KQ_NOTIFY_CMD)
        {
            Write(msgLength);
            Write(msg, msgLength);
        }
    }

    public class PROTO_NC_KQ_STATUS_ACK : ProtocolMessage
    {
        public PROTO_NC_KQ_STATUS_ACK(KingdomQuestInstance kq) : base(NETCOMMAND.NC_KQ_STATUS_ACK)
        {
            KQFields.Write(this, kq);
        }
    }

    public class PROTO_NC_KQ_W2Z_MAKE_REQ : ProtocolMessage
    {
        public PROTO_NC_KQ_W2Z_MAKE_REQ(KingdomQuestInstance kq, int instanceHandle) : base(NETCOMMAND.NC_KQ_W2Z_MAKE_REQ)
        {
            Write(kq.Handle);
            Write(kq.KQ.ID);
            // The zone request carries the quest's base map with size 12 and the new instance
            // handle, followed by the joined character names with size 20.
            Write(kq.KQ.Map.BaseMap, 12);
            Write(instanceHandle);
            var joined = kq.Joined.ToArray();
            Write((ushort)joined.Length);
            foreach (var character in joined)
                Write(character.Name, 20);
        }
    }
}
