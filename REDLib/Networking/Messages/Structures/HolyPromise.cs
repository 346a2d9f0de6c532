/*
 * Builds the outgoing holy-promise messages. Each constructor sets its command in the base
 * ProtocolMessage, then writes its fields in the fixed order the receiver reads them.
 * HolyPromiseFields holds the one member layout shared by the add, set-up answer and list
 * messages, so changing it changes all three. Names are written with size 20 and map indexes with
 * size 12 throughout.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;

namespace REDLib.Networking.Messages.Structures.HolyPromise
{
    using HolyPromiseMember = REDLib.HolyPromise.HolyPromiseMember;

    /// <summary>
    /// The field order here is the wire order for PROTO_NC_HOLY_PROMISE_ADD_CMD,
    /// PROTO_NC_HOLY_PROMISE_SET_UP_ACK and PROTO_NC_HOLY_PROMISE_LIST_CMD, so any change must
    /// match how the other side reads all three.
    /// </summary>
    internal static class HolyPromiseFields
    {
        // One member entry: name, level, map, online.
        internal static void Write(ProtocolMessage message, HolyPromiseMember member)
        {
            message.Write(member.Name, 20);
            message.Write(member.Level);
            message.Write(member.MapIndx, 12);
            message.Write(member.IsOnline);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_ADD_CMD : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_ADD_CMD(ushort code, HolyPromiseMember apprentice) : base(NETCOMMAND.NC_HOLY_PROMISE_ADD_CMD)
        {
            // The result code goes first, then the apprentice as one member entry.
            Write(code);
            HolyPromiseFields.Write(this, apprentice);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_CLIENT_GET_REMAIN_MONEY_CMD : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_CLIENT_GET_REMAIN_MONEY_CMD(long amount) : base(NETCOMMAND.NC_HOLY_PROMISE_CLIENT_GET_REMAIN_MONEY_CMD)
        {
            Write(amount);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_DEL_CMD : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_DEL_CMD(string name, byte reason) : base(NETCOMMAND.NC_HOLY_PROMISE_DEL_CMD)
        {
            Write(name, 20);
            Write(reason);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_DEL_DOWN_ACK : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_DEL_DOWN_ACK(string apprenticeName, ushort code) : base(NETCOMMAND.NC_HOLY_PROMISE_DEL_DOWN_ACK)
        {
            Write(apprenticeName, 20);
            Write(code);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_DEL_UP_ACK : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_DEL_UP_ACK(byte flag, ushort code) : base(NETCOMMAND.NC_HOLY_PROMISE_DEL_UP_ACK)
        {
            Write(flag);
            Write(code);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_LIST_CMD : ProtocolMessage
    {
        // A has-master flag and the master's entry if set, then the apprentices, count first.
        public PROTO_NC_HOLY_PROMISE_LIST_CMD(WMCharacter character) : base(NETCOMMAND.NC_HOLY_PROMISE_LIST_CMD)
        {
            var member = character.HolyPromiseMember;
            // The flag is written even when false. The receiver always reads one bool and only
            // then knows whether a member entry follows.
            Write(member.Master != null);
            if (member.Master != null)
                HolyPromiseFields.Write(this, member.Master);
            // Copying to an array first fixes the count, so the count byte and the entries written
            // after it describe the same set.
            var apprentices = member.Apprentices.ToArray();
            // The count goes as a single byte, and the cast keeps only its low eight bits: a
            // length of 3 is written as 3, and a length of 300 as 44.
            Write((byte)apprentices.Length);
            foreach (var apprentice in apprentices)
                HolyPromiseFields.Write(this, apprentice);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_LOGIN_CMD : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_LOGIN_CMD(string name) : base(NETCOMMAND.NC_HOLY_PROMISE_LOGIN_CMD)
        {
            Write(name, 20);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_LOGOUT_CMD : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_LOGOUT_CMD(string name) : base(NETCOMMAND.NC_HOLY_PROMISE_LOGOUT_CMD)
        {
            Write(name, 20);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_SET_UP_ACK : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_SET_UP_ACK(ushort code) : base(NETCOMMAND.NC_HOLY_PROMISE_SET_UP_ACK)
        {
            Write(code);
        }

        /// <summary>
        /// Chains to the code-only constructor, so this body is the code followed by the master's
        /// member entry. The code-only form ends after the code.
        /// </summary>
        public PROTO_NC_HOLY_PROMISE_SET_UP_ACK(ushort code, HolyPromiseMember master) : this(code)
        {
            HolyPromiseFields.Write(this, master);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_SET_UP_CONFIRM_ING : ProtocolMessage
    {
        public PROTO_NC_HOLY_PROMISE_SET_UP_CONFIRM_ING(string masterName) : base(NETCOMMAND.NC_HOLY_PROMISE_SET_UP_CONFIRM_ING)
        {
            Write(masterName, 20);
        }
    }

    public class PROTO_NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ : ProtocolMessage
    {
        // The client echoes both names back in this order; its handler takes the first as the apprentice.
        public PROTO_NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ(string apprenticeName, string masterName) : base(NETCOMMAND.NC_HOLY_PROMISE_SET_UP_CONFIRM_REQ)
        {
            Write(apprenticeName, 20);
            Write(masterName, 20);
        }
    }
}
