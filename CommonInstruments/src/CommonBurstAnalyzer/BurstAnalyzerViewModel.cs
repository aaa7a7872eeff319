/*
 * Exposes one burst analyzer's settings to the view: display and parameter sub-view-models,
 * per-array detector thresholds, and the ASCII result export. The constructor builds the
 * sub-view-models first and then assigns the settings, whose setter passes display settings to
 * each of them. The detector properties read and write the analyzer's per-array settings objects
 * directly, picked by SelectedArrayIndex. SetLayout forwards a layout to the sub-view-models and
 * the export dialog model, which in turn decides whether export can run; a confirmed export dialog
 * raises EvtExportResults with the chosen configuration.
 */
using System;
using System.Windows.Input;
using BranelorDisplayControls.BurstAnalyzerDisplay;
using BranelorDisplayControls.BurstAnalyzerParameterDisplay;
using WpfTools.MVVM;
using static BranelorDisplayControls.BurstAnalyzerDisplay.BurstAsciiExportConfig;
using System.Collections.ObjectModel;
using Branelor.NeuroTools;
using BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay;
using System.Linq;
using BranelorDisplayControls;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// Basic BurstAnalyzer implementation that can be used for any type of devices.
    /// </summary>
    public class BurstAnalyzerViewModel : ViewModelBase
    {
        #region member

        /// <summary>
        /// Null in design mode; every detector property and IsOnlineExportEnabled dereferences it,
        /// so those need an instance built with an analyzer.
        /// </summary>
        private readonly BurstAnalyzerBase burstAnalyzer;
        private BurstAnalyzerSettings burstAnalyzerSettings;
        private int selectedArrayIndex;
        private bool isEnabled;

        /// <summary>
        /// One instance serves every export dialog as its DataContext, so choices made in one
        /// dialog are still there the next time it opens.
        /// </summary>
        private readonly BurstAsciiExportDialogViewModel exportViewModel;

        private string userDefinedInstrumentName;
        #endregion


        #region c'tor/d'tor

        public BurstAnalyzerViewModel() : this(null)
        {
        }

        public BurstAnalyzerViewModel(BurstAnalyzerBase burstAnalyzer)
        {
            if (burstAnalyzer != null)
            {
                // Created only on this path; SetLayout casts and uses this command, so it needs an
                // instance built with an analyzer.
                CmdExportResults = new ActionCommand(ExecuteExport, CanExportResults);

                BurstAnalyzerDisplayViewModel = new BurstAnalyzerDisplayViewModel(burstAnalyzer.BurstAnalyzerSettings.BurstAnalyzerDisplaySettings);
                BurstAnalyzerParameterDisplayViewModel = new BurstAnalyzerParameterDisplayViewModel(burstAnalyzer.BurstAnalyzerSettings.BurstAnalyzerParameterDisplaySettings);
                NetworkBurstAnalyzerParameterDisplayViewModel = new NetworkBurstAnalyzerParameterDisplayViewModel(burstAnalyzer.BurstAnalyzerSettings.NetworkBurstAnalyzerParameterDisplaySettings);
                // Must follow the three view-model assignments above, because the settings setter
                // calls SetDisplaySettings on each of them.
                BurstAnalyzerSettings = burstAnalyzer.BurstAnalyzerSettings;
                this.burstAnalyzer = burstAnalyzer;
            }
            else //design mode
            {
                BurstAnalyzerSettings = new BurstAnalyzerSettings();

                BurstAnalyzerDisplayViewModel = new BurstAnalyzerDisplayViewModel();
                BurstAnalyzerParameterDisplayViewModel = new BurstAnalyzerParameterDisplayViewModel();
                NetworkBurstAnalyzerParameterDisplayViewModel = new NetworkBurstAnalyzerParameterDisplayViewModel();

                userDefinedInstrumentName = "Example Burst Analyzer";
            }

            // The two modes the view offers for the network detector's SpikeCountMode.
            AvailableSpikeCountModes = new ObservableCollection<NetworkBurstDetectorAlgorithm.enSpikeCountMode>
            {
                NetworkBurstDetectorAlgorithm.enSpikeCountMode.TotalSpikeCount,
                NetworkBurstDetectorAlgorithm.enSpikeCountMode.BurstSpikeCount
            };

            exportViewModel = new BurstAsciiExportDialogViewModel();

            // Goes through the setter so bound views get a change notification.
            IsEnabled = true;
        }

        #endregion

        #region properties

        /// <summary>
        /// The BurstAnalyzerSettings.
        /// </summary>
        public BurstAnalyzerSettings BurstAnalyzerSettings
        {
            // Write-only: the value is kept in the field and passed to the three display
            // view-models rather than read back.
            set
            {
                burstAnalyzerSettings = value;

                BurstAnalyzerDisplayViewModel.SetDisplaySettings(burstAnalyzerSettings.BurstAnalyzerDisplaySettings);
                BurstAnalyzerParameterDisplayViewModel.SetDisplaySettings(burstAnalyzerSettings.BurstAnalyzerParameterDisplaySettings, burstAnalyzerSettings.AnalyzerParameters);
                // ToList gives the network view-model its own copy of the parameter list, while
                // the parameter display above gets the settings' own list, so later edits to the
                // settings' list reach only the latter.
                NetworkBurstAnalyzerParameterDisplayViewModel.SetDisplaySettings(burstAnalyzerSettings.NetworkBurstAnalyzerParameterDisplaySettings, burstAnalyzerSettings.AnalyzerParameters.ToList());
            }
        }

        /// <summary>
        /// The BurstAnalyzerDisplayViewModel of this ViewModel.
        /// </summary>
        public BurstAnalyzerDisplayViewModel BurstAnalyzerDisplayViewModel { get; }

        /// <summary>
        /// The BurstAnalyzerParameterDisplayViewModel of this ViewModel.
        /// </summary>
        public BurstAnalyzerParameterDisplayViewModel BurstAnalyzerParameterDisplayViewModel { get; }

        public NetworkBurstAnalyzerParameterDisplayViewModel NetworkBurstAnalyzerParameterDisplayViewModel { get; }

        public ICommand CmdExportResults { get; set; }

        public string UserDefinedInstrumentName
        {
            // Falls back to "Burst Analyzer" whenever no name has been set or null was assigned.
            get { return userDefinedInstrumentName ?? "Burst Analyzer"; }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
            }
        }

        public bool IsEnabled
        {
            get=> isEnabled;
            set
            {
                isEnabled = value;
                OnChanged("IsEnabled");
            }
        }

        #region BurstAnalyzerParameter
        public int SelectedArrayIndex
        {
            get => selectedArrayIndex;
            // Every detector property below resolves its settings through this index, so all eight
            // are announced as changed and bindings reread them for the new array.
            set
            {
                selectedArrayIndex = value;
                OnChanged("MaxIntervalStart");
                OnChanged("MaxIntervalEnd");
                OnChanged("MinIntervalBetween");
                OnChanged("MinDuration");
                OnChanged("MinNumberOfSpikesInBurst");
                OnChanged("MinChannelsActive");
                OnChanged("MinSimultaneousChannels");
                OnChanged("SpikeCountMode");
            }
        }

        /// <summary>
        /// Stored values are 1000 times the shown ones; integer division truncates, so a stored
        /// 1500 reads as 1, and writing 50 stores 50000. The three properties below scale the same
        /// way.
        /// </summary>
        public long MaxIntervalStart
        {
            get => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MaxIntervalStart / 1000;
            set => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MaxIntervalStart = value * 1000;
        }

        public long MaxIntervalEnd
        {
            get => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MaxIntervalEnd / 1000;
            set => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MaxIntervalEnd = value * 1000;
        }

        public long MinIntervalBetween
        {
            get => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MinIntervalBetween / 1000;
            set => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MinIntervalBetween = value * 1000;
        }

        public long MinDuration
        {
            get => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MinDuration / 1000;
            set => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MinDuration = value * 1000;
        }

        /// <summary>
        /// Spike count and the properties below pass through unscaled.
        /// </summary>
        public int MinNumberOfSpikesInBurst
        {
            get => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MinSpikeCount;
            set => burstAnalyzer.GetDetectorSettings(SelectedArrayIndex).MinSpikeCount = value;
        }

        /// <summary>
        /// Network burst values come from a separate per-array settings object than the interval
        /// and spike count values above.
        /// </summary>
        public int MinChannelsActive
        {
            get => burstAnalyzer.GetNetworkBurstDetectorSettings(SelectedArrayIndex).MinChannelsActive;
            set => burstAnalyzer.GetNetworkBurstDetectorSettings(SelectedArrayIndex).MinChannelsActive = value;
        }

        public int MinSimultaneousChannels
        {
            get => burstAnalyzer.GetNetworkBurstDetectorSettings(SelectedArrayIndex).MinSimultaneousChannels;
            set => burstAnalyzer.GetNetworkBurstDetectorSettings(SelectedArrayIndex).MinSimultaneousChannels = value;
        }

        public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode
        {
            get => burstAnalyzer.GetNetworkBurstDetectorSettings(SelectedArrayIndex).SpikeCountMode;
            set => burstAnalyzer.GetNetworkBurstDetectorSettings(SelectedArrayIndex).SpikeCountMode = value;
        }

        public ObservableCollection<NetworkBurstDetectorAlgorithm.enSpikeCountMode> AvailableSpikeCountModes { get; }

        #endregion

        /// <summary>
        /// Reads the analyzer's current settings object rather than the field the settings setter
        /// writes, and raises no change notification.
        /// </summary>
        public bool IsOnlineExportEnabled
        {
            get => burstAnalyzer.BurstAnalyzerSettings.IsOnlineExportEnabled;
            set => burstAnalyzer.BurstAnalyzerSettings.IsOnlineExportEnabled = value;
        }
        #endregion

        public event EventHandler<ExportEventArgs> EvtExportResults;

        #region methods

        private bool CanExportResults(object o)
        {
            // Changing IsEnabled does not refresh the command; only SetLayout raises
            // CanExecuteChanged.
            return IsEnabled && exportViewModel.HasLayout();
        }
        private void ExecuteExport(object o)
        {
            // Rechecked here because the command can be executed without consulting
            // CanExportResults.
            if (!exportViewModel.HasLayout()) return;

            var exportDialog = new BurstAsciiExportDialog { DataContext = exportViewModel };
            // ShowDialog returns a nullable bool; only an explicit true, not false or null,
            // continues to the export.
            if (exportDialog.ShowDialog() != true) return;
            // CreateFromViewModel comes from the static import of BurstAsciiExportConfig and turns
            // the dialog's choices into the configuration carried by the event.
            var config = CreateFromViewModel(exportViewModel);
            EvtExportResults?.Invoke(this, new ExportEventArgs(config));
        }

        public void SetLayout(bool reinitialize, int arrayIndex, Branelor.MeaConfigurations.MeaLayout meaLayout)
        {
            BurstAnalyzerDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            BurstAnalyzerParameterDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            NetworkBurstAnalyzerParameterDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            // The export model takes the layout before the array index, the reverse of the three
            // calls above.
            exportViewModel.SetLayout(meaLayout, arrayIndex);
            ((ActionCommand)CmdExportResults).RaiseCanExecuteChanged(false);
        }

        #endregion

        /// <summary>
        /// Carries the export configuration from a confirmed dialog to EvtExportResults
        /// subscribers.
        /// </summary>
        public class ExportEventArgs : EventArgs
        {
            public BurstAsciiExportConfig Config { get; }

            public ExportEventArgs(BurstAsciiExportConfig config)
            {
                Config = config;
            }
        }
    }
}
