namespace CommonInstruments.CommonSweeps
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using BranelorDisplayControls.SweepsDisplay;
    using Branelor.DataStream;
    using Branelor.DeviceTools;
    using Branelor.MeaConfigurations;

    using WpfTools.MVVM;

    using CommonInstruments.CommonRecorder;

    using NorneMex.Core.Instruments.Accessories.VisualAppearance;
    using NorneMex.Core.Instruments.TriggerHandling;


    /// <summary>
    ///  ViewModel for CommonSweepsView
    /// </summary>
    public class SweepsViewModel : ViewModelBase
    {
        private readonly SweepsBase sweeps;

        private string userDefinedInstrumentName;
        private bool isEnabled;
        private List<int> sweepCounters;

        private bool isCountVisibleInApplication;

        private long preTrigger;
        private long postTrigger;
        private TriggerStreamEntityInfos triggerStreamEntityInfos;
        private TriggerStreamEntityInfo selectedTriggerStreamEntityInfo;

        private int selectedArrayIndex;
        private AverageType averageType;
        private int numberOfAverageWindows;
        private Theme currentGuiTheme;


        /// <summary>
        /// Initializes a new instance of the <see cref="SweepsViewModel"/> class.
        /// </summary>
        public SweepsViewModel()
            : this(null)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SweepsViewModel"/> class.
        /// </summary>
        /// <param name="sweeps">Associated sweeps.</param>
        public SweepsViewModel(SweepsBase sweeps)
        {
            // Without sweeps, the view model only serves as design-time sample data. The displays
            // get default settings, and the getters return placeholder values in place of the
            // fields. Setters that forward to the sweeps would throw in this state.
            if (sweeps == null)
            {
                this.SweepsDisplayViewModel = new SweepsDisplayViewModel(new SweepsDisplaySettings());
                this.AverageDisplayViewModel = new SweepsDisplayViewModel(new SweepsDisplaySettings());

                this.userDefinedInstrumentName = "Sample Sweeps";

                this.currentGuiTheme = default(Theme);

                return;
            }

            this.sweeps = sweeps;
            this.SweepsDisplayViewModel = new SweepsDisplayViewModel(sweeps.SweepsSettings.SweepsDisplaySettings);
            this.AverageDisplayViewModel = new SweepsDisplayViewModel(sweeps.SweepsSettings.AverageDisplaySettings);

            // Going through the IsEnabled setter also enables image load and unload on both
            // displays, not only the flag.
            this.IsEnabled = true;
            this.AverageDisplayViewModel.IsZoomExportEnabled = true;

            // Goes through the setter, which already forwards true to the sweeps. The explicit
            // SetNotificationVisibility call below repeats this.
            this.IsCountVisibleInApplication = true;
            this.triggerStreamEntityInfos = new TriggerStreamEntityInfos();

            this.sweeps.SetNotificationVisibility(true);

            this.AvailablePreTrigger = new ObservableCollection<long>();
            foreach (long availablePreTrigger in this.sweeps.SweepsSettings.AvailablePreTrigger)
            {
                this.AvailablePreTrigger.Add(availablePreTrigger);
            }

            // The pre- and post-trigger fields are assigned directly, so the sweeps are not sent
            // these start values. The sweeps keep their own settings until a setter or an Update
            // method runs.
            this.preTrigger = 0;

            this.AvailablePostTrigger = new ObservableCollection<long>();
            foreach (long availablePostTrigger in this.sweeps.SweepsSettings.AvailablePostTrigger)
            {
                this.AvailablePostTrigger.Add(availablePostTrigger);
            }

            this.postTrigger = 100;

            this.AvailableNumberOfAverageWindows = new ObservableCollection<int>();
            foreach (int availableAverageWindowNumber in this.sweeps.SweepsSettings.AverageSettings.AvailableNumberOfAverageWindows)
            {
                this.AvailableNumberOfAverageWindows.Add(availableAverageWindowNumber);
            }

            // Unlike the trigger fields, this goes through the setter, so 5 is also sent to the
            // sweeps. That happens only because the field starts at 0 and the value differs.
            this.NumberOfAverageWindows = 5;

            this.currentGuiTheme = default(Theme);
        }


        /// <summary>
        /// Set new electrode layout
        /// </summary>
        /// <param name="displayLayout">Display layout to be set</param>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            // Only the average display shows the mean. The single-sweeps display hides both the
            // mean and the standard deviation band. Each display takes its overlay number from its
            // own settings.
            this.SweepsDisplayViewModel.SetLayout(displayLayout);
            // Uses this.sweeps, so this method needs the constructor that receives sweeps.
            this.SweepsDisplayViewModel.SweepsOverviewDisplayViewModel.OverlayNumber = this.sweeps.SweepsSettings.SweepsDisplaySettings.OverlayNumber;
            this.SweepsDisplayViewModel.SweepsZoomDisplayViewModel.OverlayNumber = this.sweeps.SweepsSettings.SweepsDisplaySettings.OverlayNumber;
            this.SweepsDisplayViewModel.SweepsOverviewDisplayViewModel.ShowMean = false;
            this.SweepsDisplayViewModel.SweepsZoomDisplayViewModel.ShowMean = false;
            this.SweepsDisplayViewModel.SweepsOverviewDisplayViewModel.ShowMeanPlusMinusStdDev = false;
            this.SweepsDisplayViewModel.SweepsZoomDisplayViewModel.ShowMeanPlusMinusStdDev = false;
            this.SweepsDisplayViewModel.CurrentTheme = this.currentGuiTheme;

            this.AverageDisplayViewModel.SetLayout(displayLayout);
            this.AverageDisplayViewModel.SweepsOverviewDisplayViewModel.OverlayNumber = this.sweeps.SweepsSettings.AverageDisplaySettings.OverlayNumber;
            this.AverageDisplayViewModel.SweepsZoomDisplayViewModel.OverlayNumber = this.sweeps.SweepsSettings.AverageDisplaySettings.OverlayNumber;
            this.AverageDisplayViewModel.SweepsOverviewDisplayViewModel.ShowMean = true;
            this.AverageDisplayViewModel.SweepsZoomDisplayViewModel.ShowMean = true;
            this.AverageDisplayViewModel.SweepsOverviewDisplayViewModel.ShowMeanPlusMinusStdDev = false;
            this.AverageDisplayViewModel.SweepsZoomDisplayViewModel.ShowMeanPlusMinusStdDev = false;
            this.AverageDisplayViewModel.CurrentTheme = this.currentGuiTheme;
        }

        
        /// <summary>
        /// Get view model for sweeps display
        /// </summary>
        public SweepsDisplayViewModel SweepsDisplayViewModel { get; }


        /// <summary>
        /// Get view model for sweeps overlay display
        /// </summary>
        public SweepsDisplayViewModel AverageDisplayViewModel { get; }


        /// <summary>
        /// Gets or sets user defined instrument name.
        /// </summary>
        /// <remarks>This name is displayed on the instrument tab. </remarks>
        public string UserDefinedInstrumentName
        {
            get
            {
                // A null name falls back to "Sweeps". Assigning null therefore shows the default
                // on the tab.
                if (this.userDefinedInstrumentName == null)
                {
                    return "Sweeps";
                }

                return userDefinedInstrumentName; 
            }

            set
            {
                this.userDefinedInstrumentName = value;
                this.OnChanged("UserDefinedInstrumentName");
            }
        }
        
       
        /// <summary>
        /// Gets TriggerStreamEntityInfos
        /// </summary>
        public TriggerStreamEntityInfos TriggerStreamEntityInfos
        {
            get
            {
                return this.triggerStreamEntityInfos;
            }
        }


        /// <summary>
        /// Gets and sets selected trigger stream entity info info element
        /// </summary>
        public TriggerStreamEntityInfo SelectedTriggerStreamEntityInfo
        {
            get
            {
                return this.selectedTriggerStreamEntityInfo;
            }

            set
            {
                this.selectedTriggerStreamEntityInfo = value;
                // Forwards every assignment to the sweeps, even an unchanged value or null. There
                // is no equality check here, unlike the other setters.
                this.sweeps.SetTriggerEventInfo(value);
                this.OnChanged("SelectedTriggerStreamEntityInfo");
            }
        }


        /// <summary>
        /// Gets list of available pre-trigger times
        /// </summary>
        public ObservableCollection<long> AvailablePreTrigger { get; }
        

        /// <summary>
        /// Gets and sets pre-trigger time.
        /// </summary>
        public long PreTrigger
        {
            get
            {
                if (this.sweeps == null)
                {
                    return 1234;
                }

                return this.preTrigger; 
            }

            set
            {
                // Only a changed value is forwarded to the sweeps and raised. Assigning the
                // current value again does nothing.
                if (this.preTrigger != value) 
                {
                    this.preTrigger = value;
                    this.sweeps.SetPreTrigger(value);
                    this.OnChanged("PreTrigger");
                }
            }
        }


        /// <summary>
        /// Gets list of available post-trigger times
        /// </summary>
        public ObservableCollection<long> AvailablePostTrigger { get; }


        /// <summary>
        /// Gets and sets post-trigger time.
        /// </summary>
        public long PostTrigger
        {
            get
            {
                if (this.sweeps == null)
                {
                    return 1234;
                }

                return this.postTrigger; 
            }

            set
            {
                if (this.postTrigger != value) 
                {
                    this.postTrigger = value;
                    this.sweeps.SetPostTrigger(value);
                    this.OnChanged("PostTrigger");
                }
            }
        }


        /// <summary>
        /// Gets and sets the average type
        /// </summary>
        public AverageType AverageType
        {
            get
            {
                if (this.sweeps == null)
                {
                    return AverageType.AverageLastN;
                }

                return averageType;
            } 
        
            set
            {
                if (this.averageType != value)
                {
                    this.averageType = value;
                    this.sweeps.SetAverageType(value);
                    this.OnChanged("AverageType");
                }
            }
        }


        /// <summary>
        /// Gets list of available number of average windows
        /// </summary>
        public ObservableCollection<int> AvailableNumberOfAverageWindows { get; }


        /// <summary>
        /// Gets and sets the number of average windows
        /// </summary>
        public int NumberOfAverageWindows
        {
            get
            {
                if (this.sweeps == null)
                {
                    return 1234;
                }

                return numberOfAverageWindows; 
            }
        
            set
            {
                if (this.numberOfAverageWindows != value) 
                {
                    this.numberOfAverageWindows = value;
                    this.sweeps.SetNumberOfAverageWindows(value);
                    this.OnChanged("NumberOfAverageWindows");
                }
            }
        }


        /// <summary>
        /// Gets or sets IsEnabled.
        /// </summary>
        /// <remarks>If IsEnabled is true, image loading/unloading and zoom export of the displays are enabled.</remarks>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled; 
            }

            set
            {
                this.isEnabled = value;
                this.AverageDisplayViewModel.IsZoomExportEnabled = value;
                this.SweepsDisplayViewModel.IsLoadUnloadImageEnabled = value;
                this.AverageDisplayViewModel.IsLoadUnloadImageEnabled = value;

                this.OnChanged("IsEnabled");
            }
        }


        /// <summary>
        /// Gets the sweep count of selected array.
        /// </summary>
        /// <value>The sweep count of the selected array.</value>
        public int SweepCountOfSelectedArray
        {
            // Returns 0 whenever no counters exist, either before InitSweepCounter or after
            // RemoveSweepCounters, so bindings never index a null list. With counters present,
            // selectedArrayIndex must be below the list length or the indexer throws.
            get
            {
                if (this.sweepCounters == null || this.sweepCounters.Count <= 0)
                {
                    return 0;
                }

                return this.sweepCounters[this.selectedArrayIndex];
            }
        }

        
        /// <summary>
        /// Gets or sets shows the sweeps count in application
        /// </summary>
        public bool IsCountVisibleInApplication
        {
            get { return this.isCountVisibleInApplication; }

            set
            {
                this.isCountVisibleInApplication = value;
                // No change notification is raised here, so the view is not told when this changes
                // from code.
                this.sweeps.SetNotificationVisibility(value);
            }
        }


        /// <summary>
        /// Init empty trigger stream info info
        /// </summary>
        public void InitEmptyTriggerStreamInfo()
        {
            this.selectedArrayIndex = 0;
            this.OnChanged("SweepCountOfSelectedArray");

            // A fresh empty collection replaces the old one, so the view is rebound to it. The
            // selection field keeps its old value, and only a change notification is raised for
            // it.
            this.triggerStreamEntityInfos = new TriggerStreamEntityInfos();
            this.OnChanged("TriggerStreamEntityInfos");

            this.OnChanged("SelectedTriggerStreamEntityInfo");
        }


        /// <summary>
        /// Inits trigger stream info
        /// </summary>
        /// <param name="arrayIndex">The array index.</param>
        /// <param name="groupID">The group ID.</param>
        /// <param name="eventID">The event ID.</param>
        /// <param name="tsi">The Trigger Stream Info.</param>
        /// <param name="infoStream">The info stream.</param>
        /// <param name="deviceID">The device ID.</param>
        public void InitTriggerStreamInfo(
            int arrayIndex,
            int groupID,
            int eventID,
            TriggerStreamInfo tsi,
            InfoStreamEvent infoStream,
            DeviceID deviceID)
        {
            this.selectedArrayIndex = arrayIndex;
            this.OnChanged("SweepCountOfSelectedArray");

            TriggerStreamEntityInfos tsies = new TriggerStreamEntityInfos();
            if (tsi != null)
            {
                // MEA21 and MEA21 Lite devices add infos without a group ID. All other devices
                // pass groupID through.
                if (deviceID.IsMea21Device() || deviceID.IsMea21LiteDevice())
                {
                    tsies.AddInfo(tsi, infoStream);
                }
                else
                {
                    tsies.AddInfo(tsi, infoStream, groupID);
                }
            }

            this.triggerStreamEntityInfos = tsies;
            this.OnChanged("TriggerStreamEntityInfos");
            
            // Clears only the backing field, so SetTriggerEventInfo on the sweeps is not called
            // here. The selection is published to the view alone.
            if (tsi == null)
            {
                this.selectedTriggerStreamEntityInfo = null;
            }

            // When tsi is null, tsies stays empty and the selection stays null. Otherwise First
            // throws if no info carries eventID, so callers must pass an eventID present in the
            // stream.
            if (tsies.Infos.Any())
            {
                this.selectedTriggerStreamEntityInfo = tsies.Infos.First(e => e.InfoEvent.ID == eventID);
            }

            this.OnChanged("SelectedTriggerStreamEntityInfo");
        }
        
        
        /// <summary>
        /// Increments the sweep counter.
        /// </summary>
        /// <param name="id">The id.</param>
        public void IncrementSweepCounter(int id)
        {
            // The counters must already exist (InitSweepCounter) and id must be inside their
            // range, or this throws. A change is raised only for the selected array, since that is
            // the only count shown.
            this.sweepCounters[id] = this.sweepCounters[id] + 1;
            if (id == this.selectedArrayIndex)
            {
                this.OnChanged("SweepCountOfSelectedArray");
            }
        }
        
        
        /// <summary>
        /// Inits the sweep counter.
        /// </summary>
        /// <param name="maximalNumberOfTriggerSetups">The maximal number of trigger setups.</param>
        /// <param name="selectedArrayIndex">Index of the selected array.</param>
        public void InitSweepCounter(int maximalNumberOfTriggerSetups, int selectedArrayIndex)
        {
            this.selectedArrayIndex = selectedArrayIndex;
            // Builds one zero counter per trigger setup. For example, 4 setups give [0, 0, 0, 0].
            // A count of 0 gives an empty list, and SweepCountOfSelectedArray then reports 0.
            this.sweepCounters = Enumerable.Repeat(0, maximalNumberOfTriggerSetups).ToList();
            this.OnChanged("SweepCountOfSelectedArray");
        }


        /// <summary>
        /// Gets count of trigger intervals for specified trigger.
        /// </summary>
        /// <param name="triggerIndex">Trigger number in trigger stream.</param>
        /// <returns>Number of already measured trigger intervals</returns>
        public int GetSweepCounter(int triggerIndex)
        {
            return this.sweepCounters[triggerIndex];
        }


        /// <summary>
        /// Updates the view model and GUI.
        /// </summary>
        /// <param name="preTrigger">The pre-trigger.</param>
        /// <param name="postTrigger">The post-trigger.</param>
        public void UpdatePreAndPostTrigger(long preTrigger, long postTrigger)
        {
            // Writes the backing fields directly, so the sweeps are not told again. This applies
            // values that already come from the sweeps side, and it avoids a loop back through
            // SetPreTrigger and SetPostTrigger.
            this.preTrigger = preTrigger;
            this.OnChanged("PreTrigger");

            this.postTrigger = postTrigger;
            this.OnChanged("PostTrigger");
        }


        /// <summary>
        /// Updates the view model and GUI.
        /// </summary>
        /// <param name="averageSettings">The average settings.</param>
        public void UpdateAverageSettings(AverageSettings averageSettings)
        {
            // Like UpdatePreAndPostTrigger, this bypasses the setters so SetAverageType and
            // SetNumberOfAverageWindows are not called again.
            this.averageType = averageSettings.AverageType;
            this.OnChanged("AverageType");

            this.numberOfAverageWindows = averageSettings.NumberOfAverageWindows;
            this.OnChanged("NumberOfAverageWindows");
        }


        /// <summary>
        ///  Removes all sweeps conuters.
        /// </summary>
        public void RemoveSweepCounters()
        {
            this.sweepCounters = null;
            this.OnChanged("SweepCountOfSelectedArray");
        }


        /// <summary>
        /// Resets the sweeps counters.
        /// </summary>
        public void ResetSweepCounters()
        {
            // Throws if the counters were removed or never initialized. The list length is kept
            // and only the values are zeroed.
            for (int i = 0; i < this.sweepCounters.Count; i++)
            {
                this.sweepCounters[i] = 0;
            }

            this.OnChanged("SweepCountOfSelectedArray");
        }


        /// <summary>
        /// Applies the new theme of the application.
        /// </summary>
        /// <param name="oldTheme">Old theme of application</param>
        /// <param name="newTheme">New theme of application</param>
        public void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            // The theme is stored for later SetLayout calls. Right now only the sweeps display
            // gets it, and the average display receives it at the next SetLayout.
            this.currentGuiTheme = newTheme;
            this.SweepsDisplayViewModel.CurrentTheme = newTheme;
        }
    }
}
