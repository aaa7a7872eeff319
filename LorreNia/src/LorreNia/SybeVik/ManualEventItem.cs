/*
 * Plain data item holding an index, an event number and a label, exposed through read-write
 * properties.
 */
namespace LorreNia.SybeVik
{
    /// <summary>
    /// Manual Event UI
    /// </summary>
    public class ManualEventItem
    {
        private int index;
        private int eventNo;    
		private string eventLabel;

		/// <summary>
		/// Defaults are index 0, number 0 and the label "trigger".
		/// </summary>
		public ManualEventItem()
		{
            Index = 0;
            Number = 0;
            Label = "trigger";
		}

		/// <summary>
		/// Values are stored as given, with no range or null checks on the label.
		/// </summary>
		public ManualEventItem(int index, int number, string label)
		{
            Index = index;
            Number = number;
            Label = label;
		}

        public int Index
		{
			get { return index; }
			set { index = value; }
		}

		public int Number
		{
			get { return eventNo; }
			set { eventNo = value; }
		}

		public string Label
		{
			get { return eventLabel; }
			set { eventLabel = value; }
		}
	}
}
