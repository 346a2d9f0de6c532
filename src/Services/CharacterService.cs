/*
 * Wraps the character stored procedures on the server's single ODBC connection. Each method builds
 * a StoredProcedure with named parameters, runs it and, where needed, reads rows or an output
 * value. Byte and ushort values are widened to int for the parameters and narrowed again when
 * read. The class also holds the online registries, a list and a by-name index, which
 * CharacterLogic fills in MoveToMap and empties in Logout; both must change together.
 */
using System.Data.Odbc;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.SQL;
using REDLib.Tutorial;

namespace WorldManagerServer.Services
{
    internal static class CharacterService
    {
        internal static FastList<WMCharacter> OnlineCharacters = new FastList<WMCharacter>();
        internal static FastDictionary<string, WMCharacter> OnlineCharactersByName = new FastDictionary<string, WMCharacter>();

        internal static FastList<WMCharacter> GetCharacters(int accountNo)
        {
            // An account without characters gives an empty list, not null.
            var characters = new FastList<WMCharacter>();
            // The using blocks dispose the procedure and reader even when reading throws.
            using (var sp = new StoredProcedure("p_Char_GetList", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nAccountNo", accountNo);
                using (var reader = sp.RunReader())
                {
                    // The initializer reads the columns in ascending order, each once.
                    while (reader.Read())
                    {
                        // Integer columns are narrowed by cast: slot, level and the style parts to
                        // byte, friend points to ushort. A tutorial state of 0, which has no named
                        // member, stays 0 for SelectCharacter to test.
                        characters.Add(new WMCharacter
                        {
                            CharNo = reader.GetInt32(0),
                            Slot = (byte)reader.GetInt32(1),
                            Name = reader.GetString(2),
                            Level = (byte)reader.GetInt32(3),
                            Class = (CharacterClass)reader.GetInt32(4),
                            Gender = (byte)reader.GetInt32(5),
                            Hair = (byte)reader.GetInt32(6),
                            Face = (byte)reader.GetInt32(7),
                            Voice = (byte)reader.GetInt32(8),
                            MapIndx = reader.GetString(9),
                            FriendPoints = (ushort)reader.GetInt32(10),
                            PrisonTime = reader.GetInt32(11),
                            TutorialState = (TutorialState)reader.GetInt32(12),
                            TutorialStep = (byte)reader.GetInt32(13),
                            ShortcutSize = GetBlock(reader, 14),
                            WindowPos = GetBlock(reader, 15)
                        });
                    }
                }
            }
            return characters;
        }

        /// <summary>
        /// A NULL column gives null rather than an empty array, the same state BlockInfoError sets
        /// for the in-memory blocks; other values are cast straight to byte[].
        /// </summary>
        private static byte[] GetBlock(OdbcDataReader reader, int column)
        {
            return reader.IsDBNull(column) ? null : (byte[])reader.GetValue(column);
        }

        /// <summary>
        /// The new character's number, or -1 when the name is taken and -2 when the slot is.
        /// </summary>
        internal static int Create(int accountNo, byte slot, string name, byte gender, byte hair, byte charClass, string mapIndx)
        {
            using (var sp = new StoredProcedure("p_Char_Create", Program.ServerInstance.ODBCConnection))
            {
                // The byte arguments are widened to int. The character number comes back through
                // the nCharNo output after Run, and CharacterLogic turns negatives into failure
                // codes.
                sp.AddParameter("nAccountNo", accountNo)
                    .AddParameter("nSlot", (int)slot)
                    .AddParameter("sID", name)
                    .AddParameter("nGender", (int)gender)
                    .AddParameter("nHair", (int)hair)
                    .AddParameter("nClass", (int)charClass)
                    .AddParameter("sMapIndx", mapIndx)
                    .AddOutput<int>("nCharNo");
                return sp.Run().GetOutput<int>("nCharNo");
            }
        }

        internal static void Delete(int charNo)
        {
            using (var sp = new StoredProcedure("p_Char_Delete", Program.ServerInstance.ODBCConnection))
            {
                // The procedure removes the row by number only; updating the in-memory lists is
                // left to CharacterLogic.
                sp.AddParameter("nCharNo", charNo).AddOutput<int>("nRet");
                sp.Run();
            }
        }

        /// <summary>
        /// 0 when renamed, 1 when the name is taken.
        /// </summary>
        internal static int Rename(int charNo, string newName)
        {
            using (var sp = new StoredProcedure("p_Char_Rename", Program.ServerInstance.ODBCConnection))
            {
                // The output is returned as it stands, and CharacterLogic passes it to the client
                // as the result code.
                sp.AddParameter("nCharNo", charNo).AddParameter("sNewID", newName).AddOutput<int>("nRet");
                return sp.Run().GetOutput<int>("nRet");
            }
        }

        /// <summary>
        /// 0 when no character has the name.
        /// </summary>
        internal static int GetCharNo(string charName)
        {
            using (var sp = new StoredProcedure("p_Char_GetNo", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("sID", charName).AddOutput<int>("nCharNo");
                // The lookup goes through the database, so offline characters are found too.
                return sp.Run().GetOutput<int>("nCharNo");
            }
        }

        internal static void SaveCharacterTutorialState(WMCharacter character)
        {
            using (var sp = new StoredProcedure("p_Char_SetTutorial", Program.ServerInstance.ODBCConnection))
            {
                // State, step and map index are saved together in one call, so the three stay in
                // step in the database.
                sp.AddParameter("nCharNo", character.CharNo)
                    .AddParameter("nTutorialState", (int)character.TutorialState)
                    .AddParameter("nTutorialStep", (int)character.TutorialStep)
                    .AddParameter("sMapIndx", character.MapIndx)
                    .AddOutput<int>("nRet");
                sp.Run();
            }
        }

        internal static void SetLastLogin(WMCharacter character)
        {
            // MoveToMap calls this on the first map entry of a session.
            using (var sp = new StoredProcedure("p_Char_SetLastLogin", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nCharNo", character.CharNo).AddOutput<int>("nRet");
                sp.Run();
            }
        }

        internal static void SetGuideView(WMCharacter character, byte isViewing)
        {
            using (var sp = new StoredProcedure("p_Char_SetGuideView", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nCharNo", character.CharNo).AddParameter("nGuideView", (int)isViewing).AddOutput<int>("nRet");
                sp.Run();
            }
        }

        internal static void SetLevel(WMCharacter character)
        {
            using (var sp = new StoredProcedure("p_Char_SetLevel", Program.ServerInstance.ODBCConnection))
            {
                // Stores the level already set on the character, so LevelUp must assign it first.
                sp.AddParameter("nCharNo", character.CharNo).AddParameter("nLevel", (int)character.Level).AddOutput<int>("nRet");
                sp.Run();
            }
        }

        internal static void SetStyle(WMCharacter character)
        {
            using (var sp = new StoredProcedure("p_Char_SetStyle", Program.ServerInstance.ODBCConnection))
            {
                // All four style parts are written each time, changed or not.
                sp.AddParameter("nCharNo", character.CharNo)
                    .AddParameter("nGender", (int)character.Gender)
                    .AddParameter("nHair", (int)character.Hair)
                    .AddParameter("nFace", (int)character.Face)
                    .AddParameter("nVoice", (int)character.Voice)
                    .AddOutput<int>("nRet");
                sp.Run();
            }
        }

        /// <summary>
        /// type: 0 shortcut size, 1 window position, 2 key mapping, 3 game option.
        /// </summary>
        internal static void SetOption(WMCharacter character, int type, byte[] data)
        {
            using (var sp = new StoredProcedure("p_Char_SetOption", Program.ServerInstance.ODBCConnection))
            {
                // data goes in as the bData parameter for the given type; SaveShortcutSize,
                // SaveWindowPos, SaveKeyMapping and SaveGameOptions call this with types 0 to 3.
                sp.AddParameter("nCharNo", character.CharNo).AddParameter("nType", type).AddParameter("bData", data).AddOutput<int>("nRet");
                sp.Run();
            }
        }

        internal static void ClearOptions(WMCharacter character)
        {
            using (var sp = new StoredProcedure("p_Char_ClearOptions", Program.ServerInstance.ODBCConnection))
            {
                // Only the character number is passed; BlockInfoError clears the in-memory blocks
                // itself.
                sp.AddParameter("nCharNo", character.CharNo).AddOutput<int>("nRet");
                sp.Run();
            }
        }

        internal static void SetShortcut(WMCharacter character, byte index, ushort flag, int info)
        {
            using (var sp = new StoredProcedure("p_Char_SetShortcut", Program.ServerInstance.ODBCConnection))
            {
                // Stores one shortcut slot, chosen by index, with its flag and info widened to
                // int.
                sp.AddParameter("nCharNo", character.CharNo)
                    .AddParameter("nIndex", (int)index)
                    .AddParameter("nFlag", (int)flag)
                    .AddParameter("nInfo", info)
                    .AddOutput<int>("nRet");
                sp.Run();
            }
        }
    }
}
