/*
 * Describes one reward: an item ID, how many, and a rate.
 */
namespace REDLib.GameObjects.Items
{
    public class FriendPointReward
    {
        public ushort ItemID { get; set; }
        public byte Count { get; set; }
        public int Rate { get; set; }
    }
}
