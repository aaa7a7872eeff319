/*
 * Holds the state of the PSTH ASCII export dialog: which parameters to export, the output format
 * and which electrodes are selected on a multiwell layout panel. SetLayout stores the array index,
 * the title, the channel state map and the layout cut out for that array. RefreshLayout then
 * rebuilds the button states and the panel from those values, and the dialog's code-behind calls
 * RefreshLayout again after swapping in the panel's own MultiwellLayout. Export is enabled only
 * while at least one electrode is selected, and it just closes the window with DialogResult true;
 * the choices stay readable through ExportConfig and GetSelectedElectrodes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;
using BranelorUserControls;
using WpfTools.MVVM;

namespace CommonInstruments.CommonPSTH
{
    public class PsthAnalyzerAsciiExportDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Owns the per-electrode button states. Every selection query and change in this class
        /// reads or writes them here.
        /// </summary>
        private readonly MultiwellLayoutSettings multiwellLayoutSettings;
        /// <summary>
        /// These four fields are set together by SetLayout and reused by RefreshLayout. The layout
        /// stays null until SetLayout runs, and until then RefreshLayout does nothing.
        /// </summary>
        private int arrayIndex;
        private bool singleWellFromMultiWell;
        private MeaLayout layout;
        private ChannelStateMap stateMap;
        private EnAsciiFormat asciiFormat;

        public PsthAnalyzerAsciiExportDialogViewModel()
        {
            ExportConfig = new PsthAnalyzerAsciiExportConfig();
            multiwellLayoutSettings = new MultiwellLayoutSettings();
            MultiwellLayout = new MultiwellLayoutViewModel();

            CmdExport = new ActionCommand(CmdExecuteExport, CmdCanExecuteExport);
            CmdSelectAllElectrodes = new ActionCommand(CmdExecuteSelectAllElectrodes, CmdCanExecuteSelectAllElectrodes);
            CmdDeselectAllElectrodes = new ActionCommand(CmdExecuteDeselectAllElectrodes, CmdCanExecuteDeselectAllElectrodes);
            // Closing this way leaves DialogResult unset, so ShowDialog returns false, unlike
            // CmdExport.
            CloseCommand = new ActionCommand(window => ((Window)window).Close(), _ => true);
        }

        private void CmdExecuteExport(object o)
        {
            CloseDialog((Window)o);
        }

        private bool CmdCanExecuteExport(object o)
        {
            // One Selected button is enough to enable export; once every electrode is deselected,
            // the export command is disabled.
            return (multiwellLayoutSettings != null) && multiwellLayoutSettings.GetMeaButtonStates().Values.Any(e => e.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
        }

        private void CloseDialog(Window window)
        {
            if (window != null)
            {
                window.DialogResult = true;
                window.Close();
            }
        }

        public PsthAnalyzerAsciiExportConfig ExportConfig { get; set; }

        public ICommand CmdSelectAllElectrodes { get; set; }
        public ICommand CmdDeselectAllElectrodes { get; set; }
        public ICommand CmdExport { get; set; }
        public ICommand CloseCommand { get; set; }

        public EnAsciiFormat AsciiFormat
        {
            get => asciiFormat;
            set 
            {
                asciiFormat = value;
                OnChanged(nameof(AsciiFormat));
            }
        }

        // Parameters
        public bool ParameterConfigEnabled
        {
            get => ExportConfig.ParameterExportConfig.Enabled;
            set
            {
                ExportConfig.ParameterExportConfig.Enabled = value;
                OnChanged(nameof(ParameterConfigEnabled));
            }
        }

        /// <summary>
        /// These three flags read and write ExportConfig.ParameterExportConfig directly, so they
        /// follow whatever ExportConfig currently holds. Unlike ParameterConfigEnabled, they raise
        /// no OnChanged.
        /// </summary>
        public bool MeanSpikeFrequency
        {
            get => ExportConfig.ParameterExportConfig.MeanSpikeFrequency;
            set => ExportConfig.ParameterExportConfig.MeanSpikeFrequency = value;
        }

        public bool NumberOfSpikes
        {
            get => ExportConfig.ParameterExportConfig.NumberOfSpikes;
            set => ExportConfig.ParameterExportConfig.NumberOfSpikes = value;
        }

        public bool RelativeTimeOfFirstSpike
        {
            get => ExportConfig.ParameterExportConfig.RelativeTimeOfFirstSpike;
            set => ExportConfig.ParameterExportConfig.RelativeTimeOfFirstSpike = value;
        }

        // Multi well layout
        public MultiwellLayoutViewModel MultiwellLayout { get; set; }

        public void SetLayout(MeaLayout meaLayout, int selectedArrayIndex, ChannelStateMap channelStateMap, string title)
        {
            arrayIndex = selectedArrayIndex;
            multiwellLayoutSettings.SelectedArrayIndex = arrayIndex;
            multiwellLayoutSettings.Title = title;
            // A source layout with zero arrays or with several arrays counts as a single well from
            // a multiwell plate; only a layout with exactly one array clears the flag.
            singleWellFromMultiWell = meaLayout.GetNumberOfArrays() != 1;
            layout = MeaLayout.GetMeaLayoutForArray(arrayIndex, meaLayout);
            stateMap = channelStateMap;

            RefreshLayout();
        }

        public bool HasLayout()
        {
            return layout != null;
        }

        public void RefreshLayout()
        {
            if (MultiwellLayout != null && multiwellLayoutSettings != null && layout != null)
            {
                // A layout taken from a source layout with more than one array is marked as a
                // single well taken from a multiwell plate.
                layout.IsSingleWellFromMultiWell = singleWellFromMultiWell;

                multiwellLayoutSettings.InitButtonStates(layout, stateMap, ButtonPanelItem.EnMeaButtonState.Selected);
                MultiwellLayout.InitializeLayout(false, layout, multiwellLayoutSettings, ButtonPanelViewModel.EnButtonPanelType.Channels, ButtonPanelItem.EnMeaButtonState.Selected);
            }
        }

        public List<int> GetSelectedElectrodes()
        {
            // Returns the keys of Selected buttons in ascending order; for example, selected keys
            // 12, 3 and 7 give 3, 7, 12.
            return multiwellLayoutSettings != null
                ? multiwellLayoutSettings.GetMeaButtonStates()
                    .Where(e => e.Value.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected)
                    .Select(e => e.Key).OrderBy(e => e).ToList()
                : new List<int>();
        }

        private void CmdExecuteSelectAllElectrodes(object o)
        {
            // Only NotSelected buttons are switched, so a button in any other state keeps it. The
            // panel is then reinitialised so the new states are shown.
            foreach (var buttonState in multiwellLayoutSettings.GetMeaButtonStates().Values)
            {
                if (buttonState.ButtonState == ButtonPanelItem.EnMeaButtonState.NotSelected)
                {
                    buttonState.ButtonState = ButtonPanelItem.EnMeaButtonState.Selected;
                }
            }
            MultiwellLayout.InitializeLayout(false, layout, multiwellLayoutSettings, ButtonPanelViewModel.EnButtonPanelType.Channels, ButtonPanelItem.EnMeaButtonState.Selected);
        }

        private bool CmdCanExecuteSelectAllElectrodes(object o)
        {
            return MultiwellLayout != null;
        }

        private void CmdExecuteDeselectAllElectrodes(object o)
        {
            // This mirrors select-all: only Selected buttons become NotSelected, and the panel is
            // reinitialised afterwards.
            foreach (var buttonState in multiwellLayoutSettings.GetMeaButtonStates().Values)
            {
                if (buttonState.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected)
                {
                    buttonState.ButtonState = ButtonPanelItem.EnMeaButtonState.NotSelected;
                }
            }
            MultiwellLayout.InitializeLayout(false, layout, multiwellLayoutSettings, ButtonPanelViewModel.EnButtonPanelType.Channels, ButtonPanelItem.EnMeaButtonState.Selected);
        }

        private bool CmdCanExecuteDeselectAllElectrodes(object o)
        {
            return MultiwellLayout != null;
        }
    }
}
