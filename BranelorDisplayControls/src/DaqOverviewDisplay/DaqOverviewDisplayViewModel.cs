using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;
using WelraTra.Helper;

namespace BranelorDisplayControls.DaqOverviewDisplay
{
    /// <summary>
    /// The overview of all electrodes of the selected array of a data acquisition, in the layout
    /// of the MEA.
    /// </summary>
    public class DaqOverviewDisplayViewModel : OverviewZoomDisplayViewModel
    {
        public DeviceID DeviceID { get; private set; }

        public MeaLayout MeaLayout { get; private set; }

        public int ArrayIndex { get; private set; }

        /// <summary>
        /// Whether the layout has more than one array (a multiwell MEA).
        /// </summary>
        public bool IsMultiWell => MeaLayout != null && MeaLayout.GetNumberOfArrays() > 1;

        /// <summary>
        /// Shows the electrodes of array <paramref name="arrayIndex"/> of <paramref name="layout"/>.
        /// </summary>
        public void SetLayout(DeviceID deviceID, MeaLayout layout, int arrayIndex)
        {
            DeviceID = deviceID;
            MeaLayout = layout;
            ArrayIndex = arrayIndex;
            SetChannelLayout(ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(layout.GetDisplayElectrodeArrayLayout(arrayIndex))
                             ?? new ChannelLayoutDescription());
        }

        public void ClearElectrodeData()
        {
            Clear();
        }
    }
}
