/*
 * Keeps the burst export dialog's state. The enabled flags and the format pass straight through to
 * ExportConfig. SetLayout takes one array's layout, marks every electrode Selected in
 * multiwellLayoutSettings and hands both to the MultiwellLayout panel through RefreshLayout. The
 * dialog puts its own panel's view model into MultiwellLayout when its DataContext changes and
 * calls RefreshLayout again. GetSelectedElectrodes reads the button states from the same settings
 * object, so the selection lives there.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using BranelorUserControls;
using WpfTools.MVVM;

namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// The state of the burst export dialog: the export configuration and the electrode selection
    /// of the shown array.
    /// </summary>
    public class BurstAsciiExportDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// The per-electrode button states; the layout panel is initialized with this object and
        /// GetSelectedElectrodes reads it.
        /// </summary>
        private readonly MultiwellLayoutSettings multiwellLayoutSettings = new MultiwellLayoutSettings();
        /// <summary>
        /// Null until SetLayout finds a layout for the array; HasLayout and RefreshLayout test it.
        /// </summary>
        private MeaLayout layout;

        public BurstAsciiExportDialogViewModel()
        {
            ExportConfig = new BurstAsciiExportConfig();
            // A stand-alone panel view model until the dialog sets its own panel's, which is why
            // the property has a setter.
            MultiwellLayout = new MultiwellLayoutViewModel();
        }

        public BurstAsciiExportConfig ExportConfig { get; }

        public MultiwellLayoutViewModel MultiwellLayout { get; set; }

        public bool BurstsEnabled
        {
            get => ExportConfig.BurstExportConfig.Enabled;
            set => ExportConfig.BurstExportConfig.Enabled = value;
        }

        public bool AggregatedBurstsEnabled
        {
            get => ExportConfig.AggregatedBurstExportConfig.Enabled;
            set => ExportConfig.AggregatedBurstExportConfig.Enabled = value;
        }

        public bool NetworkBurstsEnabled
        {
            get => ExportConfig.NetworkBurstExportConfig.Enabled;
            set => ExportConfig.NetworkBurstExportConfig.Enabled = value;
        }

        public bool AggregatedNetworkBurstsEnabled
        {
            get => ExportConfig.AggregatedNetworkBurstExportConfig.Enabled;
            set => ExportConfig.AggregatedNetworkBurstExportConfig.Enabled = value;
        }

        public EnAsciiFormat AsciiFormat
        {
            get => ExportConfig.AsciiFormat;
            set => ExportConfig.AsciiFormat = value;
        }

        public bool HasLayout()
        {
            return layout != null;
        }

        /// <summary>
        /// Shows the electrodes of array <paramref name="arrayIndex"/>, all selected.
        /// </summary>
        public void SetLayout(MeaLayout meaLayout, int arrayIndex)
        {
            // A null meaLayout or an array without a layout leaves layout null and returns before
            // the settings change, so earlier button states stay.
            layout = meaLayout == null ? null : MeaLayout.GetMeaLayoutForArray(arrayIndex, meaLayout);
            if (layout == null)
            {
                return;
            }

            multiwellLayoutSettings.SelectedArrayIndex = arrayIndex;
            // Every electrode of the array starts Selected, so by default the export covers all of
            // them.
            multiwellLayoutSettings.InitButtonStates(layout, null, ButtonPanelItem.EnMeaButtonState.Selected);
            RefreshLayout();
        }

        /// <summary>
        /// Shows the electrodes and their selection in the layout panel.
        /// </summary>
        public void RefreshLayout()
        {
            // Does nothing until both the layout and the panel exist; SetLayout and the dialog's
            // DataContext change each call this, so whichever comes second shows the layout.
            if (layout != null && MultiwellLayout != null)
            {
                MultiwellLayout.InitializeLayout(false, layout, multiwellLayoutSettings, ButtonPanelViewModel.EnButtonPanelType.Single, ButtonPanelItem.EnMeaButtonState.Selected);
            }
        }

        public List<int> GetSelectedElectrodes()
        {
            // Keeps the hardware IDs whose button is Selected, sorted ascending; states {12:
            // Selected, 3: Selected, 7: not selected} give [3, 12].
            return multiwellLayoutSettings.GetMeaButtonStates()
                .Where(b => b.Value.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected)
                .Select(b => b.Key).OrderBy(id => id).ToList();
        }
    }
}
