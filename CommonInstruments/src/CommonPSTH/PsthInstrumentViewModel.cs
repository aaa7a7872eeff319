/*
 * Binds a PSTH instrument to the user interface. It exposes the pre- and post-trigger window, the
 * trigger stream choice, per-array trigger counts and export settings, forwards changes to the
 * instrument and raises change notifications. The parameterless constructor builds display view
 * models with no instrument, while the instrument constructor also wires the export command,
 * copies the allowed trigger values from the instrument settings and starts with the default
 * window. Counters must be set up with InitTriggerCounter before they are incremented, read or
 * reset, and RemoveTriggerCounters drops them again. Export shows a dialog and, when it is
 * confirmed, passes a config built from the dialog state through EvtExportResults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommonInstruments.CommonRecorder;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using Branelor.DeviceTools;
using BranelorDisplayControls.PsthDisplay;
using GalteLio.Parameter;
using Branelor.MeaConfigurations;
using MeaLayout = Branelor.MeaConfigurations.MeaLayout;
using WpfTools.MVVM;

namespace CommonInstruments.CommonPSTH
{
    public class PsthInstrumentViewModel : ViewModelBase
    {
        private readonly PsthInstrumentBase psthInstrument;
        private string userDefinedInstrumentName;
        private bool isEnabled;
        private long preTrigger;
        private long postTrigger;
        private TriggerStreamEntityInfo selectedTriggerStreamEntityInfo;
        /// <summary>
        /// Null until InitTriggerCounter sizes it, and null again after RemoveTriggerCounters.
        /// IncrementTriggerCounter indexes it by id and compares that id with selectedArrayIndex.
        /// </summary>
        private List<int> triggerCounters;
        private int selectedArrayIndex;
        /// <summary>
        /// Keeps the export dialog state between exports. SetLayout feeds it the current layout,
        /// and CanExport depends on it having one.
        /// </summary>
        private readonly PsthAnalyzerAsciiExportDialogViewModel exportViewModel = new PsthAnalyzerAsciiExportDialogViewModel();
        private bool withAnalyzer = true;

        public PsTsDisplayViewModel PsTsDisplayViewModel { get; }
        public PsthDisplayViewModel PsthDisplayViewModel { get; }
        public PsthAnalyzerDisplayViewModel PsthAnalyzerDisplayViewModel { get; }

        public ICommand CmdExportResults { get; set; }

        public string UserDefinedInstrumentName
        {
            // Falls back to a fixed label while no name has been set.
            get => userDefinedInstrumentName ?? "PSTH Instrument";
            set
            {
                userDefinedInstrumentName = value;
                OnChanged();
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                OnChanged();
            }
        }

        public event Action<ExportEventArgs> EvtExportResults;

        public class ExportEventArgs : EventArgs
        {
            public PsthAnalyzerAsciiExportConfig Config { get; }

            public ExportEventArgs(PsthAnalyzerAsciiExportConfig config)
            {
                Config = config;
            }
        }

        public TriggerStreamEntityInfos TriggerStreamEntityInfos { get; private set; }

        public TriggerStreamEntityInfo SelectedTriggerStreamEntityInfo
        {
            get => selectedTriggerStreamEntityInfo;
            // Setting this passes the choice straight to the instrument before notifying.
            // InitTriggerStreamInfo writes the backing field instead, so it changes the selection
            // without calling the instrument.
            set
            {
                selectedTriggerStreamEntityInfo = value;
                psthInstrument.SetTriggerEventInfo(value);
                OnChanged();
            }
        }

        public ObservableCollection<long> AvailablePreTrigger { get; }

        public long PreTrigger
        {
            get => psthInstrument == null ? 1234 : preTrigger;
            // An unchanged value returns early so the instrument is not reconfigured. Otherwise
            // the new pre value is sent together with the current post value, because the
            // instrument takes both at once.
            set
            {
                var originalPre = preTrigger;
                if (originalPre == value)
                {
                    return;
                }
                preTrigger = value;              
                psthInstrument.SetPreAndPostTrigger(value, postTrigger);
                OnChanged();
            }
        }

        public ObservableCollection<long> AvailablePostTrigger { get; }

        public long PostTrigger
        {
            get => psthInstrument == null ? 1234 : postTrigger;
            set
            {
                long originalPost = postTrigger;
                if (originalPost == value)
                {
                    return;
                }
                postTrigger = value;
                psthInstrument.SetPreAndPostTrigger(preTrigger, value);
                OnChanged();
            }
        }

        /// <summary>
        /// Reports 0 while no counters exist; otherwise it returns the counter of the array chosen
        /// by the last Init call.
        /// </summary>
        public int TriggerCountOfSelectedArray => triggerCounters != null && triggerCounters.Count >0 ? triggerCounters[selectedArrayIndex]: 0;
        
        public bool WithAnalyzer
        {
            get => withAnalyzer;
            set
            {
                withAnalyzer = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Reads and writes the analyzer settings object directly, so the value lives in the
        /// serialized settings and no change notification is raised.
        /// </summary>
        public bool IsOnlineExportEnabled
        {
            get => psthInstrument.PsthSettings.PsthAnalyzerSettings.IsOnlineExportEnabled;
            set => psthInstrument.PsthSettings.PsthAnalyzerSettings.IsOnlineExportEnabled =  value;
        }

        public string BaseFileName
        {
            get => psthInstrument.PsthSettings.PsthAnalyzerSettings.BaseFileName;
            set
            {
                // A null or empty name is refused with an exception, and the stored name stays
                // unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ApplicationException("File name must not be empty");
                }

                psthInstrument.PsthSettings.PsthAnalyzerSettings.BaseFileName = value;
                OnChanged();
            }
        }

        public PsthInstrumentViewModel() : this(null)
        {
        }

        public PsthInstrumentViewModel(PsthInstrumentBase psthInstrument)
        {
            // Without an instrument, no export command, trigger window choices or trigger infos
            // are created, so those stay null.
            if (psthInstrument == null)
            {
                PsTsDisplayViewModel = new PsTsDisplayViewModel();
                PsthDisplayViewModel = new PsthDisplayViewModel();
                PsthAnalyzerDisplayViewModel = new PsthAnalyzerDisplayViewModel(true);
                userDefinedInstrumentName = "BRANELOR PSTH Instrument";
            }
            else
            {
                CmdExportResults = new ActionCommand(ExportResults, CanExport);
                this.psthInstrument = psthInstrument;
                PsTsDisplayViewModel = new PsTsDisplayViewModel();
                PsthDisplayViewModel = new PsthDisplayViewModel();
                PsthAnalyzerDisplayViewModel = new PsthAnalyzerDisplayViewModel(
                    psthInstrument.PsthSettings.PsthAnalyzerSettings.PsthAnalyzerDisplaySettings, true);
                isEnabled = true;
            }

            if (psthInstrument != null)
            {
                TriggerStreamEntityInfos = new TriggerStreamEntityInfos();

                AvailablePreTrigger = new ObservableCollection<long>();
                foreach (long preTrigger in psthInstrument.PsthSettings.AvailablePreTrigger)
                {
                    AvailablePreTrigger.Add(preTrigger);
                }

                // Starts from the defaults (0 ms before, 100 ms after), not from stored settings,
                // and the instrument is not told here.
                preTrigger = PsthInstrumentSettings.DefaultPreTrigger;

                AvailablePostTrigger = new ObservableCollection<long>();
                foreach (long postTriggerInSms in psthInstrument.PsthSettings.AvailablePostTrigger)
                {
                    AvailablePostTrigger.Add(postTriggerInSms);
                }

                postTrigger = PsthInstrumentSettings.DefaultPostTrigger;
            }
        }
        
        public void InitEmptyTriggerStreamInfo()
        {
            // Resets to array 0 and an empty info set. For the selection only a notification is
            // raised.
            selectedArrayIndex = 0;
            OnChanged("TriggerCountOfSelectedArray");
            TriggerStreamEntityInfos = new TriggerStreamEntityInfos();
            OnChanged("TriggerStreamEntityInfos");
            OnChanged("SelectedTriggerStreamEntityInfo");
        }

        /// <summary>
        /// Builds a fresh info set for one array. MEA21 and MEA21 Lite devices add the trigger
        /// stream without a group; all other devices add it under groupID.
        /// </summary>
        public void InitTriggerStreamInfo(int arrayIndex, int groupID, int eventID, TriggerStreamInfo tsi, InfoStreamEvent infoStream, DeviceID deviceID)
        {
            selectedArrayIndex = arrayIndex;
            OnChanged("TriggerCountOfSelectedArray");
            var tsis = new TriggerStreamEntityInfos();

            if (tsi != null)
            {
                if (deviceID != null && (deviceID.IsMea21Device() || deviceID.IsMea21LiteDevice()))
                {
                    tsis.AddInfo(tsi, infoStream);
                }
                else
                {
                    tsis.AddInfo(tsi, infoStream, groupID);
                }
            }

            TriggerStreamEntityInfos = tsis;
            OnChanged("TriggerStreamEntityInfos");

            if (tsi == null)
            {
                selectedTriggerStreamEntityInfo = null;
            }

            if (TriggerStreamEntityInfos.Infos.Any())
            {
                // Picks the info whose event ID equals eventID. If the set is not empty but none
                // matches, First throws InvalidOperationException.
                selectedTriggerStreamEntityInfo = TriggerStreamEntityInfos.Infos.First(e => e.InfoEvent.ID == eventID);
            }

            OnChanged("SelectedTriggerStreamEntityInfo");
        }

        public void UpdatePreAndPostTrigger(long pre, long post)
        {
            // Going through the properties forwards each changed value to the instrument. The
            // display axis then spans -pre to post, e.g. pre 10 and post 100 give -10 to 100.
            PreTrigger = pre;
            PostTrigger = post;
            PsTsDisplayViewModel.SetXAxisRange(-pre, post);
        }

        public void SetLayout(bool reinitialize, StreamSettings streamSettings,
            Dictionary<int, List<Roi>> roiMap)
        {
            // Pushes the selected array's layout to the PSTH display, the analyzer display and the
            // export view model. Only W2100 devices get a multiwell array name for export; all
            // others pass null.
            PsthDisplayViewModel.SetLayout(streamSettings.SelectedArrayIndex,
                streamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(streamSettings.SelectedArrayIndex), roiMap);

            PsthAnalyzerDisplayViewModel.SetLayout(reinitialize, streamSettings.SelectedArrayIndex,
                    streamSettings.MeaLayout);

            string mwElectrodeArrayName = null;
            if (streamSettings.DeviceID != null && streamSettings.DeviceID.IsW2100Device())
            {
                mwElectrodeArrayName = streamSettings.MeaLayout
                    .GetMultiwellArrayNameFromArrayIndex(streamSettings.SelectedArrayIndex);
            }

            exportViewModel.SetLayout(
                streamSettings.MeaLayout,
                streamSettings.SelectedArrayIndex,
                streamSettings.ChannelStateMap,
                mwElectrodeArrayName);
        }

        private bool CanExport(object unused)
        {
            return IsEnabled && exportViewModel.HasLayout();
        }

        private void ExportResults(object unused)
        {
            // Checked again so that a direct Execute call without a layout does nothing.
            if (!exportViewModel.HasLayout())
            {
                return;
            }

            var dialog = new PsthAnalyzerAsciiExportDialog { DataContext = exportViewModel };
            // ShowDialog returns bool?, so a cancelled or closed dialog (false or null) ends the
            // export without raising the event.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            EvtExportResults?.Invoke(new ExportEventArgs(PsthAnalyzerAsciiExportConfig.CreateFromViewModel(exportViewModel)));
        }

        public void IncrementTriggerCounter(int id)
        {
            // Only a change to the selected array's count raises a notification, because only that
            // count is exposed.
            triggerCounters[id]++;
            if (id == selectedArrayIndex)
            {
                OnChanged("TriggerCountOfSelectedArray");
            }
        }
    
        public void InitTriggerCounter(int maximalNumberOfTriggerSetups, int arrayIndex)
        {
            selectedArrayIndex = arrayIndex;
            // Sized to the number of trigger setups, with every count starting at zero.
            triggerCounters = Enumerable.Repeat(0, maximalNumberOfTriggerSetups).ToList();
            OnChanged("TriggerCountOfSelectedArray");
        }

        public int GetTriggerCounter(int triggerIndex)
        {
            return triggerCounters[triggerIndex];
        }

        public int GetNumberOfTriggerCounters()
        {
            return triggerCounters.Count;
        }

        public void RemoveTriggerCounters()
        {
            triggerCounters = null;
            OnChanged("TriggerCountOfSelectedArray");
        }

        public void ResetTriggerCounters()
        {
            // Clears the counts in place and keeps the list size.
            for (int i = 0; i < triggerCounters.Count; i++)
            {
                triggerCounters[i] = 0;
            }
            OnChanged("TriggerCountOfSelectedArray");
        }
    }
}
