/*
 * Party keeps its member list and which members lead and loot; each PartyMember copies a
 * character's name, class and level when built and counts as online while it holds that character.
 */
using System;
using REDLib.Collections;
using REDLib.GameObjects.Characters;

namespace REDLib.Party
{
    public class Party
    {
        public FastList<PartyMember> Members { get; set; } = new FastList<PartyMember>();
        public PartyMember Master { get; set; }
        public PartyMember Looter { get; set; }

        /// <summary>
        /// Runs the action over a copy of the members, so it may remove them; offline members are
        /// visited only with includeOffline.
        /// </summary>
        public void ToMembers(Action<PartyMember> action, bool includeOffline)
        {
            foreach (var member in Members.ToArray())
                if (includeOffline || member.IsOnline)
                    action(member);
        }
    }

    public class PartyMember
    {
        public string Name { get; }
        public CharacterClass Class { get; set; }
        public byte Level { get; set; }
        public WMCharacter WMCharacter { get; set; }
        public Party Party { get; set; }
        /// <summary>
        /// Clearing WMCharacter leaves the member in Members but offline, so ToMembers skips it
        /// unless includeOffline is set.
        /// </summary>
        public bool IsOnline => WMCharacter != null;

        /// <summary>
        /// Party is left unset here, and Name never changes afterwards.
        /// </summary>
        public PartyMember(WMCharacter character)
        {
            Name = character.Name;
            Class = character.Class;
            Level = character.Level;
            WMCharacter = character;
        }
    }
}
