/*
 * Presents a spike analyzer to the WPF view with three display view models (per-spike, per-bin and
 * histogram), bin-time editing in selectable units, tab visibility and an ASCII export dialog. Bin
 * time, the online export flag and the base file name read and write the analyzer's settings
 * object directly, so nothing is buffered here. SetLayout supplies the layout that the export view
 * model needs before the export command can run. A confirmed export dialog is turned into a config
 * and raised through EvtExportResults to whoever performs the export.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using BranelorDisplayControls.SpikeAnalyzerDisplay;
using GalteLio.Parameter;
using GalteLio.UserInteraction;
using NorneMex.Core.Streams;
using WpfTools.MVVM;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public class SpikeAnalyzerViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps unit names to nanosecond factors. It stays null when the view model is built
        /// without an analyzer, as does spikeAnalyzer, so members that use either need the analyzer
        /// constructor.
        /// </summary>
        private readonly Units binTimeUnits;

        private readonly SpikeAnalyzerBase spikeAnalyzer;

        private string userDefinedInstrumentName;

        private bool isEnabled;

        private int selectedSpikeAnalyzerTabIndex;

        /// <summary>
        /// One instance is reused for every export dialog, so choices made in the dialog carry over
        /// to the next opening.
        /// </summary>
        private readonly SpikeAnalyzerAsciiExportDialogViewModel exportViewModel;

        public SpikeAnalyzerViewModel() : this(null) {}

        public SpikeAnalyzerViewModel(SpikeAnalyzerBase spikeAnalyzer)
        {
            // Without an analyzer, only the display view models and a default name are set up;
            // CmdExportResults, binTimeUnits and spikeAnalyzer stay null.
            if (spikeAnalyzer == null)
            {
                SpikeAnalyzerDisplayViewModel = new SpikeAnalyzerDisplayViewModel(true);
                userDefinedInstrumentName = "BRANELOR Spike Analyzer";
                SpikeAnalyzerBinDisplayViewModel = new SpikeAnalyzerDisplayViewModel(false);
                SpikeAnalyzerHistoDisplayViewModel = new SpikeAnalyzerHistoDisplayViewModel();
            }
            else
            {
                CmdExportResults = new ActionCommand(ExportResults, CanExport);

                // The display parameter lists are fixed here and are not read from the settings'
                // AnalyzerParameters lists; only the display settings objects come from the
                // analyzer.
                var analyzerParameters = new List<EnAllSpikeAnalyzerParameter>{ EnAllSpikeAnalyzerParameter.Isi, EnAllSpikeAnalyzerParameter.Number };
                SpikeAnalyzerDisplayViewModel = new SpikeAnalyzerDisplayViewModel(analyzerParameters, spikeAnalyzer.SpikeAnalyzerSettings.SpikeAnalyzerDisplaySettings, true);
                
                var analyzerBinParameters = new List<EnAllSpikeAnalyzerParameter>{ EnAllSpikeAnalyzerParameter.Number, EnAllSpikeAnalyzerParameter.Frequency };
                SpikeAnalyzerBinDisplayViewModel = new SpikeAnalyzerDisplayViewModel(analyzerBinParameters, spikeAnalyzer.SpikeAnalyzerSettings.SpikeAnalyzerBinDisplaySettings, false);

                SpikeAnalyzerHistoDisplayViewModel = new SpikeAnalyzerHistoDisplayViewModel();

                this.spikeAnalyzer = spikeAnalyzer;

                binTimeUnits = new Units();
                binTimeUnits.Add(new Unit("h", 3600000000000));
                binTimeUnits.Add(new Unit("min", 60000000000));
                binTimeUnits.Add(new Unit("s", 1000000000));
                binTimeUnits.Add(new Unit("ms", 1000000));
                binTimeUnits.TimeInNanoSeconds = spikeAnalyzer.SpikeAnalyzerSettings.BinTime;
            }

            this.exportViewModel = new SpikeAnalyzerAsciiExportDialogViewModel();
            IsEnabled = true;
        }

        public bool IsOnlineExportEnabled
        {
            get
            {
                return spikeAnalyzer.SpikeAnalyzerSettings.IsOnlineExportEnabled;
            }
            set
            {
                spikeAnalyzer.SpikeAnalyzerSettings.IsOnlineExportEnabled = value;
            }
        }

        public string BaseFileName
        {
            get
            {
                return spikeAnalyzer.SpikeAnalyzerSettings.BaseFileName;
            }
            set
            {
                // Null or empty names are rejected with an exception, which leaves the previous
                // name in the settings.
                if (string.IsNullOrEmpty(value)) throw new ApplicationException("File name must not be empty");
                spikeAnalyzer.SpikeAnalyzerSettings.BaseFileName = value;
                OnChanged("BaseFileName");
            }
        }

        public SpikeAnalyzerDisplayViewModel SpikeAnalyzerDisplayViewModel { get; set; }
        public SpikeAnalyzerDisplayViewModel SpikeAnalyzerBinDisplayViewModel { get; set; }
        public SpikeAnalyzerHistoDisplayViewModel SpikeAnalyzerHistoDisplayViewModel { get; set; }

        public List<string> AvailableBinTimeUnits
        {
            get
            {
                return binTimeUnits.UnitNames;
            }
        }

        public int SelectedSpikeAnalyzerTabIndex
        {
            get
            {
                return selectedSpikeAnalyzerTabIndex;
            }
            set
            {
                // Tab visibility derives from the index, so change notices for both visibility
                // properties are raised too: index 1 shows the bin tab, 2 the histogram, and 0
                // neither.
                selectedSpikeAnalyzerTabIndex = value;
                OnChanged("SelectedSpikeAnalyzerTabIndex");
                OnChanged("IsHistogramTabVisible");
                OnChanged("IsBinTabVisible");
            }
        }

        public bool IsHistogramTabVisible
        {
            get
            {
                return selectedSpikeAnalyzerTabIndex == 2;
            }
        }

        public bool IsBinTabVisible
        {
            get
            {
                return selectedSpikeAnalyzerTabIndex == 1;
            }
        }

        public string BinTimeUnit
        {
            get
            {
                return binTimeUnits.Unit;
            }
            set
            {
                // The numeric time is read before the unit switch and restored after it, so the
                // figure stays the same and only the unit changes. For example, 5 in s stays 5
                // after switching to ms, and the resulting nanosecond total is then copied into
                // the settings.
                var time = binTimeUnits.Time;
                binTimeUnits.SelectedUnit = value;
                binTimeUnits.Time = time;
                spikeAnalyzer.SpikeAnalyzerSettings.BinTime = binTimeUnits.TimeInNanoSeconds;
            }
        }

        public long BinTime
        {
            get
            {
                return binTimeUnits.Time;
            }
            set
            {
                // The value is in the selected unit; the settings store its nanosecond equivalent.
                binTimeUnits.Time = value;
                spikeAnalyzer.SpikeAnalyzerSettings.BinTime = binTimeUnits.TimeInNanoSeconds;
            }
        }

        public ICommand CmdExportResults { get; set; }

        public string UserDefinedInstrumentName
        {
            get
            {
                // A null name falls back to a generic label. The analyzer constructor leaves the
                // field null, while the parameterless one sets a fixed name.
                return userDefinedInstrumentName ?? "Spike Analyzer";
            }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnChanged("IsEnabled");
            }
        }

        public event Action<ExportEventArgs> EvtExportResults;

        public void SetLayout(bool reinitialize, StreamSettings streamSettings)
        {
            SpikeAnalyzerDisplayViewModel.SetLayout(reinitialize, streamSettings.SelectedArrayIndex, streamSettings.MeaLayout);
            SpikeAnalyzerBinDisplayViewModel.SetLayout(reinitialize, streamSettings.SelectedArrayIndex, streamSettings.MeaLayout);
            SpikeAnalyzerHistoDisplayViewModel.SetLayout(reinitialize, streamSettings.SelectedArrayIndex, streamSettings.MeaLayout);
            string arrayName = null;
            // The array name is looked up only when DeviceID is set and passes IsW2100Device;
            // otherwise the export layout gets null.
            if (streamSettings.DeviceID != null && streamSettings.DeviceID.IsW2100Device())
            {
                arrayName = streamSettings.MeaLayout.GetMultiwellArrayNameFromArrayIndex(streamSettings.SelectedArrayIndex);
            }
            exportViewModel.SetLayout(streamSettings.MeaLayout, streamSettings.SelectedArrayIndex, streamSettings.ChannelStateMap, arrayName);
        }

        private bool CanExport(object o)
        {
            // Keeps the export command unavailable while the view model is disabled or until the
            // export view model reports a layout.
            return IsEnabled && exportViewModel.HasLayout();
        }

        private void ExportResults(object o)
        {
            if (exportViewModel.HasLayout())
            {
                var view = new SpikeAnalyzerAsciiExportDialog(){DataContext = exportViewModel};
                var result = view.ShowDialog();
                // ShowDialog returns a nullable bool; only true raises the event, while false or
                // null discards the dialog's result.
                if (result == true)
                {
                    // The config is built from the dialog's view model at confirmation time; with
                    // no subscriber, nothing happens.
                    EvtExportResults?.Invoke(new ExportEventArgs(SpikeAnalyzerAsciiExportConfig.CreateFromViewModel(exportViewModel)));
                }
            }
        }

        public void SetBinTime(long timeInNanoSeconds)
        {
            // Updates only the unit table; the settings' BinTime is not written and no change
            // notice is raised.
            binTimeUnits.TimeInNanoSeconds = timeInNanoSeconds;
        }

        /// <summary>
        /// Carries the export config to EvtExportResults subscribers.
        /// </summary>
        public class ExportEventArgs : EventArgs
        {
            public SpikeAnalyzerAsciiExportConfig Config { get; set; }

            public ExportEventArgs(SpikeAnalyzerAsciiExportConfig config)
            {
                this.Config = config;
             }
        }
    }
}
