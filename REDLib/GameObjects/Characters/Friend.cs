using System;

namespace REDLib.GameObjects.Characters
{
    /// <summary>
    /// One record per character name, shared by every friend list that holds it.
    /// </summary>
    public class Friend
    {
        public int CharNo { get; set; }
        public string Name { get; set; }
        public CharacterClass Class { get; set; }
        public byte Level { get; set; }
        public string MapIndx { get; set; }
        public DateTime LastLogin { get; set; }
        public WMCharacter Character { get; set; }
        public bool IsOnline => Character != null;
        public bool IsInParty { get; set; }
    }
}
