using System.Collections.Concurrent;

namespace REDLib.World
{
    public class Map
    {
        public string IndxName { get; set; }
        public Field Field { get; set; }
        public int RegenX { get; set; }
        public int RegenY { get; set; }
    }

    /// <summary>
    /// Which zone serves a map, and for an instanced map (SubFrom and SubTo not "-") the free
    /// instance handles.
    /// </summary>
    public class Field
    {
        public byte ZoneNo { get; set; }
        public string SubFrom { get; set; }
        public string SubTo { get; set; }
        public ConcurrentQueue<int> SubHandles { get; } = new ConcurrentQueue<int>();
    }
}
