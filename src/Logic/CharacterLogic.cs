/*
 * Handles character requests from game clients and zones: create, delete, select, map entry,
 * logout, rename, whisper, beauty shop, option blocks, instance handles and level-ups. Each method
 * checks its input against the account's loaded character list or CharacterService's online
 * registries. It writes changes through CharacterService and answers with an ACK, whose failures
 * carry a small numeric code. SelectCharacter leads to MoveToMap, which adds characters to the
 * online registries; Logout removes them again.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.Act;
using REDLib.Networking.Messages.Structures.Avatar;
using REDLib.Networking.Messages.Structures.Char;
using REDLib.Networking.Messages.Structures.Local;
using REDLib.Networking.Messages.Structures.User;
using WorldManagerServer.Services;

namespace WorldManagerServer.Logic
{
    internal static class CharacterLogic
    {
        /// <summary>
        /// Slots run from 0 to 5; CreateCharacter rejects 6 or more.
        /// </summary>
        private const int MaxSlots = 6;

        internal static void CreateCharacter(Client client, byte slot, string name, byte model, byte hair, byte classLevel, byte charClass)
        {
            // A slot out of range and a slot already used in the loaded list both answer code 1.
            if (slot >= MaxSlots || client.Account.Characters.Exists(c => c.Slot == slot))
            {
                new PROTO_NC_AVATAR_CREATE_FAIL_ACK(1).Send(client);
                return;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                new PROTO_NC_AVATAR_CREATE_FAIL_ACK(2).Send(client);
                return;
            }

            // The model byte is stored as the gender; the class level is not stored.
            int charNo = CharacterService.Create(client.Account.AccountNo, slot, name, model, hair, charClass, Program.StartMap);
            // Create gives -1 for a taken name, which becomes code 3. It gives -2 for a taken
            // slot, which, like any other result of zero or below, becomes code 1.
            if (charNo <= 0)
            {
                new PROTO_NC_AVATAR_CREATE_FAIL_ACK((ushort)(charNo == -1 ? 3 : 1)).Send(client);
                return;
            }

            // The in-memory character mirrors what was stored, at level 1 on the start map, so the
            // success answer can be built from it.
            var character = new WMCharacter
            {
                CharNo = charNo,
                Slot = slot,
                Name = name,
                Level = 1,
                Class = (CharacterClass)charClass,
                Gender = model,
                Hair = hair,
                MapIndx = Program.StartMap
            };
            client.Account.Characters.Add(character);
            new PROTO_NC_AVATAR_CREATE_SUCC_ACK(character).Send(client);
        }

        internal static void DeleteCharacter(Client client, byte slot)
        {
            var character = client.Account.Characters.Filter(c => c.Slot == slot)[0];
            if (character == null)
            {
                new PROTO_NC_AVATAR_ERASE_FAIL_ACK(1).Send(client);
                return;
            }

            // The mentor links are ended before the row goes, with the record loaded first.
            HolyPromiseService.GetHolyPromises(character);
            HolyPromiseLogic.RemoveMaster(character, isFromCharDelete: true);
            // The loop walks a copy of the apprentice list, so changes made by RemoveApprentice do
            // not disturb the enumeration.
            foreach (var apprentice in character.HolyPromiseMember.Apprentices.ToArray())
                HolyPromiseLogic.RemoveApprentice(character, apprentice.Name, isFromCharDelete: true);

            // The row is deleted before the character leaves the in-memory list, and the success
            // answer echoes the slot.
            CharacterService.Delete(character.CharNo);
            client.Account.Characters.Remove(character);
            new PROTO_NC_AVATAR_ERASE_SUCC_ACK(slot).Send(client);
        }

        internal static void SelectCharacter(Client client, byte slot)
        {
            // A fresh load, so a character selected again starts its session clean.
            client.Account.Characters = CharacterService.GetCharacters(client.Account.AccountNo);
            var character = client.Account.Characters.Filter(c => c.Slot == slot)[0];
            if (character == null)
            {
                new PROTO_NC_CHAR_LOGINFAIL_ACK(1).Send(client);
                return;
            }

            // The tutorial answer finds the character through the client.
            client.WMCharacter = character;
            character.Client = client;

            // A character whose tutorial state is 0 gets the tutorial question and does not enter
            // a map yet.
            if (character.TutorialState == 0)
            {
                new PROTO_NC_CHAR_TUTORIAL_POPUP_REQ().Send(client);
                return;
            }

            MoveToMap(client, character);
        }

        internal static void MoveToMap(Client client, WMCharacter character)
        {
            // A map index missing from MapInfo leaves map null, and a zone number that no zone has
            // leaves zone null; both answer code 2.
            Program.MapInfo.TryGetValue(character.MapIndx, out var map);
            var zone = map == null ? null : ZoneService.Zones.Filter(z => z.Number == map.Field.ZoneNo)[0];
            if (zone == null)
            {
                new PROTO_NC_CHAR_LOGINFAIL_ACK(2).Send(client);
                return;
            }

            // The zone is kept on the character; ConfirmBeautyShop sends money deductions to its
            // Client.
            character.ZoneHandle = zone;

            // Only the first entry of the session puts the character on line and loads its links.
            if (!character.HasLoggedIn)
            {
                CharacterService.OnlineCharacters.Add(character);
                CharacterService.OnlineCharactersByName[character.Name] = character;
                CharacterService.SetLastLogin(character);
                FriendService.GetFriends(character);
                HolyPromiseService.GetHolyPromises(character);
            }

            // The service logins below run on each entry, so a later map move repeats them while
            // the registries keep a single entry.
            FriendService.Login(character);
            HolyPromiseService.Login(character);
            GuildService.SetGuild(character);
            GuildService.Login(character);
            PartyService.Login(character);
            // HasLoggedIn is set only after all logins, so a second call does not add to
            // OnlineCharacters again.
            character.HasLoggedIn = true;

            // The answer points the client at the zone's address, with the port narrowed to 16
            // bits.
            new PROTO_NC_CHAR_LOGIN_ACK(zone.IPAddress, (ushort)zone.Port).Send(client);
        }

        internal static void Logout(WMCharacter character)
        {
            CharacterService.OnlineCharacters.Remove(character);
            CharacterService.OnlineCharactersByName.Remove(character.Name);
            FriendService.Logout(character);
            GuildService.Logout(character);
            PartyService.Logout(character);
            HolyPromiseService.Logout(character);
            character.KQ?.Joined.Remove(character);

            // The client is detached only when it still points at this character, so a client that
            // has since selected another character keeps that one.
            if (character.Client?.WMCharacter == character)
                character.Client.WMCharacter = null;
        }

        /// <summary>
        /// type names the slot of the account's character to rename. Results: 0 renamed, 1 name
        /// taken, 2 empty name, 3 no character in the slot.
        /// </summary>
        internal static void RenameCharacter(Client client, byte type, string newName)
        {
            var character = client.Account.Characters.Filter(c => c.Slot == type)[0];
            // The checks run in order. No character gives 3 and a blank name gives 2, both without
            // touching the database; otherwise the stored procedure's result is used.
            int result = character == null ? 3 : string.IsNullOrWhiteSpace(newName) ? 2 : CharacterService.Rename(character.CharNo, newName);
            // Only a successful rename changes the in-memory name.
            if (result == 0)
                character.Name = newName;

            new PROTO_NC_USER_CONNECTION_CHANGE_CHAR_ID_ACK(type, (ushort)result).Send(client);
        }

        internal static void Whisper(WMCharacter from, byte itemLinkDataCount, string targetName, byte textLength, string text, byte[] itemLinkData)
        {
            // Only online characters can be whispered; the failure answer carries code 1 and the
            // target name.
            if (!CharacterService.OnlineCharactersByName.TryGetValue(targetName, out var target))
            {
                new PROTO_NC_ACT_WHISPER_FAIL_ACK(targetName, 1).Send(from);
                return;
            }

            // The target gets the text first, then the sender gets the confirmation.
            new PROTO_NC_ACT_WHISPER_CMD(from, textLength, text, itemLinkDataCount, itemLinkData).Send(target);
            new PROTO_NC_ACT_WHISPER_SUCCESS_ACK(targetName).Send(from);
        }

        internal static void EnterBeautyShop(WMCharacter character)
        {
            new PROTO_NC_CHAR_SET_STYLE_GET_INFO_ACK(Program.BeautyShop).Send(character);
        }

        /// <summary>
        /// Each part that changes must be on offer; the costs of the changed parts are summed.
        /// Results: 0 bought, 1 a style not on offer.
        /// </summary>
        internal static void ConfirmBeautyShop(WMCharacter character, byte gender, byte hair, byte face, byte voice)
        {
            // Indexes 0 to 3 stand for gender, hair, face and voice, matching the kind bytes
            // Program builds from BeautyShop.csv.
            var current = new[] { character.Gender, character.Hair, character.Face, character.Voice };
            var wanted = new[] { gender, hair, face, voice };
            long cost = 0;
            for (byte kind = 0; kind < wanted.Length; kind++)
            {
                // An unchanged part needs no offer and costs nothing.
                if (wanted[kind] == current[kind])
                    continue;

                // For example, changing only hair from 3 to 5 looks for kind 1 with value 5 and
                // adds its cost; if several rows match, the first one is used.
                var offer = Program.BeautyShop.Filter(s => s.Kind == kind && s.Value == wanted[kind]);
                // One changed part with no offer ends the purchase with code 1 before any money is
                // asked for or any style changes.
                if (offer.Count == 0)
                {
                    new PROTO_NC_CHAR_SET_STYLE_ACK(1).Send(character);
                    return;
                }
                cost += offer[0].Cost;
            }

            // A cost of zero, as when every part stays the same, sends no deduction to the zone.
            if (cost > 0)
                new PROTO_NC_LOCAL_CHAR_SUB_MONEY_CMD(character.Name, cost).SendLocal(character.ZoneHandle.Client);

            // All four parts are written, the unchanged ones with their old values, then stored in
            // one call.
            character.Gender = gender;
            character.Hair = hair;
            character.Face = face;
            character.Voice = voice;
            CharacterService.SetStyle(character);
            new PROTO_NC_CHAR_SET_STYLE_ACK(0).Send(character);
        }

        internal static void SetShortcutData(WMCharacter character, byte index, ushort flag, int info)
        {
            CharacterService.SetShortcut(character, index, flag, info);
        }

        internal static void SaveShortcutSize(WMCharacter character, byte[] data)
        {
            // Shortcut size and window position are kept on the character as well as stored,
            // unlike the key mapping and game options below, which are only stored.
            character.ShortcutSize = data;
            CharacterService.SetOption(character, 0, data);
        }

        internal static void SaveWindowPos(WMCharacter character, byte[] data)
        {
            character.WindowPos = data;
            CharacterService.SetOption(character, 1, data);
        }

        internal static void SaveKeyMapping(WMCharacter character, byte[] data)
        {
            CharacterService.SetOption(character, 2, data);
        }

        internal static void SaveGameOptions(WMCharacter character, byte[] data)
        {
            CharacterService.SetOption(character, 3, data);
        }

        /// <summary>
        /// The client could not read its blocks: they are cleared, so its next login starts from
        /// defaults.
        /// </summary>
        internal static void BlockInfoError(WMCharacter character)
        {
            character.ShortcutSize = null;
            character.WindowPos = null;
            CharacterService.ClearOptions(character);
        }

        /// <summary>
        /// An instanced map's handle goes back to the free handles.
        /// </summary>
        internal static void EndLink(ushort handle, string mapIndx)
        {
            // Handles go back only for maps found in Program.Field whose SubFrom and SubTo both
            // differ from "-"; other handles are dropped.
            if (Program.Field.TryGetValue(mapIndx, out var field) && field.SubFrom != "-" && field.SubTo != "-")
                field.SubHandles.Enqueue(handle);
        }

        internal static void LevelUp(string charName, byte level)
        {
            // A character that is not online is ignored, so nothing is stored for it.
            if (!CharacterService.OnlineCharactersByName.TryGetValue(charName, out var character))
                return;

            character.Level = level;
            CharacterService.SetLevel(character);
            // The new level is copied onto each membership record the character has; absent ones
            // are skipped.
            character.Friend?.Level = level;
            character.GuildMember?.Level = level;
            character.GuildAcademyMember?.Level = level;
            character.PartyMember?.Level = level;
            character.HolyPromiseMember?.Level = level;

            // An apprentice must stay at least ten levels below its master.
            var master = character.HolyPromiseMember?.Master;
            // With a master at level 30, reaching 20 keeps the link (30 > 30 is false), while
            // reaching 21 ends it (31 > 30).
            if (master != null && level + 10 > master.Level)
                HolyPromiseLogic.RemoveMaster(character, false, true);
        }
    }
}
