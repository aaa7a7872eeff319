namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// One electrode array of a (multi-well) layout: its name, its place in the grid of arrays and
    /// the grid its electrodes are displayed in.
    /// </summary>
    public class ElectrodeArrayInfo
    {
        /// <summary>
        /// Empty constructor for XML deserialization.
        /// </summary>
        public ElectrodeArrayInfo()
        {
        }

        public ElectrodeArrayInfo(int arrayIndex, string arrayName, string arrayLabelPrefix, string arrayCreationType,
            int arrayGridColumn, int arrayGridRow, int displayGridColumns, int displayGridRows, bool isPlaceholder, int numberOfGroups)
        {
            this.ArrayIndex = arrayIndex;
            this.ArrayName = arrayName;
            this.ArrayLabelPrefix = arrayLabelPrefix;
            this.ArrayCreationType = arrayCreationType;
            this.ArrayGridColumn = arrayGridColumn;
            this.ArrayGridRow = arrayGridRow;
            this.DisplayGridColumns = displayGridColumns;
            this.DisplayGridRows = displayGridRows;
            this.IsPlaceholder = isPlaceholder;
            this.NumberOfGroups = numberOfGroups;
        }

        public int ArrayIndex { get; private set; }

        public string ArrayName { get; set; }

        /// <summary>
        /// Put before the names of the array's electrodes; null or empty for none.
        /// </summary>
        public string ArrayLabelPrefix { get; private set; }

        /// <summary>
        /// How the array came about, one of the <see cref="MeaConfigurations.ArrayCreationType"/> codes.
        /// </summary>
        public string ArrayCreationType { get; set; }

        public int ArrayGridColumn { get; private set; }

        public int ArrayGridRow { get; private set; }

        public int DisplayGridColumns { get; set; }

        public int DisplayGridRows { get; set; }

        /// <summary>
        /// The array only keeps a place in the grid and has no electrodes.
        /// </summary>
        public bool IsPlaceholder { get; set; }

        public int NumberOfGroups { get; set; }

        /// <summary>
        /// The single array of a layout, named as given.
        /// </summary>
        public static ElectrodeArrayInfo GetSingleArrayInfo(string arrayName)
        {
            return new ElectrodeArrayInfo(0, arrayName, string.Empty, MeaConfigurations.ArrayCreationType.Prespecified, 0, 0, 0, 0, false, 0);
        }

        public void SetArrayLayout(int displayGridColumns, int displayGridRows)
        {
            this.DisplayGridColumns = displayGridColumns;
            this.DisplayGridRows = displayGridRows;
        }

        public ElectrodeArrayInfo Copy()
        {
            return new ElectrodeArrayInfo(this.ArrayIndex, this.ArrayName, this.ArrayLabelPrefix, this.ArrayCreationType,
                this.ArrayGridColumn, this.ArrayGridRow, this.DisplayGridColumns, this.DisplayGridRows, this.IsPlaceholder, this.NumberOfGroups);
        }
    }
}
