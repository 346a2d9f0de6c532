/*
 * Character classes stored as a byte; 0 is Beginner, also the default.
 */
namespace REDLib.GameObjects.Characters
{
    public enum CharacterClass : byte
    {
        Beginner = 0,
    }
}
