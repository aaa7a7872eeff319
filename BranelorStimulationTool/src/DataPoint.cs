/*
 * Pairs a long time with an integer value; stimulus curves and their segments are lists of these.
 */
namespace Branelor.StimulationTool
{
    public class DataPoint
    {
        public long Time { get; set; }
        public int Value { get; set; }

        public DataPoint(long time, int value)
        {
            this.Time = time;
            this.Value = value;
        }
    }
}
