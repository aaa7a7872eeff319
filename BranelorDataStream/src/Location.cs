/*
 * Holds an integer X, Y point that compares by value.
 */
namespace Branelor.DataStream
{
    public class Location
    {
        public int X { get; set; }
        public int Y { get; set; }
        public Location(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Hashes on X alone; equal points share X, so hashes stay consistent with Equals, while
        /// points differing only in Y collide.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            Location l = (Location)obj;
            if ((l.X == X) && (l.Y == Y))
                return true;
            else
                return false;
        }
    }
}
