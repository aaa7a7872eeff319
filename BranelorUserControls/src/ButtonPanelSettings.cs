using Branelor.MeaConfigurations;

namespace BranelorUserControls
{
    /// <summary>
    /// What a button panel shows: the layout, the array of it, and where that array stands in the
    /// displayed arrays (a single well taken from a multiwell MEA is shown as array 0).
    /// </summary>
    public class ButtonPanelSettings
    {
        public ButtonPanelSettings(MeaLayout meaLayout, int arrayIndex, bool isSingleWellFromMultiwell)
        {
            MeaLayout = meaLayout;
            ArrayIndex = arrayIndex;
            IsSingleWellFromMultiwell = isSingleWellFromMultiwell;
            MultiwellArrayIndexInDisplayArray = arrayIndex;
        }

        public MeaLayout MeaLayout { get; }

        public int ArrayIndex { get; }

        public bool IsSingleWellFromMultiwell { get; }

        public int MultiwellArrayIndexInDisplayArray { get; set; }

        /// <summary>
        /// The array of the multiwell MEA that a single well layout was taken from.
        /// </summary>
        public int MultiwellArrayIndexForSingleArrayOfMultiwellMea { get; set; }
    }
}
