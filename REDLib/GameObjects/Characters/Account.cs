/*
 * Holds an account's number, username and characters, whose list starts empty.
 */
using REDLib.Collections;

namespace REDLib.GameObjects.Characters
{
    public class Account
    {
        public int AccountNo { get; set; }
        public string Username { get; set; }
        public FastList<WMCharacter> Characters { get; set; } = new FastList<WMCharacter>();
    }
}
