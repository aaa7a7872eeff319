/*
 * Presents a sweep analyzer's settings for binding and turns user actions into events; it does not
 * change ROI counts or run exports itself. Export commands build a SweepExportEventArgs and raise
 * EvtExportResults: one for all channels, one for the channel picked in the parameter display.
 * That pick reaches selectedChannelsForExport through EvtChannelSelectedForExport. PairedPulse
 * only asks for a ROI count of 1 or 2 through EvtNumberOfRoisChanged, so the settings change only
 * if a handler applies the new count. Several properties read and write the analyzer's
 * SweepAnalyzerSettings directly and share its state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using BranelorDisplayControls.Common;
using ExampleUserControls.Utilities;
using BranelorDisplayControls.SweepAnalyzerDisplay;
using BranelorDisplayControls.SweepAnalyzerParameterDisplay;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <inheritdoc />
    /// <summary>
    /// Contains the logic for displaying the sweeps.
    /// </summary>
    public class SweepAnalyzerViewModel : ViewModelBase
    {
        /// <summary>
        /// Ordered by hardware ID first and then by name, through Tuple's default comparison. In
        /// practice it holds at most one channel, because SetSelectedChannels clears it before each
        /// add.
        /// </summary>
        private readonly SortedSet<Tuple<int, string>> selectedChannelsForExport;
        public readonly SweepAnalyzerDisplayViewModel sweepAnalyzerDisplayViewModel;
        private string userDefinedInstrumentName;
        private bool isEnabled;
        private readonly SweepAnalyzerBase sweepAnalyzer;

        public event Action<SweepExportEventArgs> EvtExportResults;

        public event Action<int> EvtNumberOfRoisChanged;

        public SweepAnalyzerParameterDisplayViewModel SweepAnalyzerParameterDisplayViewModel { get; set; }

        public ICommand CmdExportResults { get; set; }
        
        public ICommand CmdExportSelectedChannel { get; set; }

        public List<ParameterInfo> SelectedParametersForExport { get; private set; }

        public string UserDefinedInstrumentName
        {
            // Falls back to a fixed display name while no name has been set.
            get { return userDefinedInstrumentName ?? "Sweep Analyzer"; }
            set
            {
                userDefinedInstrumentName = value;
                base.OnChanged("UserDefinedInstrumentName");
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
        
        public string SelectedChannelsString
        {
            get
            {
                var channelsString = new StringBuilder();
                // Joins the channel names with "; " and no trailing separator. For example,
                // entries (3, "A") and (7, "B") give "A; B", and an empty set gives an empty
                // string.
                foreach (var item in selectedChannelsForExport.WithIndex())
                {
                    channelsString.Append(item.Value.Item2);
                    if (item.IsLast)
                        continue;

                    channelsString.Append("; ");
                }
                return channelsString.ToString();
            }
        }
        
        public bool PairedPulse
        {
            get 
            {
                return sweepAnalyzer.SweepAnalyzerSettings.NumberOfRois == 2;
            }

            set
            {
                // The getter and setter treat paired pulse as exactly two ROIs and anything else
                // as one.
                var numberOfRois = value ? 2 : 1;

                if (numberOfRois == sweepAnalyzer.SweepAnalyzerSettings.NumberOfRois)
                    return;

                // The settings are not updated here, so the getter keeps returning the old state
                // until a handler of EvtNumberOfRoisChanged changes NumberOfRois.
                SendNumberOfRoisChanged(numberOfRois);
            }
        }
        
        public bool IsOnlineExportEnabled
        {
            get
            {
                return sweepAnalyzer.SweepAnalyzerSettings.IsOnlineExportEnabled;
            }
            set
            {
                sweepAnalyzer.SweepAnalyzerSettings.IsOnlineExportEnabled = value;
            }
        }
        
        public string BaseFileName
        {
            get
            {
                return sweepAnalyzer.SweepAnalyzerSettings.BaseFileName;
            }
            set
            {
                // A null or empty name throws before anything is stored, so the previous
                // BaseFileName stays in the settings.
                if (string.IsNullOrEmpty(value))
                    throw new ApplicationException("File name must not be empty");

                sweepAnalyzer.SweepAnalyzerSettings.BaseFileName = value;
                OnChanged("BaseFileName");
            }
        }

        public SweepAnalyzerViewModel()
            :this(null)
        {
        }

        public SweepAnalyzerViewModel(SweepAnalyzerBase sweepAnalyzer)
        {
            // Only with an analyzer are the commands created and the child view models built from
            // its settings. Without one, default child view models are used and the commands stay
            // unassigned.
            if (sweepAnalyzer != null)
            {
                CmdExportResults = new ActionCommand(ExportResults, CanExportResults);
                CmdExportSelectedChannel = new ActionCommand(ExportSelectionResults, CanExportSelectionResults);
                this.sweepAnalyzer = sweepAnalyzer;
                sweepAnalyzerDisplayViewModel       = new SweepAnalyzerDisplayViewModel(sweepAnalyzer.SweepAnalyzerSettings.SweepAnalyzerDisplaySettings);
                SweepAnalyzerParameterDisplayViewModel = new SweepAnalyzerParameterDisplayViewModel(
                                                                 sweepAnalyzer.SweepAnalyzerSettings.NumberOfRois, 
                                                                 sweepAnalyzer.SweepAnalyzerSettings.SweepAnalyzerParameterDisplaySettings);
            }
            else
            {
                sweepAnalyzerDisplayViewModel       = new SweepAnalyzerDisplayViewModel();
                SweepAnalyzerParameterDisplayViewModel = new SweepAnalyzerParameterDisplayViewModel();
                userDefinedInstrumentName           = "Northwind Sweep Analyzer";
            }

            // Runs in both branches, so exports are allowed from the start and bindings get a
            // change notification for IsEnabled.
            IsEnabled = true;
            selectedChannelsForExport = new SortedSet<Tuple<int, string>>();
            // Routes channel selections made in the parameter display into
            // selectedChannelsForExport.
            SweepAnalyzerParameterDisplayViewModel.EvtChannelSelectedForExport += SetSelectedChannels;
            // The initial export selection is the entry at index 2, so ParametersList must hold at
            // least three entries; otherwise the constructor throws ArgumentOutOfRangeException.
            SelectedParametersForExport = new List<ParameterInfo> {SweepAnalyzerParameterDisplayViewModel.ParametersList[2]};
        }
   
        /// <summary>
        /// Sets all selected channels that are attached to this instance.
        /// </summary>
        /// <param name="item"></param>
        private void SetSelectedChannels(Tuple<bool, DisplayIdent, string> item)
        {
            selectedChannelsForExport.Clear(); // just clear any previous selected channel
            // Item1 marks a selection. A deselection only clears the set, which disables
            // CanExportSelectionResults until another channel is picked.
            if (item.Item1)
                selectedChannelsForExport.Add(Tuple.Create(item.Item2.HardwareID, item.Item3));
        
            OnChanged("SelectedChannelsString");
        }

        /// <summary>
        /// Determines whether the export of the results of only selected channels can be executed. This depends on whether any 
        /// are selected per area and the state of the instrument. If the instrument lives the export is disabled to prevent
        /// hardware actions with a high priority.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool CanExportSelectionResults(object e)
        {
        
            return selectedChannelsForExport.Count > 0 && IsEnabled;
        }

        /// <summary>
        /// Exports the results of parameters and channels that are explicitly selected. The name of these can be specified by the user.
        /// </summary>
        /// <param name="e"></param>
        private void ExportSelectionResults(object e)
        {

            var selectedSweepAnalyzerParameters = GetSelectedParameters();
            // All is false, and the channel list is a new list copied from the set, so later
            // selection changes do not alter a request already raised.
            var exportArgs = new SweepExportEventArgs(false, selectedChannelsForExport.ToList(), selectedSweepAnalyzerParameters);
            OnExportEvent(exportArgs);
        }

        /// <summary>
        /// Sets the layout and reinitializes all parameter displays.
        /// </summary>
        public void SetLayout(bool reinitialize, int arrayIndex, Dictionary<int, List<Roi>> roiMap, MeaLayout meaLayout)
        {
            // Only the display view model receives the electrode layout for arrayIndex and the ROI
            // map; only the parameter display receives the reinitialize flag.
            sweepAnalyzerDisplayViewModel.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), roiMap);      
            SweepAnalyzerParameterDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
        }

        private bool CanExportResults(object arg)
        {
            return IsEnabled;
        }

        /// <summary>
        /// Export all channels at once all without a specific dialog.
        /// </summary>
        /// <param name="e"></param>
        private void ExportResults(object e)
        {
            var selectedSweepAnalyzerParameters = GetSelectedParameters();
            // All is true and the channel list is null, so handlers must check All before reading
            // SelectedChannels.
            var exportArgs = new SweepExportEventArgs(true, null, selectedSweepAnalyzerParameters);
            OnExportEvent(exportArgs);
        }

        /// <summary>
        /// Extracts the sweep analyzer parameters that the user selected.
        /// </summary>
        /// <returns></returns>
        private List<EnSweepAnalyzerParameter> GetSelectedParameters()
        {
            var parameters = new List<EnSweepAnalyzerParameter>();
            // Flattens the parameters of every selected entry, skips duplicates and keeps the
            // order in which each parameter first appears. For example, entries holding [PeakPeak,
            // Minimum] and [Minimum] give [PeakPeak, Minimum].
            foreach (var selectedParameterForExport in SelectedParametersForExport)
            {
                foreach (var parameter in selectedParameterForExport.Parameters)
                {
                    if(parameters.Contains(parameter)) continue;
                    parameters.Add(parameter);
                }
            }
            return parameters;
        }

        private void OnExportEvent(SweepExportEventArgs args)
        {
            EvtExportResults?.Invoke(args);
        }

        private void SendNumberOfRoisChanged(int numberOfRois)
        {
            EvtNumberOfRoisChanged?.Invoke(numberOfRois);
            // This runs after the handlers have had a chance to change the ROI count, so bindings
            // to SelectedParametersForExport read the list again afterwards.
            OnChanged("SelectedParametersForExport");
        }  
    }
}
