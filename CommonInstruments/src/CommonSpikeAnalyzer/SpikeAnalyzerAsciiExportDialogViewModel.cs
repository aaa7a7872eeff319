/*
 * Backs a dialog that picks which spike-analysis results to export as ASCII and from which
 * electrodes. SetLayout reduces the given layout to one array and stores the channel state map,
 * then RefreshLayout seeds the electrode buttons and hands them to MultiwellLayout for display.
 * The per-electrode selection lives in multiwellLayoutSettings: SelectAll and DeselectAll change
 * it, while CanSave and GetSelectedElectrodes read it. The result properties write straight
 * through to ExportConfig. Export writes nothing itself; it only closes the window with a true
 * DialogResult, leaving ExportConfig, AsciiFormat and GetSelectedElectrodes to be read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;
using BranelorUserControls;
using WpfTools.MVVM;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public class SpikeAnalyzerAsciiExportDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the button state of each electrode, keyed by electrode number; it is created once
        /// in the constructor and every selection command works on it.
        /// </summary>
        private readonly MultiwellLayoutSettings multiwellLayoutSettings;
        private int arrayIndex;
        /// <summary>
        /// True when the source layout holds any number of arrays other than one; RefreshLayout
        /// copies it onto the reduced layout.
        /// </summary>
        private bool singleWellFromMultiWell;
        /// <summary>
        /// The single-array layout built by SetLayout; it stays null until SetLayout runs, which
        /// HasLayout reports.
        /// </summary>
        private MeaLayout layout;
        private ChannelStateMap stateMap;
        private EnAsciiFormat asciiFormat;

        public SpikeAnalyzerAsciiExportConfig ExportConfig { get; set; }

        public ICommand CmdSelectAllElectrodes { get; set; }
        public ICommand CmdDeselectAllElectrodes { get; set; }
        public ICommand CmdExport { get; set; }
        public ICommand CloseCommand { get; set; }
        
        public EnAsciiFormat AsciiFormat
        {
            get { return this.asciiFormat; }
            set
            {
                this.asciiFormat = value;
                this.OnChanged(nameof(AsciiFormat));
            }
        }

        public MultiwellLayoutViewModel MultiwellLayout { get; set; }

        public SpikeAnalyzerAsciiExportDialogViewModel()
        {
            ExportConfig = new SpikeAnalyzerAsciiExportConfig();
            multiwellLayoutSettings = new MultiwellLayoutSettings();
            MultiwellLayout = new MultiwellLayoutViewModel();
            // The command parameter is cast straight to Window, so it must be the dialog window;
            // CanSave keeps the command disabled until at least one electrode is selected.
            CmdExport = new ActionCommand(e => this.OnExport((Window)e), this.CanSave);
            CmdSelectAllElectrodes = new ActionCommand(e => this.SelectAll(e), this.CanSelectAll);
            CmdDeselectAllElectrodes = new ActionCommand(e => this.DeselectAll(e), this.CanDeselectAll);
            // Closes without setting DialogResult, which tells a cancel apart from Export.
            this.CloseCommand = new ActionCommand(e => ((Window) e).Close(), e => true);
        }

        private void OnExport(Window e)
        {
            this.Export(e);
        }

        private bool CanSave(object e)
        {
            // For example, three electrodes that are all NotSelected give false, and one Selected
            // among them gives true.
            return this.multiwellLayoutSettings != null && this.multiwellLayoutSettings
                .GetMeaButtonStates().Values.Any(it => it.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
        }

        private void Export(Window wnd)
        {
            if (wnd != null)
            {
                // A true DialogResult is the only sign of a confirmed export.
                wnd.DialogResult = true;
                wnd.Close();
            }
        }

        public bool BinnedConfigEnabled
        {
            get { return ExportConfig.BinnedExportConfig.Enabled; }
            set
            {
                ExportConfig.BinnedExportConfig.Enabled = value;
                this.OnChanged(nameof(BinnedConfigEnabled));
            }
        }

        /// <summary>
        /// Writes straight through to ExportConfig without raising OnChanged; only the two Enabled
        /// flags notify.
        /// </summary>
        public bool BinnedNumber
        {
            get { return ExportConfig.BinnedExportConfig.Number; }
            set { ExportConfig.BinnedExportConfig.Number = value; }
        }

        public bool BinnedFrequency
        {
            get { return ExportConfig.BinnedExportConfig.Frequency; }
            set { ExportConfig.BinnedExportConfig.Frequency = value; }
        }

        public bool InstantaneousConfigEnabled
        {
            get { return ExportConfig.InstantaneousExportConfig.Enabled; }
            set
            {
                ExportConfig.InstantaneousExportConfig.Enabled = value;
                this.OnChanged(nameof(InstantaneousConfigEnabled));
            }
        }

        public bool InstantaneousFrequency
        {
            get { return ExportConfig.InstantaneousExportConfig.Frequency; }
            set { ExportConfig.InstantaneousExportConfig.Frequency = value; }
        }

        public bool InstantaneousIsi
        {
            get { return ExportConfig.InstantaneousExportConfig.Isi; }
            set { ExportConfig.InstantaneousExportConfig.Isi = value; }
        }

        public bool HistogramEnabled
        {
            get { return ExportConfig.HistogramExportConfig.Enabled; }
            set { ExportConfig.HistogramExportConfig.Enabled = value; }
        }

        public bool NumericalResultsEnabled
        {
            get { return ExportConfig.NumericalResults; }
            set { ExportConfig.NumericalResults = value; }
        }

        /// <summary>
        /// Stores arrayIndex first because both the settings and GetMeaLayoutForArray use it. For
        /// example, a 24-array layout with index 3 sets singleWellFromMultiWell to true and keeps
        /// only array 3. RefreshLayout then re-seeds the button states, so every call starts from
        /// the default selection.
        /// </summary>
        public void SetLayout(MeaLayout meaLayout, int selectedArrayIndex, ChannelStateMap channelStateMap, string title)
        {
            arrayIndex = selectedArrayIndex;
            if (multiwellLayoutSettings != null)
            {
                this.multiwellLayoutSettings.SelectedArrayIndex = this.arrayIndex;
                this.multiwellLayoutSettings.Title = title;
                singleWellFromMultiWell = meaLayout.GetNumberOfArrays() != 1;
                layout = MeaLayout.GetMeaLayoutForArray(arrayIndex, meaLayout);
            }
            stateMap = channelStateMap;

            this.RefreshLayout();
        }

        public bool HasLayout()
        {
            return this.layout != null;
        }

        public void RefreshLayout()
        {
            if (this.MultiwellLayout != null)
            {
                if (this.multiwellLayoutSettings != null && this.layout != null)
                {
                    // Marks the reduced layout as a single well taken from a multiwell plate
                    // whenever its source layout does not hold exactly one array.
                    this.layout.IsSingleWellFromMultiWell = this.singleWellFromMultiWell;
                    // Builds the button states from the layout and channel state map with Selected
                    // as the initial state, and only then passes them to the view.
                    this.multiwellLayoutSettings.InitButtonStates(layout, stateMap, ButtonPanelItem.EnMeaButtonState.Selected);
                    this.MultiwellLayout.InitializeLayout(false, layout, multiwellLayoutSettings, ButtonPanelViewModel.EnButtonPanelType.Single, ButtonPanelItem.EnMeaButtonState.Selected);
                }
            }
        }

        /// <summary>
        /// Collects the keys of Selected buttons in ascending order; for example, states
        /// 7:Selected, 2:Selected, 5:NotSelected give [2, 7], and no selection gives an empty list.
        /// </summary>
        public List<int> GetSelectedElectrodes()
        {
            if (this.multiwellLayoutSettings == null)
            {
                return new List<int>();
            }

            return this.multiwellLayoutSettings.GetMeaButtonStates()
                .Where(it => it.Value.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected)
                .Select(it=>it.Key).OrderBy(it=>it).ToList();
        }

        /// <summary>
        /// Changes only NotSelected buttons, so a button in any other state keeps it. The layout
        /// view is then re-initialized so it shows the new states.
        /// </summary>
        private void SelectAll(object e)
        {
            foreach (var btn in this.multiwellLayoutSettings.GetMeaButtonStates().Values)
            {
                if (btn.ButtonState == ButtonPanelItem.EnMeaButtonState.NotSelected)
                {
                    btn.ButtonState = ButtonPanelItem.EnMeaButtonState.Selected;
                }
            }
            this.MultiwellLayout.InitializeLayout(false, layout, multiwellLayoutSettings, ButtonPanelViewModel.EnButtonPanelType.Single, ButtonPanelItem.EnMeaButtonState.Selected);
        }

        private bool CanSelectAll(object e)
        {
            return this.MultiwellLayout != null;
        }

        /// <summary>
        /// The mirror of SelectAll: only Selected buttons are cleared, and the view is rebuilt
        /// afterward.
        /// </summary>
        private void DeselectAll(object e)
        {
            foreach (var btn in this.multiwellLayoutSettings.GetMeaButtonStates().Values)
            {
                if (btn.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected)
                {
                    btn.ButtonState = ButtonPanelItem.EnMeaButtonState.NotSelected;
                }
            }
            this.MultiwellLayout.InitializeLayout(false, layout, multiwellLayoutSettings, ButtonPanelViewModel.EnButtonPanelType.Single, ButtonPanelItem.EnMeaButtonState.Selected);
        }

        private bool CanDeselectAll(object e)
        {
            return this.MultiwellLayout != null;
        }
    }
}
