/*
 * A mutable pair of integer coordinates, set through its constructor or properties.
 */
namespace REDLib.Mathematics
{
    public class Vector2
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Vector2(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
