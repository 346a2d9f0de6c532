using System;
using System.IO;
using System.Text;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.Guild;
using REDLib.KQ;
using REDLib.Local;

namespace REDLib.Networking.Messages
{
    /// <summary>
    /// An outgoing message: its command, then the fields its constructor writes, little-endian.
    /// Every PROTO_NC_* class derives from it.
    /// </summary>
    public class ProtocolMessage
    {
        private readonly MemoryStream Body = new MemoryStream();
        private readonly BinaryWriter Writer;

        public ProtocolMessage(NETCOMMAND command) : this((ushort)command)
        {
        }

        public ProtocolMessage(ushort command)
        {
            Writer = new BinaryWriter(Body);
            Writer.Write(command);
        }

        public void Write(byte value) => Writer.Write(value);
        public void Write(bool value) => Writer.Write(value);
        public void Write(short value) => Writer.Write(value);
        public void Write(ushort value) => Writer.Write(value);
        public void Write(int value) => Writer.Write(value);
        public void Write(uint value) => Writer.Write(value);
        public void Write(long value) => Writer.Write(value);
        public void Write(byte[] value) => Writer.Write(value ?? new byte[0]);

        /// <summary>
        /// A fixed-width field, zero-padded, cut to the width.
        /// </summary>
        public void Write(string value, int width)
        {
            var bytes = new byte[width];
            var text = Encoding.UTF8.GetBytes(value ?? "");
            Array.Copy(text, bytes, Math.Min(text.Length, width));
            Writer.Write(bytes);
        }

        /// <summary>
        /// A date as seconds since 1970-01-01 (0 for earlier dates).
        /// </summary>
        public void Write(DateTime value) => Writer.Write((int)Math.Clamp((value - DateTime.UnixEpoch).TotalSeconds, 0, int.MaxValue));

        /// <summary>
        /// A chat line as every chat request carries it: the sender's name, the text's length, the
        /// text, then the item-link count and bytes.
        /// </summary>
        public void WriteChat(WMCharacter sender, byte textLength, string text, byte itemLinkDataCount, byte[] itemLinkData)
        {
            Write(sender.Name, 20);
            Write(textLength);
            Write(text, textLength);
            Write(itemLinkDataCount);
            Write(itemLinkData);
        }

        public byte[] ToArray()
        {
            Writer.Flush();
            var body = Body.ToArray();
            var prefix = body.Length < 256 ? new[] { (byte)body.Length } : new byte[] { 0, (byte)body.Length, (byte)(body.Length >> 8) };
            var packet = new byte[prefix.Length + body.Length];
            prefix.CopyTo(packet, 0);
            body.CopyTo(packet, prefix.Length);
            return packet;
        }

        public void Send(Client client, bool flush = false) => client?.Send(ToArray());

        public void Send(WMCharacter character, bool flush = false) => Send(character?.Client);

        public void Send(WMCharacter[] characters)
        {
            foreach (var character in characters)
                Send(character);
        }

        public void SendLocal(Client client, bool flush = false) => Send(client);

        public void Broadcast(Party.Party party)
        {
            foreach (var member in party.Members.ToArray())
                Send(member.WMCharacter);
        }

        /// <summary>
        /// With withAcademy, the guild's academy members get it too.
        /// </summary>
        public void Broadcast(Guild.Guild guild, bool withAcademy = false)
        {
            foreach (var member in guild.Members.ToArray())
                Send(member.WMCharacter);
            if (withAcademy && guild.GuildAcademy != null)
                Broadcast(guild.GuildAcademy);
        }

        /// <summary>
        /// With withGuild, the members of the academy's guild get it too.
        /// </summary>
        public void Broadcast(GuildAcademy academy, bool withGuild = false)
        {
            foreach (var member in academy.Members.ToArray())
                Send(member.WMCharacter);
            if (withGuild)
                Broadcast(academy.Guild);
        }

        public void Broadcast(KingdomQuestInstance kq, bool flush = false) => Send(kq.Joined.ToArray());

        public void Broadcast(FastList<Friend> friends)
        {
            foreach (var friend in friends.ToArray())
                Send(friend.Character);
        }

        public void Broadcast(FastList<Zone> zones)
        {
            foreach (var zone in zones.ToArray())
                SendLocal(zone.Client);
        }
    }
}
