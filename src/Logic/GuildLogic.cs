/*
 * Handles a character's guild and guild academy requests: creating a guild, emblem checks,
 * invitations and joins, graduating from academy to guild, notices, grades, chat, leaving and
 * bans. Most methods check the request, change the in-memory state (the GuildService lookups keyed
 * by CharNo and the guild's or academy's Members list), record a history event through
 * GuildService, then answer the requester with an ACK, broadcast a CMD to the guild or academy,
 * and tell the character's zone with a local message. Invitations work through the target
 * character's IsBeingInvitedToGuild flag: Invite and InviteAcademyMember set it, and Join and
 * Graduate read and clear it, so a join goes ahead only after an invitation. After a membership
 * change, SetGuild is called on the affected character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using REDLib.Guild;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.GuildAcademy;
using REDLib.Networking.Messages.Structures.Local;
using WorldManagerServer.Engines;
using WorldManagerServer.Services;

namespace WorldManagerServer.Logic
{
    /// <summary>
    /// Stateless request handlers; all shared state lives in GuildService, CharacterService and
    /// GuildAcademyEngine.
    /// </summary>
    static class GuildLogic
    {
        /// <summary>
        /// Cap checked in Join with Members.Count &gt;= 100, so a guild holding 99 members accepts
        /// one more and a guild holding 100 rejects the join with no reply.
        /// </summary>
        public const ushort GUILD_MAX_MEMBERS = 100;
        /// <summary>
        /// Deducted from the creator by a local money command to the zone, sent only after
        /// GuildService.Create reports an index outside the handled error cases.
        /// </summary>
        public const long GUILD_CREATE_PAY = 50000000L;

        internal static void Create(WMCharacter character, string name, string password, byte type)
        {
            // The level gate runs before GuildService.Create, so a character below level 20 never
            // reaches the service.
            if (character.Level < 20)
            {
                new PROTO_NC_GUILD_MAKE_ACK(3266, 0, name, 0,
                    DateTime.Now).Send(character);
                return;
            }
            GuildService.Create(character, name, password, type,
                out var index);
            // Index -1 and -4 get their own ACK codes, while -2, -3, -5, -6, -7 and 0 return with
            // no reply. Any other value, such as 5, falls through the switch and the creation
            // continues.
            switch (index)
            {
                case -1:
                    new PROTO_NC_GUILD_MAKE_ACK(3225, 0, name, 0,
                        DateTime.Now).Send(character);
                    return;
                case -4:
                    new PROTO_NC_GUILD_MAKE_ACK(3228, 0, name, 0,
                        DateTime.Now).Send(character);
                    return;
                case -7:
                case -6:
                case -5:
                case -3:
                case -2:
                case 0:
                    return;
            }
            // SetGuild runs before character.GuildMember and character.Guild are read on the lines
            // below.
            GuildService.SetGuild(character);
            GuildService.Assign(character.GuildMember, character);
            GuildService.AddHistoryEvent(character.Guild, new GuildHistoryEvent()
            {
                CharName = character.Name,
                Type = 0
            });
            new PROTO_NC_LOCAL_CHAR_SUB_MONEY_CMD(character.Name, GUILD_CREATE_PAY)
                .SendLocal(character.ZoneHandle.Client);
            // The ACK carries the number, name, type and creation date read back from the
            // character's guild after SetGuild, not the requested values.
            new PROTO_NC_GUILD_MAKE_ACK(3137, character.GuildNo, character.Guild.Name, character.Guild.Type,
                character.Guild.CreateDate).Send(character);
            new PROTO_NC_GUILD_MEMBER_JOIN_CMD(character.GuildMember).Send(character);
            new PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(character.Name).SendLocal(character.ZoneHandle.Client);
        }

        internal static void CheckEmblemAvailability(WMCharacter character)
        {
            // A character without a guild gets no reply at all.
            if (character.Guild == null)
                return;
            new PROTO_NC_GUILD_EMBLEM_CHECK_AVAILABILITY_ACK(14080).Send(character);
        }

        internal static void SaveEmblem(WMCharacter character, byte fileNo, byte iconNo)
        {
            if (character.Guild == null)
                return;

            // Only compares the requested emblem with the guild's current one: a match sends 14081
            // and anything else sends 14080. No emblem field is written here.
            if (fileNo == character.Guild.Emblem.FileNo && iconNo == character.Guild.Emblem.IconNo)
                new PROTO_NC_GUILD_EMBLEM_SAVE_ACK(14081).Send(character);
            else
                new PROTO_NC_GUILD_EMBLEM_SAVE_ACK(14080).Send(character);
        }

        internal static void Invite(WMCharacter character, string charName)
        {
            WMCharacter target;
            // The checks run in a fixed order (online by exact name, already in a guild,
            // invitation pending), and each failure sends the inviter its own code. Only a target
            // that passes all three is flagged and asked.
            if (!CharacterService.OnlineCharactersByName.TryGetValue(charName, out target))
            {
                new PROTO_NC_GUILD_MEMBER_INVITE_ACK(charName, 3282).Send(character);
            }
            else if (target.GuildNo > 0)
            {
                new PROTO_NC_GUILD_MEMBER_INVITE_ACK(charName, 3285).Send(character);
            }
            else if (target.IsBeingInvitedToGuild)
            {
                new PROTO_NC_GUILD_MEMBER_INVITE_ACK(charName, 7257).Send(character);
            }
            else
            {
                // Setting the flag before sending the request blocks a second invitation while
                // this one is pending. Join or Graduate clears it.
                target.IsBeingInvitedToGuild = true;
                new PROTO_NC_GUILD_MEMBER_INVITE_ACK(charName, 3137).Send(character);
                new PROTO_NC_GUILD_MEMBER_JOIN_REQ(character).Send(target);
            }
        }

        internal static void Join(WMCharacter character, string guildName, bool isJoin)
        {
            // The flag is read and then cleared on every path, so a declined or failed answer
            // still ends the pending invitation.
            bool isInvited = character.IsBeingInvitedToGuild;
            character.IsBeingInvitedToGuild = false;

            // Declining, answering without a pending invitation, or already having a guild ends
            // silently.
            if (!isJoin || !isInvited || character.GuildNo > 0)
                return;

            // Linear scan over all guilds by exact name. An unknown name or a full guild ends with
            // no reply.
            Guild guild = GuildService.Guilds.Values.FirstOrDefault(g => g.Name == guildName);
            if (guild == null || guild.Members.Count >= GUILD_MAX_MEMBERS)
                return;

            // New members always start at TRAINING grade with empty intro, zero EXP ratio and no
            // flags.
            GuildMember member = new GuildMember()
            {
                CharNo = character.CharNo,
                JoinDate = DateTime.Now,
                Grade = GuildMemberGrade.TRAINING,
                Name = character.Name,
                Class = character.Class,
                Level = character.Level,
                MapIndx = character.MapIndx,
                LastLogin = DateTime.Now,
                Guild = guild,
                Intro = "",
                EXPRatio = 0,
                Flags = 0
            };

            // The record is added to the CharNo lookup and the guild's list before
            // GuildService.Join and SetGuild run.
            GuildService.GuildMembers.Add(member.CharNo, member);
            guild.Members.Add(member);
            GuildService.Join(member);
            GuildService.SetGuild(character);
            GuildService.AddHistoryEvent(character.Guild, new GuildHistoryEvent(character.Name, GuildHistoryEventType.Join));
            // If SetGuild left no member record on the character, the broadcast, login
            // notification and zone update are skipped.
            if (character.GuildMember == null)
                return;

            new PROTO_NC_GUILD_MEMBER_JOIN_CMD(character.GuildMember).Broadcast(character.Guild);

            GuildService.Login(character, notify: true);

            new PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(character.Name)
                .SendLocal(character.ZoneHandle.Client);
        }

        internal static void JoinAcademy(WMCharacter character, string guildName)
        {
            // Joining an academy needs no invitation, only an existing guild name.
            if (!GuildService.GetGuild(guildName, out Guild g))
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_ACK(guildName, 6027)
                    .Send(character);
                return;
            }

            GuildAcademy a = g.GuildAcademy;

            // BanDates holds UTC times written by BanFromAcademy, and the configured value is
            // added as minutes. With a ban at 12:00 UTC and a setting of 60, a request at 12:30
            // gets 12728 and one at 13:00 passes.
            if (a.BanDates.TryGetValue(character.CharNo, out DateTime banDate)
                && (DateTime.UtcNow < banDate.AddMinutes((double)Program.SingleData["Academy_CannotJoinNotTime"])))
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_ACK(guildName, 12728)
                    .Send(character);
                return;
            }

            // Capacity uses the academy's own MaxMembers, not GUILD_MAX_MEMBERS.
            if (a.Members.Count >= a.MaxMembers)
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_ACK(guildName, 6028)
                    .Send(character);
                return;
            }

            GuildAcademyMember member = new GuildAcademyMember()
            {
                CharNo = character.CharNo,
                JoinDate = DateTime.Now,
                Grade = GuildAcademyMemberGrade.Regular,
                Name = character.Name,
                Class = character.Class,
                Level = character.Level,
                MapIndx = character.MapIndx,
                LastLogin = DateTime.Now,
                GuildAcademy = a,
                Intro = ""
            };

            GuildService.GuildAcademyMembers.Add(member.CharNo, member);
            a.Members.Add(member);
            GuildService.Join(member);
            GuildService.SetGuild(character);
            GuildService.AddHistoryEvent(a, new GuildHistoryEvent(character.Name, GuildHistoryEventType.AJoin));

            if (character.GuildAcademyMember == null)
                return;

            // The join command is broadcast to the academy and also sent straight to the joining
            // character.
            new PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_CMD(character.GuildAcademyMember)
                .Broadcast(character.GuildAcademy);
            new PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_CMD(character.GuildAcademyMember)
                .Send(character);

            GuildService.Login(character, notify: true);

            // The success ACK is sent only after GuildService.Login has run.
            new PROTO_NC_GUILD_ACADEMY_MEMBER_JOIN_ACK(guildName, 6024)
                .Send(character);

            new PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(character.Name)
                .SendLocal(character.ZoneHandle.Client);
        }

        internal static void InviteAcademyMember(WMCharacter character, string memberName)
        {
            // Searches the requester's academy by exact member name.
            GuildAcademyMember member = character.GuildAcademy.Members.Filter(memb => memb.Name == memberName)[0];
            if (member == null)
                return;

            // An offline member gets no invitation; the requester receives 6088.
            if (!member.IsOnline)
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_ACK(memberName, 6088)
                    .Send(character);
                return;
            }

            // Flags the member's character so Graduate accepts its answer, then sends the request
            // with the inviter's guild and member record.
            member.WMCharacter.IsBeingInvitedToGuild = true;
            new PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_INVITE_ACK(memberName, 6016)
                .Send(character);

            new PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_REQ(character.Guild, character.GuildMember)
                .Send(member.WMCharacter);
        }

        /// <summary>
        /// The guildMember string is only passed through into the join command; the member record
        /// is built from the character.
        /// </summary>
        internal static void Graduate(WMCharacter character, string guildName, string guildMember, bool isJoin)
        {
            bool isInvited = character.IsBeingInvitedToGuild;
            character.IsBeingInvitedToGuild = false;

            // Same invitation check as Join. Here the guild is found through
            // GuildService.GetGuild, and there is no member cap or existing-guild check.
            if (!isJoin || !isInvited || !GuildService.GetGuild(guildName, out Guild g))
                return;
            GuildMember member = new GuildMember()
            {
                CharNo = character.CharNo,
                JoinDate = DateTime.Now,
                Grade = GuildMemberGrade.TRAINING,
                Name = character.Name,
                Class = character.Class,
                Level = character.Level,
                MapIndx = character.MapIndx,
                LastLogin = DateTime.Now,
                Guild = g,
                Intro = "",
                EXPRatio = 0,
                Flags = 0
            };

            // The new guild record is registered before the academy record is removed from the
            // lookup and the academy list.
            GuildService.GuildMembers.Add(member.CharNo, member);
            g.Members.Add(member);

            GuildService.GuildAcademyMembers.Remove(character.CharNo);
            g.GuildAcademy.Members.Remove(character.GuildAcademyMember);
            // GuildService.Graduate gets character.GuildAcademyMember before SetGuild refreshes
            // the character's references.
            GuildService.Graduate(character.GuildAcademyMember);
            GuildService.SetGuild(character);
            GuildService.AddHistoryEvent(g, new GuildHistoryEvent(member.Name, GuildHistoryEventType.Join));

            // The join command goes to the whole guild and separately to the graduating character.
            new PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_CMD(guildMember, member)
                .Broadcast(member.Guild);
            new PROTO_NC_GUILD_ACADEMY_MEMBER_GUILD_JOIN_CMD(guildMember, member)
                .Send(character);

            GuildService.Login(character, notify: true);

            new PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(character.Name)
                .SendLocal(character.ZoneHandle.Client);
        }

        /// <summary>
        /// noticeLength comes from the request and is passed unchanged to SetNotice and to the
        /// broadcast. It is not compared with notice here.
        /// </summary>
        internal static void ChangeNotice(WMCharacter character, ushort noticeLength, string notice)
        {
            if (character.Guild == null)
                return;

            // Date, text and author are set in memory before SetNotice is called.
            character.Guild.NoticeDate = DateTime.Now;
            character.Guild.Notice = notice;
            character.Guild.NoticeAuthor = character.Name;

            GuildService.SetNotice(character.Guild, noticeLength);

            new PROTO_NC_GUILD_NOTIFY_ACK(3137)
                .Send(character);
            new PROTO_NC_GUILD_NOTIFY_CMD(character.Guild, noticeLength)
                .Broadcast(character.Guild);
        }

        internal static void ChangeAcademyNotice(WMCharacter character, ushort noticeLength, string notice)
        {
            if (character.GuildAcademy == null)
                return;

            // Unlike the guild notice, the academy notice stores no author.
            character.GuildAcademy.NoticeDate = DateTime.Now;
            character.GuildAcademy.Notice = notice;

            GuildService.SetNotice(character.GuildAcademy, noticeLength);

            new PROTO_NC_GUILD_ACADEMY_NOTIFY_ACK(6016)
                .Send(character);
            new PROTO_NC_GUILD_ACADEMY_NOTIFY_CMD(character.GuildAcademy, noticeLength)
                .Broadcast(character.GuildAcademy);
        }
        
        internal static void ChangeMemberGrade(WMCharacter character, string memberName, byte grade)
        {
            // Finds the target among the requester's guild members by exact name.
            GuildMember member = character.Guild.Members.Filter(memb => memb.Name == memberName)[0];
            if (member == null)
                return;
            // Result -1323, -1324 and -1325 leave the switch with no reply, and any other non-zero
            // value returns silently. Only 0 leads to the ACK, the broadcast and a possible
            // history entry.
            var result = GuildService.SetGrade(member, (GuildMemberGrade) grade);
            switch (result)
            {
                case -1325:
                case -1324:
                case -1323:
                    break;
                default:
                    if (result != 0) return;
                    new PROTO_NC_GUILD_MEMBER_GRADE_ACK(memberName, grade, 3137).Send(character);
                    new PROTO_NC_GUILD_MEMBER_GRADE_CMD(memberName, grade).Broadcast(character.Guild);
                    // Only OFFICER, VICE, COMMITTEE and both EXECUTOR grades are logged. Setting
                    // any other grade, such as TRAINING, records no history event.
                    switch ((GuildMemberGrade) grade)
                    {
                        case GuildMemberGrade.OFFICER:
                            GuildService.AddHistoryEvent(character.Guild, new GuildHistoryEvent(memberName, GuildHistoryEventType.ElevateToOfficer));
                            break;
                        case GuildMemberGrade.VICE:
                            GuildService.AddHistoryEvent(character.Guild, new GuildHistoryEvent(memberName, GuildHistoryEventType.ElevateToVice));
                            break;
                        case GuildMemberGrade.COMMITTEE:
                            GuildService.AddHistoryEvent(character.Guild, new GuildHistoryEvent(memberName, GuildHistoryEventType.ElevateToCommittee));
                            break;
                        case GuildMemberGrade.EXECUTOR2:
                        case GuildMemberGrade.EXECUTOR1:
                            GuildService.AddHistoryEvent(character.Guild, new GuildHistoryEvent(memberName, GuildHistoryEventType.ElevateToExecutor));
                            break;
                    }

                    break;
            }
        }

        internal static void SetAcademyMaster(WMCharacter character, string memberName)
        {
            // Unlike the other name lookups, FirstOrDefault yields null for an unknown name, which
            // then returns with no reply.
            GuildMember member = character.Guild.Members.FirstOrDefault(x => x.Name == memberName);
            if (member == null)
                return;
            // The new master must be a member of the requester's guild and is set on the
            // requester's academy.
            GuildService.SetAcademyMaster(character.GuildAcademy, member);
            new PROTO_NC_GUILD_ACADEMY_SET_MASTER_ACK(6128).Send(character);
            new PROTO_NC_GUILD_ACADEMY_SET_MASTER_CMD(memberName).Broadcast(character.Guild, true);
        }

        internal static void Chat(WMCharacter character,
            byte itemLinkDataCount, byte length, string content, byte[] itemContent)
        {
            // A guildless sender gets 3372 and nothing is broadcast.
            if (character.Guild == null)
            {
                new PROTO_NC_GUILD_CHAT_ACK(3372).Send(character);
                return;
            }

            // Length, content and item link data are forwarded as received.
            new PROTO_NC_GUILD_CHAT_CMD(character, length, content, itemLinkDataCount, itemContent)
                .Broadcast(character.Guild);
            new PROTO_NC_GUILD_CHAT_ACK(3371).Send(character);
        }

        internal static void AcademyChat(WMCharacter character,
            byte itemLinkDataCount, byte length, string content, byte[] itemContent)
        {
            if (character.GuildAcademy == null)
            {
                new PROTO_NC_GUILD_ACADEMY_CHAT_ACK(6138).Send(character);
                return;
            }

            // The chat ban check applies only when IsAcademyMember is true. A ban entry must match
            // both the CharNo and this guild's ID, so entries made in another guild's academy do
            // not block.
            if (character.IsAcademyMember && GuildAcademyEngine.ChatBannedMembers
                .Exists(memb => memb.CharNo == character.CharNo && memb.GuildAcademy.Guild.ID == character.GuildNo))
            {
                new PROTO_NC_GUILD_ACADEMY_CHAT_ACK(6140).Send(character);
                return;
            }

            new PROTO_NC_GUILD_ACADEMY_CHAT_CMD(character, length, content, itemLinkDataCount, itemContent)
                .Broadcast(character.GuildAcademy);
            new PROTO_NC_GUILD_ACADEMY_CHAT_ACK(6136)
                .Send(character);
        }

        internal static void Leave(WMCharacter character)
        {
            if (character.Guild == null)
                return;
            // If the leaving member is the academy master, mastership passes to the guild master
            // and the whole guild is told before the member is removed.
            if (character.GuildAcademy.Master == character.GuildMember)
            {
                character.GuildAcademy.Master = character.Guild.Master;
                new PROTO_NC_GUILD_ACADEMY_SET_MASTER_BY_LEAVE_CMD(character.GuildMember.Name,
                    character.GuildAcademy.Master.Name).Broadcast(character.Guild, true);
            }

            // The guild is kept in a local because the leave broadcast below still needs it once
            // the member is gone.
            var g = character.Guild;
            // The history event is recorded while the member record is still present, then the
            // record leaves the list, the lookup and the service, in that order.
            GuildService.AddHistoryEvent(g, new GuildHistoryEvent(character.GuildMember.Name, GuildHistoryEventType.Leave));
            character.Guild.Members.Remove(character.GuildMember);
            GuildService.GuildMembers.Remove(character.CharNo);
            GuildService.Leave(character.GuildMember);

            new PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(character.Name)
                .SendLocal(character.ZoneHandle.Client);

            // The broadcast goes to the remaining members, and the leaver gets its own ACK.
            new PROTO_NC_GUILD_MEMBER_LEAVE_CMD(character.Name).Broadcast(g);
            new PROTO_NC_GUILD_MEMBER_LEAVE_ACK(3137).Send(character);

            // Called last, after all removals.
            GuildService.SetGuild(character);
        }

        internal static void LeaveAcademy(WMCharacter character)
        {
            if (character.GuildAcademy == null)
                return;

            // JoinDate plus the configured hours must have passed. With a join at 10:00 and a
            // setting of 24, leaving at 09:00 the next day is refused with 6052.
            if (DateTime.Now < character.GuildAcademyMember.JoinDate
                    .AddHours((double)Program.SingleData["Guild_CannotLeaveTime"]))
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_LEAVE_ACK(6052).Send(character);
                return;
            }
            
            var a = character.GuildAcademy;
            // Same order as Leave: history first, then the list, the lookup and the service.
            GuildService.AddHistoryEvent(a, new GuildHistoryEvent(character.GuildAcademyMember.Name, GuildHistoryEventType.ALeave));
            character.GuildAcademy.Members.Remove(character.GuildAcademyMember);
            GuildService.GuildAcademyMembers.Remove(character.CharNo);
            GuildService.Leave(character.GuildAcademyMember);
            new PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(character.Name)
                .SendLocal(character.ZoneHandle.Client);

            new PROTO_NC_GUILD_ACADEMY_MEMBER_LEAVE_CMD(character.Name).Broadcast(a);
            new PROTO_NC_GUILD_ACADEMY_MEMBER_LEAVE_ACK(6016).Send(character);

            GuildService.SetGuild(character);
        }

        internal static void Ban(WMCharacter character, string memberName)
        {
            // The guild master cannot be banned, and an unknown name ends silently.
            GuildMember member = character.Guild.Members.Filter(memb => memb.Name == memberName)[0];
            if (member == null || member == character.Guild.Master)
                return;
            // The same join time lock as leaving applies. A member who joined too recently cannot
            // be banned, and the requester receives 12695.
            if (DateTime.Now <
                member.JoinDate.AddHours((double)Program.SingleData["Guild_CannotLeaveTime"]))
            {
                new PROTO_NC_GUILD_MEMBER_VANISH_ACK(memberName, 12695).Send(character);
                return;
            }
            
            // Mastership passes to the guild master exactly as in Leave.
            if (character.GuildAcademy.Master == member)
            {
                character.GuildAcademy.Master = character.Guild.Master;
                new PROTO_NC_GUILD_ACADEMY_SET_MASTER_BY_LEAVE_CMD(memberName,
                    character.GuildAcademy.Master.Name).Broadcast(character.Guild, true);
            }
            // History, ACK and broadcast happen while the banned member is still in the guild's
            // list.
            GuildService.AddHistoryEvent(character.Guild, new GuildHistoryEvent(memberName, GuildHistoryEventType.Vanish));
            new PROTO_NC_GUILD_MEMBER_VANISH_ACK(memberName, 3137).Send(character);
            new PROTO_NC_GUILD_MEMBER_VANISH_CMD(memberName).Broadcast(character.Guild);
            
            member.Guild.Members.Remove(member);
            GuildService.GuildMembers.Remove(member.CharNo);
            GuildService.Leave(member);

            // The zone and the character's guild references are updated only when the banned
            // member is online. An offline member has no character object here to update.
            if (member.IsOnline)
            {
                new PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(member.Name)
                    .SendLocal(member.WMCharacter.ZoneHandle.Client);
                GuildService.SetGuild(member.WMCharacter);
            }
        }

        internal static void BanFromAcademy(WMCharacter character, string memberName)
        {
            GuildAcademyMember member = character.GuildAcademy.Members.Filter(memb => memb.Name == memberName)[0];
            if (member == null)
                return;
            
            // Overwrites any earlier ban date with the current UTC time, which JoinAcademy checks
            // against the configured wait.
            member.GuildAcademy.BanDates[member.CharNo] = DateTime.UtcNow;

            GuildService.AddHistoryEvent(character.GuildAcademy, new GuildHistoryEvent(memberName, GuildHistoryEventType.AVanish));
            new PROTO_NC_GUILD_ACADEMY_MEMBER_VANISH_ACK(memberName, 6016).Send(character);
            new PROTO_NC_GUILD_ACADEMY_MEMBER_VANISH_CMD(memberName).Broadcast(character.GuildAcademy);
            
            // Removal follows the broadcast, in the same order as Ban.
            member.GuildAcademy.Members.Remove(member);
            GuildService.GuildAcademyMembers.Remove(member.CharNo);
            GuildService.Leave(member);

            if (member.IsOnline)
            {
                new PROTO_NC_LOCAL_GUILD_MEMBER_CHANGE_CMD(member.Name)
                    .SendLocal(member.WMCharacter.ZoneHandle.Client);
                GuildService.SetGuild(member.WMCharacter);
            }
        }

        internal static void BanAcademyChat(WMCharacter character, string memberName)
        {
            GuildAcademyMember member =
                character.GuildAcademy.Members.Filter(memb => memb.Name == memberName)[0];
            // An offline member cannot be chat banned; the requester receives 6071.
            if (member == null || !member.IsOnline)
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_ACK(6071).Send(character);
                return;
            }
            // An existing entry for this member and guild ends with 6070, so the list holds at
            // most one entry per member and guild from this method.
            if (GuildAcademyEngine.ChatBannedMembers
                .Exists(memb => memb.CharNo == member.CharNo && memb.GuildAcademy.Guild.ID == character.GuildNo))
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_ACK(6070).Send(character);
                return;
            }
            // The ban time is stored through GuildService first. The engine entry added next is
            // what AcademyChat checks.
            GuildService.SetChatBanTime(member, 1440);
            GuildAcademyEngine.ChatBan(member);
            new PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CMD(character.Name, memberName)
                .Broadcast(character.GuildAcademy);
        }

        internal static void CancelAcademyChatBan(WMCharacter character, string memberName)
        {
            GuildAcademyMember member =
                character.GuildAcademy.Members.Filter(memb => memb.Name == memberName)[0];
            // Offline members cannot be unbanned from here either; the requester receives 12719.
            if (member == null || !member.IsOnline)
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_ACK(12719).Send(character);
                return;
            }
            // Cancelling needs an existing entry for this member and guild; otherwise the
            // requester receives 12718.
            if (!GuildAcademyEngine.ChatBannedMembers
                .Exists(memb => memb.CharNo == member.CharNo && memb.GuildAcademy.Guild.ID == character.GuildNo))
            {
                new PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_ACK(12718).Send(character);
                return;
            }
            // The stored ban time is reset to 0, and every matching engine entry for this member
            // and guild is removed.
            GuildService.SetChatBanTime(member, 0);
            GuildAcademyEngine.ChatBannedMembers.RemoveAll(memb =>
                memb.CharNo == member.CharNo && memb.GuildAcademy.Guild.ID == character.GuildNo);
            new PROTO_NC_GUILD_ACADEMY_MEMBER_CHAT_BAN_CANCEL_CMD(character.Name, memberName)
                .Broadcast(character.GuildAcademy);
        }
    }
}
