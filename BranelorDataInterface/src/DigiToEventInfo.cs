/*
 * Plain container for four integers, an index, an id and values before and after, all set by the
 * constructor and open to public setters.
 */
namespace Branelor.DataInterface
{
    internal class DigiToEventInfo
    {
        public int index { get; set; }
        public int id { get; set; }
        public int valBefore { get; set; }
        public int valAfter { get; set; }

        public DigiToEventInfo(int _index, int _id, int _valBefore, int _valAfter)
        {
            this.index = _index;
            this.id = _id;
            this.valBefore = _valBefore;
            this.valAfter = _valAfter;
        }
    }
}
