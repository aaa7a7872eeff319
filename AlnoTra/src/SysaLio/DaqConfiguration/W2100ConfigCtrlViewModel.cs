/*
 * Keeps the wireless headstage panel in step with the device. It scans for headstages, mirrors
 * branelorDataSource.W2100Settings into observable headstage items, and turns the user's choices
 * in SelectedHeadstageItems into device selection, layout settings and notifications on
 * dataAcquisition. A scan (HandleCmdScanHeadstages) rebuilds the available list, restores the
 * chosen items from the stored selection and then re-picks the headstage shown in detail. Each
 * change to SelectedHeadstageItems runs ManageAvailableHeadstageItemsIfRunning, which reselects
 * headstages on the device in single or multi headstage mode and rebuilds the layouts. The shared
 * _managingHeadstageSelection flag mutes that handler and the SelectedSelectedHeadstage setter
 * while the code fills the collections itself. Other public methods push quality, charge and
 * overview data into the items for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using GalteLio.InstrumentManagement;
using GalteLio.Layout;
using BranelorUserControls;
using WpfTools.MVVM;
using DataSource = JaldeVia.DataSource;
using MeaIdentifier = GalteLio.Layout.MeaIdentifier;
using W2100HeadstageChangedEventArgs = GalteLio.InstrumentManagement.W2100HeadstageChangedEventArgs;
using System.Collections.Concurrent;
using AlnoTra.SysaLio.W2100VideoSync;
using Path = System.Windows.Shapes.Path;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;
using Branelor.DataStream;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    /// <summary>
    /// Works through the inherited branelorDataSource, dataAcquisition and dataAcquisitionSettings.
    /// Several getters tolerate a null branelorDataSource, but most methods and setters dereference
    /// it without a check.
    /// </summary>
    internal class W2100ConfigCtrlViewModel : DaqViewModel
    {
        /// <summary>
        /// Event notification, triggered when User connects to a wireless headstage or disconnects from all wireless headstages / when application was initialized
        /// </summary>
        public event Action<bool> EvtWirelessHeadstageConnectionChanged;
        /// <summary>
        /// Event notification, triggered when user selects a different headstage
        /// </summary>
        public event Action<SelectedMeaEventArgs> EvtSelectedMeaChanged;

        /// <summary>
        /// Uses a null-conditional invoke, so it does nothing when no one is subscribed. Callers
        /// pass either IsWirelessHeadstageConnected or IsAtleastOneHeadstageSelected, depending on
        /// the path.
        /// </summary>
        protected virtual void OnEvtWirelessHeadstageConnectionChanged(bool connected)
        {
            EvtWirelessHeadstageConnectionChanged?.Invoke(connected);
        }

        /// <summary>
        /// Suffix appended to a product name to form an image file name; with the default product
        /// name the result is "W16Headstage.png".
        /// </summary>
        private const string DefaultHeadstagePngStr = "Headstage.png";
        /// <summary>
        /// Fallback product name that GetDefaultW2100PngFileName uses when the device is not a
        /// wireless device.
        /// </summary>
        private const string DefaultProductName = "W16";
        /// <summary>
        /// Stride of electrode indices per headstage in GetHeadstageChannelLayoutInfoList. The
        /// headstage at position 2 starts at electrode index 64, whatever its own channel count.
        /// </summary>
        private const int MaximumNumberOfChannelsPerHeadstage = 32;

        /// <summary>
        /// The headstages the user has chosen. Its CollectionChanged handler drives device
        /// selection, so additions the code makes itself are wrapped in
        /// _managingHeadstageSelection.
        /// </summary>
        private readonly ObservableCollection<WpaHeadstageItem> _selectedHeadstageItems = new ObservableCollection<WpaHeadstageItem>();

        private bool _isDataAcquisitionRunning;
        private bool _isDataAcquisitionConnected;
        private WpaHeadstageItems _availableWpaHeadstageItems;
        private WpaLedStateList _availableBlueLedStates;
        private WpaLedStateList _availableRedLedStates;
        /// <summary>
        /// Re-entrancy flag. While it is true, the SelectedSelectedHeadstage setter ignores
        /// assignments and ManageAvailableHeadstageItemsIfRunning returns at once, so bulk edits of
        /// the collections do not trigger device traffic for each item.
        /// </summary>
        private bool _managingHeadstageSelection;
        /// <summary>
        /// Number of named wait handles to create. It is 0 when no dataAcquisition exists, which
        /// leaves the handle array empty.
        /// </summary>
        private int _maxInstanceCount;
        /// <summary>
        /// One auto-reset named handle per instance index; Construct creates them.
        /// </summary>
        private EventWaitHandle[] _headstageSelectedWaitHandle;
        private WpaHeadstageItem _selectedSelectedHeadstage;
        /// <summary>
        /// Read once in Construct from the global environment; when true it lowers
        /// MinSuspendDuration from 5 to 1.
        /// </summary>
        private bool _testMode;
        /// <summary>
        /// Prefix for the wait handle names, with the index appended; handle 0 gets this text
        /// followed by "0".
        /// </summary>
        private const string WirelessHeadstageSelectedHandleBaseName = "MCSuiteExperimenterHeadstageSelectedWait";
        /// <summary>
        /// Event notification, triggered when the channel selection of a wireless headstage changes
        /// </summary>
        public event Action<EventArgs> EvtWirelessChannelSelectionChanged;

        /// <summary>
        /// Raised after a successful channel change on the device and, when the instrument window
        /// is open, after a headstage reselection.
        /// </summary>
        protected virtual void OnEvtWirelessChannelSelectionChanged()
        {
            EvtWirelessChannelSelectionChanged?.Invoke(EventArgs.Empty);
        }

        /// <summary>
        /// Event notification, triggered when active headstage in selected headstage wpf listbox column changes.
        /// </summary>
        public event Action<EventArgs> EvtWirelessSelectedSelectedSelectionChanged;
        /// <summary>
        /// Raised whenever the headstage shown in detail is set or recomputed, including when it
        /// becomes null.
        /// </summary>
        protected virtual void OnEvtWirelessSelectedSelectedSelectionChanged()
        {
            EvtWirelessSelectedSelectedSelectionChanged?.Invoke(EventArgs.Empty);
        }

        /// <summary>
        /// Bound to the scan action; Construct builds it with a can-execute check that always
        /// returns true.
        /// </summary>
        public ICommand CmdWpaScanHeadstages { get; set; }

        /// <summary>
        /// Maps to the suspend mode flag in W2100Settings. The setter also tells dataAcquisition
        /// that the combined experiment timer changed. The getter reports false without a data
        /// source, but the setter dereferences the data source directly.
        /// </summary>
        public bool IsTimerActivated
        {
            get { return branelorDataSource != null && branelorDataSource.W2100Settings.SuspendModeEnabled; }
            set
            {
                branelorDataSource.W2100Settings.SuspendModeEnabled = value;
                dataAcquisition.SendEvtExperimentTimerChanged(EnExperimentTimer.Combined, value);
            }
        }

        /// <summary>
        /// Turning the permission off also forces IsTimerActivated off, which writes the device
        /// setting and fires the timer event. Turning it on leaves the activation unchanged.
        /// </summary>
        public bool IsTimerAllowed
        {
            get { return dataAcquisitionSettings.IsTimerAllowed; }
            set
            {
                dataAcquisitionSettings.IsTimerAllowed = value;

                if (!value)
                {
                    IsTimerActivated = false;
                }
            }
        }

        /// <summary>
        /// Shown in minutes while the setting stores seconds. Setting 3 stores 180, and a stored
        /// 150 reads back as 2 because of integer division. Reads 1 when there is no data source.
        /// </summary>
        public int AcquisitionDuration
        {
            get { return (branelorDataSource == null) ? 1 : branelorDataSource.W2100Settings.SuspendModeAcqDuration / 60; }
            set { branelorDataSource.W2100Settings.SuspendModeAcqDuration = value * 60; }
        }

        /// <summary>
        /// Minimum suspend duration in minutes: 1 in test mode, otherwise 5. Nothing in this class
        /// clamps SuspendDuration to it.
        /// </summary>
        public int MinSuspendDuration
        {
            get { return _testMode ? 1 : 5; }
        }

        /// <summary>
        /// Uses the same minutes-to-seconds mapping as AcquisitionDuration, applied to the sleep
        /// duration. Reads 5 when there is no data source.
        /// </summary>
        public int SuspendDuration
        {
            get { return (branelorDataSource == null) ? 5 : branelorDataSource.W2100Settings.SuspendModeSleepDuration / 60; }
            set { branelorDataSource.W2100Settings.SuspendModeSleepDuration = value * 60; }
        }

        /// <summary>
        /// Upper limit on the number of chosen headstages in multi headstage mode.
        /// ManageAvailableHeadstageItemsIfRunning does nothing when the selection exceeds it.
        /// </summary>
        public int MaxTimeSlotNrForW2100MultiHeadstageMode
        {
            get { return branelorDataSource.MaxTimeSlotNrForW2100MultiHeadstageMode; }
        }

        /// <summary>
        /// While acquisition runs, the channel button panel is disabled. When acquisition stops,
        /// the panel is re-enabled whatever the headstage state. The change notification goes out
        /// before the video sync view model is updated.
        /// </summary>
        public override bool IsDataAcquisitionRunning
        {
            get { return _isDataAcquisitionRunning; }
            set
            {
                _isDataAcquisitionRunning = value;
                MultiwellButtonPanelViewModel.IsEnabled = !value;
                if (value && !IsWirelessHeadstageConnected)
                {
                    MultiwellButtonPanelViewModel.IsEnabled = false;
                }
                OnChanged("IsDataAcquisitionRunning");
                VideoSyncViewModel.IsDataAcquisitionRunning = value;
            }
        }

        /// <summary>
        /// This setter can only disable the button panel, when connected with no wireless
        /// headstage. Enabling it is left to the selection logic.
        /// </summary>
        public override bool IsDataAcquisitionConnected
        {
            get { return _isDataAcquisitionConnected; }
            set
            {
                _isDataAcquisitionConnected = value;
                if (value && !IsWirelessHeadstageConnected)
                {
                    MultiwellButtonPanelViewModel.IsEnabled = false;
                }

                OnChanged("IsDataAcquisitionConnected");
            }
        }

        /// <summary>
        /// Tests whether at least one headstage is available AND connected
        /// </summary>
        public bool IsWirelessHeadstageConnected
        {
            get
            {
                // Without a data source this reports true. With one, an empty available list gives
                // false before the device count is asked for. It reads the field directly, so the
                // list is not reset the way the AvailableWpaHeadstageItems getter resets it.
                return (branelorDataSource == null)
                    ? true
                    : (_availableWpaHeadstageItems.HsItems.Count == 0)
                        ? false
                        : (branelorDataSource.W2100Settings.GetNumberOfConnectedW2100Headstages()) > 0;
            }
        }

        public bool IsAtleastOneHeadstageSelected
        {
            get
            {
                // Follows the same three-way rule as IsWirelessHeadstageConnected but counts
                // selected rather than connected headstages.
                // ManageAvailableHeadstageItemsIfRunning passes it to the connection event at the
                // end.
                return (branelorDataSource == null)
                    ? true
                    : (_availableWpaHeadstageItems.HsItems.Count == 0)
                        ? false
                        : (branelorDataSource.W2100Settings.GetNumberOfSelectedW2100Headstages()) > 0;
            }
        }

        /// <summary>
        /// List of headstages available
        /// </summary>
        public WpaHeadstageItems AvailableWpaHeadstageItems
        {
            get
            {
                // Reading this has a side effect. With no data source, or no device ID, HsItems is
                // replaced by a new empty collection, so bindings see nothing. The
                // WpaHeadstageItems wrapper returned stays the same object.
                if (branelorDataSource == null)
                {
                    _availableWpaHeadstageItems.HsItems = new ObservableCollection<WpaHeadstageItem>();
                }
                else
                {
                    if (branelorDataSource.W2100Settings.DeviceID == null)
                    {
                        _availableWpaHeadstageItems.HsItems = new ObservableCollection<WpaHeadstageItem>();
                    }
                }

                return _availableWpaHeadstageItems;
            }
        }

        /// <summary>
        /// Clears the available list and rebuilds it with one item per entry in
        /// W2100Settings.Settings, wiring each item's LED and switch-off events back to the device.
        /// It then reports the selected count to dataAcquisition without notifying other instances.
        /// When nothing is selected, it makes every item's RF status colour transparent.
        /// </summary>
        private void RefreshAvailableWpaHeadstageItems()
        {
            var items = _availableWpaHeadstageItems.HsItems;
            items.Clear();
            foreach (KeyValuePair<string, WpaSetting> keyValuePair in branelorDataSource.W2100Settings.Settings)
            {
                // The device name comes from W2100Settings.DeviceID, so a device ID must exist
                // whenever Settings has entries. The channel count passed is the size of that
                // headstage's channel selection.
                var hs = new WpaHeadstageItem(
                    branelorDataSource.W2100Settings.DeviceID.DeviceName,
                    keyValuePair.Value.Label,
                    keyValuePair.Value.SerialNumber,
                    keyValuePair.Value.ChannelSelection.Count,
                    keyValuePair.Value.W2100TimeSlotNumber,
                    keyValuePair.Value.W16IsW14,
                    GetDefaultW2100PngFileName(DefaultProductName),
                    keyValuePair.Value.Connected,
                    keyValuePair.Value.W2100Selected,
                    keyValuePair.Value.BlueLedState,
                    keyValuePair.Value.RedLedState,
                    keyValuePair.Value.GetW2100HeadstageType(),
                    keyValuePair.Value.HasIMU,
                    keyValuePair.Value.HasOptoStimCurrentChannel);
                hs.EvtBlueLedStateChanged += HsOnEvtBlueLedStateChanged;
                hs.EvtRedLedStateChanged += HsOnEvtRedLedStateChanged;
                hs.EvtSwitchOff += HsOnEvtSwitchOff;
                items.Add(hs);
            }

            var selectedHeadstages = branelorDataSource.GetNumberOfSelectedW2100Headstages();
            dataAcquisition.HandleWpaHeadstagesChanged(selectedHeadstages, false);

            if (selectedHeadstages == 0)
            {
                foreach (WpaHeadstageItem selectedHeadstageItem in _availableWpaHeadstageItems.HsItems)
                {
                    selectedHeadstageItem.RfConnectionStatusColor = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Sends an LED change from a headstage item to the device at that headstage's time slot.
        /// The new state is stored in the settings only when the device reports success, so a
        /// failed write leaves the stored state as it was. The serial number must be a key in
        /// Settings.
        /// </summary>
        private void HsOnEvtBlueLedStateChanged(EventArgs obj)
        {
            var args = (WpaHeadstageItem.LedStateChangedEventArgs)obj;
            if (branelorDataSource != null)
            {
                if (branelorDataSource.SetW2100BlueLedState(
                    branelorDataSource.W2100Settings.Settings[args.serialNumber].W2100TimeSlotNumber,
                    args.ledState).IsOK())
                {
                    branelorDataSource.W2100Settings.Settings[args.serialNumber].BlueLedState = args.ledState;
                }
            }
        }

        /// <summary>
        /// Works like the blue LED handler but uses the red LED call and field; the stored state
        /// changes only on a successful device write.
        /// </summary>
        private void HsOnEvtRedLedStateChanged(EventArgs obj)
        {
            var args = (WpaHeadstageItem.LedStateChangedEventArgs)obj;
            if (branelorDataSource != null)
            {
                if (branelorDataSource.SetW2100RedLedState(
                    branelorDataSource.W2100Settings.Settings[args.serialNumber].W2100TimeSlotNumber,
                    args.ledState).IsOK())
                {
                    branelorDataSource.W2100Settings.Settings[args.serialNumber].RedLedState = args.ledState;
                }
            }
        }

        /// <summary>
        /// Switches off the headstage at its time slot. The IsOK value of the call is not acted on,
        /// and the data source is not null-checked here.
        /// </summary>
        private void HsOnEvtSwitchOff(EventArgs obj)
        {
            var args = (WpaHeadstageItem.SwitchOffEventArgs)obj;

            branelorDataSource.SetWpaHeadstageOff(
                branelorDataSource.W2100Settings.Settings[args.serialNumber].W2100TimeSlotNumber).IsOK();
        }

        /// <summary>
        /// if false -> only one headstage can be connected at a time
        /// if true -> multiple Headstages can be selected in parallel
        /// </summary>
        public bool IsMultiHeadstageMode
        {
            get
            {
                // The mode flag stored in W2100Settings, or false without a data source. It
                // decides which branch ManageAvailableHeadstageItemsIfRunning takes and how the
                // detail selection maps to array indices.
                return (branelorDataSource == null) ? false : branelorDataSource.W2100Settings.MultiHeadstageMode;
            }
        }

        /// <summary>
        /// Construct creates the list once, and its private setter is used only there.
        /// </summary>
        public WpaLedStateList AvailableBlueLedStates
        {
            get { return _availableBlueLedStates; }
            private set { _availableBlueLedStates = value; }
        }

        /// <summary>
        /// Depends only on whether a data source exists, not on the headstage itself. Its change
        /// notification is raised after a successful single-headstage selection.
        /// </summary>
        public bool HasRedLed
        {
            get
            {
                if (branelorDataSource != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public WpaLedStateList AvailableRedLedStates
        {
            get { return _availableRedLedStates; }
        }

        public W2100ConfigCtrl W2100ConfigCtrl { get; set; }

        /// <summary>
        /// Pointer to the selected item, this is the visible detail in the right hand side of the screen
        /// setting the value will update the page
        /// </summary>
        public WpaHeadstageItem SelectedSelectedHeadstage
        {
            get { return _selectedSelectedHeadstage; }
            set
            {
                // While the code is rebuilding selections, an assignment is dropped entirely,
                // including its change notification.
                if (_managingHeadstageSelection)
                {
                    return;
                }

                // The field is stored first, so the events and layout calls below already see the
                // new headstage.
                _selectedSelectedHeadstage = value;

                if (value != null)
                {
                    // Position among the chosen headstages sorted by serial number, the same order
                    // GetHeadstageChannelLayoutInfoList uses, so idx matches that headstage's
                    // array index in the combined layout. With chosen serials "S3", "S1", "S2",
                    // picking "S3" gives 2. It is -1 when the item is not chosen.
                    int idx = SelectedHeadstageItems.OrderBy(s => s.SerialNumber).ToList().IndexOf(value);

                    OnEvtWirelessSelectedSelectedSelectionChanged();

                    if (IsMultiHeadstageMode)
                    {
                        // In multi mode, both layout settings take idx as their array index. The
                        // combined wireless layout is then rebuilt without selecting anything on
                        // the device, and electrode array idx is made the selected one.
                        if (idx != -1)
                        {
                            dataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex = idx;
                            dataAcquisitionSettings.GetRtFeedbackLayoutSettings()[0].SelectedArrayIndex = idx;

                            var headstageChannelLayoutInfoList = GetHeadstageChannelLayoutInfoList(false);

                            dataAcquisitionSettings.SelectedMeaID = new MeaIdentifier("Wireless", "Wireless");

                            dataAcquisition.SetSelectedW2100HeadstageLayoutMulti(headstageChannelLayoutInfoList,
                                _selectedSelectedHeadstage.SerialNumber, false, false);

                            dataAcquisition.SetSelectedElectrodeArray(idx, -1, false, true);
                        }
                    }
                    else if (idx != -1)
                    {
                        // In single mode, only that headstage's layout is applied, and only if it
                        // is among the chosen items.
                        dataAcquisition.SetSelectedW2100HeadstageLayoutSingle(_selectedSelectedHeadstage.SerialNumber,
                            false, false);
                    }

                    int numChannels = _selectedSelectedHeadstage.NumberOfElectrodeChannels;

                    // The layout choices are refilled only when the channel count changes, for
                    // example from a 16-channel to a 32-channel headstage. Headstages with equal
                    // counts keep the current list.
                    if (AvailableHeadstageLayouts.NumberOfElectrodeChannels != numChannels)
                    {
                        var availableMeaIDs = branelorDataSource.MeaConfiguration.GetAvailableMeaIDsForChannels(numChannels,
                            DataSourceMeaConfiguration.EnLayoutUsage.Daq);

                        ChangeAvailableHeadstageLayouts(availableMeaIDs, numChannels);
                    }

                    // SelectedHeadstageLayout is computed from the headstage shown, so it is
                    // announced again after every non-null choice.
                    OnChanged("SelectedHeadstageLayout");
                }

                OnChanged("SelectedSelectedHeadstage");
            }
        }

        /// <summary>
        /// Available layouts for the selected headstage
        /// </summary>
        public MeaGuiItems AvailableHeadstageLayouts { get; set; }

        /// <summary>
        /// Layout selected for the headstage currently shown
        /// </summary>
        public MeaGuiItem SelectedHeadstageLayout
        {
            get
            {
                if (_selectedSelectedHeadstage != null)
                {
                    // Looks up the layout ID stored for this serial number and returns the
                    // matching entry from the current choices.
                    MeaIdentifier meaIdentifier = dataAcquisitionSettings
                        .GetSelectedMeaIDForCurrentSelectedHeadstage(_selectedSelectedHeadstage.SerialNumber);

                    return AvailableHeadstageLayouts.FindMea(meaIdentifier.MeaID);
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // A null value leaves every setting unchanged and raises nothing.
                if (value == null) return;
                // The global selected ID is set before
                // SetSelectedMeaIDForCurrentSelectedHeadstage, which receives only the serial
                // number and channel count and no layout ID of its own.
                dataAcquisitionSettings.SelectedMeaID = new MeaIdentifier(value.MeaID.MeaID, value.MeaID.MeaName);

                // Requires a headstage to be shown, and its serial number must be a key in
                // Settings; the channel count comes from the device settings, not from the item.
                int wpaDefinedNrChannels = branelorDataSource.W2100Settings.Settings[_selectedSelectedHeadstage.SerialNumber].NumberOfChannels;
                dataAcquisitionSettings.SetSelectedMeaIDForCurrentSelectedHeadstage(
                    _selectedSelectedHeadstage.SerialNumber, wpaDefinedNrChannels);

                // Listeners receive the new layout ID before the device layout is applied below.
                OnEvtSelectedMeaChanged(new SelectedMeaEventArgs(value.MeaID));

                // Single mode applies only this headstage's layout and stops. Multi mode falls
                // through and rebuilds the combined layout.
                if (!IsMultiHeadstageMode)
                {
                    dataAcquisition.SetSelectedW2100HeadstageLayoutSingle(_selectedSelectedHeadstage.SerialNumber, false, true);
                    return;
                }

                //We are in WPA multi headstage mode here
                HeadstageChannelLayoutInfoList headstageChannelLayoutInfoList = GetHeadstageChannelLayoutInfoList(false);

                // Differs from the call in the SelectedSelectedHeadstage setter only in its last
                // argument, which is true here.
                dataAcquisition.SetSelectedW2100HeadstageLayoutMulti(headstageChannelLayoutInfoList,
                    _selectedSelectedHeadstage.SerialNumber, false, true);
            }
        }

        /// <summary>
        /// Replaces the layout choices with one entry per tuple, each tagged with numChannels. An
        /// empty tuple list leaves no choices.
        /// </summary>
        public void ChangeAvailableHeadstageLayouts(List<ValueTuple<string, string, string, int>> availableMeaIDs, int numChannels)
        {
            AvailableHeadstageLayouts.Clear();

            foreach (var layout in availableMeaIDs)
            {
                AvailableHeadstageLayouts.Add(layout, numChannels);
            }
        }

        public ObservableCollection<WpaHeadstageItem> SelectedHeadstageItems
        {
            get { return _selectedHeadstageItems; }
        }

        /// <summary>
        /// Video sync component
        /// </summary>
        public W2100VideoSyncConfigCtrlViewModel VideoSyncViewModel { get; set; }

        /// <summary>
        /// Starts with fresh settings and no dataAcquisition. Construct then creates no wait
        /// handles, leaves test mode off and gives the video sync view model instance index 0.
        /// </summary>
        public W2100ConfigCtrlViewModel()
        {
            dataAcquisitionSettings = new DataAcquisitionSettings();
            Construct();
        }

        /// <summary>
        /// Assigns dataAcquisitionSettings again before Construct, which reads VideoSyncSettings
        /// from it.
        /// </summary>
        public W2100ConfigCtrlViewModel(DataSource ds, DataAcquisition dataAcquisition,
            DataAcquisitionSettings dataAcquisitionSettings, MeaLayout meaLayout)
            : base(ds, dataAcquisition, dataAcquisitionSettings, meaLayout)
        {
            this.dataAcquisitionSettings = dataAcquisitionSettings;
            Construct();
        }

        /// <summary>
        /// Shared setup for both constructors. Attaching the collection handler here means every
        /// later change to SelectedHeadstageItems goes through
        /// ManageAvailableHeadstageItemsIfRunning.
        /// </summary>
        private void Construct()
        {
            AvailableBlueLedStates = new WpaLedStateList();
            _availableRedLedStates = new WpaLedStateList();

            CmdWpaScanHeadstages = new ActionCommand(HandleCmdScanHeadstages, CanHandleCmdScanHeadstages);
            _availableWpaHeadstageItems = new WpaHeadstageItems();

            InitMultiwellButtonPanelVM();

            _selectedHeadstageItems.CollectionChanged += _selectedHeadstageItems_CollectionChanged;

            // Without dataAcquisition, the count is 0 and test mode is off.
            _maxInstanceCount = dataAcquisition?.GlobalEnvironment.MaxInstanceCount ?? 0;
            _testMode = dataAcquisition?.GlobalEnvironment.TestMode ?? false;

            // Each handle is a system-wide named event, so other processes that create the same
            // name open the same event. A max instance count of 3 gives names ending in 0, 1 and
            // 2.
            _headstageSelectedWaitHandle = new EventWaitHandle[_maxInstanceCount];
            for (int i = 0; i < _maxInstanceCount; ++i)
            {
                string handleName = WirelessHeadstageSelectedHandleBaseName + i;
                _headstageSelectedWaitHandle[i] = new EventWaitHandle(false, EventResetMode.AutoReset, handleName);
            }

            // The video sync view model receives the current data source and the instance index,
            // or 0 when there is no dataAcquisition.
            VideoSyncViewModel = new W2100VideoSyncConfigCtrlViewModel(dataAcquisitionSettings.VideoSyncSettings, branelorDataSource, dataAcquisition?.GlobalEnvironment.InstanceIndex ?? 0);

            // SelectedSelectedHeadstage and RefreshSelectedSelectedHeadstage both use this, so it
            // must exist before any headstage is chosen.
            AvailableHeadstageLayouts = new MeaGuiItems();
        }

        /// <summary>
        /// For a wireless device, the device's product name is used; otherwise the given default
        /// is. The default input gives "W16Headstage.png".
        /// </summary>
        public string GetDefaultW2100PngFileName(string defaultProductName)
        {
            // The product name is read whenever settings exist, which requires branelorDataSource
            // and its DeviceID to be set at that point.
            if (dataAcquisitionSettings != null && branelorDataSource.DeviceID.IsWirelessDevice())
            {
                return branelorDataSource.DeviceID.ProductName + DefaultHeadstagePngStr;
            }

            return defaultProductName + DefaultHeadstagePngStr;
        }

        private bool CanHandleCmdScanHeadstages(object arg)
        {
            return true;
        }

        /// <summary>
        /// Entry point for the command. It is treated as a user scan, so failures are reported in a
        /// message box and the saved-layout snapshot step is skipped.
        /// </summary>
        public void HandleCmdScanHeadstages(object obj)
        {
            HandleCmdScanHeadstages(false, false);
        }

        /// <summary>
        /// Scans when the interface board is connected. Otherwise it clears all headstage settings,
        /// reports a failure and disables the channel panel. Either way the available list is
        /// rebuilt and the chosen items are restored from the stored selection. fromInitDevice
        /// suppresses the scan-failure message and empties the chosen list first. isDeserialized
        /// keeps the layouts loaded from a configuration. The scan or failure result is returned.
        /// </summary>
        public DeviceResult HandleCmdScanHeadstages(bool fromInitDevice, bool isDeserialized)
        {
            // The connection state is read once, and that value alone picks the branch.
            var savedIsDataAcquisitionConnecteded = IsDataAcquisitionConnected;

            DeviceResult res;
            if (savedIsDataAcquisitionConnecteded)
            {
                res = branelorDataSource.ScanForW2100Headstages();

                if (!res.IsOK() && !fromInitDevice)
                {
                    MessageBox.Show("Error scanning headstages: " + res.Message);
                }
            }
            else
            {
                // Clearing the settings makes the rebuild below produce an empty list. This
                // failure message is shown even on the init path.
                branelorDataSource.W2100Settings.Settings.Clear();
                res = DeviceResult.CreateFailResult("Interface board is not connected");
                MessageBox.Show("Error scanning headstages: " + res.Message);

                MultiwellButtonPanelViewModel.IsEnabled = false;

                OnChanged("IsWirelessHeadstageConnected");
                OnEvtWirelessHeadstageConnectionChanged(IsWirelessHeadstageConnected);
            }

            // Remembers the headstage shown so UpdateSelectedHeadstageItems can restore it once
            // the lists are rebuilt; it is null when none was shown.
            var serialNumerOfFirstSelectedSelectedHeadstage = _selectedSelectedHeadstage?.SerialNumber;
            // Muted while the available list is rebuilt, so any resulting
            // SelectedSelectedHeadstage assignment is ignored.
            _managingHeadstageSelection = true;
            RefreshAvailableWpaHeadstageItems();

            // Only the init path empties the chosen list. A user scan keeps the existing entries
            // before the stored selection is added back.
            if (fromInitDevice)
            {
                _selectedHeadstageItems.Clear();
            }
            _managingHeadstageSelection = false;
            OnChanged("AvailableWpaHeadstageItems");

            // Snapshot of the layouts loaded from a configuration, taken before
            // SetMeaLayoutsForHeadstages adds defaults, so saved layouts can be copied back per
            // serial number.
            if (isDeserialized && dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages != null)
            {
                dataAcquisitionSettings.SelectedMeaLayoutsForHeadstagesDeserialized =
                    dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.Copy();
            }

            UpdateSelectedHeadstageItems(
                serialNumerOfFirstSelectedSelectedHeadstage,
                isDeserialized);
            return res;
        }

        /// <summary>
        /// Adds the available items whose serial numbers are marked selected in the settings,
        /// applies the selection once, re-picks the remembered headstage if it is still chosen, and
        /// raises the connection notifications last.
        /// </summary>
        private void UpdateSelectedHeadstageItems(string firstSelectedSelectedHeadstageSerialNumber, bool isDeserialized)
        {
            //Uses the headstages read from the (saved) configuration to be reconnected NOT the ones which were electrically detected before
            var selectedHeadstageSeialNumbers = branelorDataSource.W2100Settings.GetSelectedW2100HeadstageSerialNumbers();

            // Every available serial number must have a layout entry before the selection logic
            // below indexes MeaLayoutInfos by serial number.
            SetMeaLayoutsForHeadstages(isDeserialized);

            // The guard stops each Add from triggering device selection; the single explicit call
            // after the loop handles the whole batch.
            _managingHeadstageSelection = true;
            foreach (var availableHeadstageItem in AvailableWpaHeadstageItems.HsItems)
            {
                foreach (var selectedHeadstageSerialNumber in selectedHeadstageSeialNumbers)
                {
                    if (selectedHeadstageSerialNumber == availableHeadstageItem.SerialNumber)
                    {
                        SelectedHeadstageItems.Add(availableHeadstageItem);
                    }
                }
            }
            _managingHeadstageSelection = false;

            // false means other instances are not notified and the 100 ms wait is skipped.
            ManageAvailableHeadstageItemsIfRunning(false);

            //set _selectedSelectedHeadstage (bottom right corner electrode map and all the corresponding layouts)

            foreach (var availableHeadstageItem in AvailableWpaHeadstageItems.HsItems)
            {
                foreach (var selectedHeadstageSerialNumber in selectedHeadstageSeialNumbers)
                {
                    // Matches only the remembered headstage. When it is gone or was null,
                    // SelectedSelectedHeadstage is not set here. The break leaves only the inner
                    // loop.
                    if (selectedHeadstageSerialNumber == availableHeadstageItem.SerialNumber &&
                        selectedHeadstageSerialNumber == firstSelectedSelectedHeadstageSerialNumber)
                    {
                        SelectedSelectedHeadstage = availableHeadstageItem;
                        break;
                    }
                }
            }

            // Announced after the selection so bindings read the updated device counts.
            OnChanged("IsWirelessHeadstageConnected");

            OnEvtWirelessHeadstageConnectionChanged(IsWirelessHeadstageConnected);
        }

        /// <summary>
        /// Gives each available headstage an entry in SelectedMeaLayoutsForHeadstages and keeps
        /// existing entries. A missing entry is copied from the deserialized snapshot when loading
        /// and the snapshot has that serial number; otherwise it is created from the default layout
        /// for its channel count. instanceIndex counts every available item, so the third item gets
        /// index 2 even if the first two already had entries.
        /// </summary>
        private void SetMeaLayoutsForHeadstages(bool isDeserialized)
        {
            int instanceIndex = 0;
            foreach (var wpaHeadstageItem in _availableWpaHeadstageItems.HsItems)
            {
                if (!dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.ContainsKey(
                    wpaHeadstageItem.SerialNumber))
                {
                    if (isDeserialized)
                    {
                        if (dataAcquisitionSettings.SelectedMeaLayoutsForHeadstagesDeserialized.MeaLayoutInfos
                            .ContainsKey(wpaHeadstageItem.SerialNumber))
                        {
                            dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[
                                    wpaHeadstageItem.SerialNumber] =
                                dataAcquisitionSettings.SelectedMeaLayoutsForHeadstagesDeserialized
                                    .MeaLayoutInfos[wpaHeadstageItem.SerialNumber]
                                    .Copy();
                        }
                        else
                        {
                            var defaultID =
                                GetDefaultLayoutIDPerNumberOfChannels(wpaHeadstageItem.NumberOfElectrodeChannels,
                                    wpaHeadstageItem.W16isW14);

                            // The default is set on the collection before AddDefault, which
                            // receives no layout ID itself.
                            dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.SetDefaultLayout(defaultID);
                            dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.AddDefault(
                                wpaHeadstageItem.SerialNumber,
                                instanceIndex, wpaHeadstageItem.NumberOfElectrodeChannels);
                        }
                    }
                    else
                    {
                        var defaultID =
                            GetDefaultLayoutIDPerNumberOfChannels(wpaHeadstageItem.NumberOfElectrodeChannels,
                                wpaHeadstageItem.W16isW14);
                        dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.SetDefaultLayout(defaultID);
                        dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.AddDefault(wpaHeadstageItem.SerialNumber,
                            instanceIndex, wpaHeadstageItem.NumberOfElectrodeChannels);
                    }
                }

                instanceIndex++;
            }
        }

        /// <summary>
        /// With keepSelection, it does nothing while the shown headstage is still chosen. Otherwise
        /// it shows the chosen headstage with the lowest serial number, or null, and refills the
        /// layout choices. The field is assigned directly, bypassing the setter, so no device
        /// layout call is made. Removing shown "S2" while "S3" and "S1" stay chosen shows "S1".
        /// </summary>
        private void RefreshSelectedSelectedHeadstage(bool keepSelection)
        {
            bool isStillSelected = false;
            if (keepSelection && _selectedSelectedHeadstage != null)
            {
                if (SelectedHeadstageItems.Any(s => s.SerialNumber == _selectedSelectedHeadstage.SerialNumber))
                {
                    isStillSelected = true;
                }
            }

            if (isStillSelected)
            {
                return;
            }

            _selectedSelectedHeadstage = SelectedHeadstageItems.Count > 0
                ? SelectedHeadstageItems.OrderBy(s => s.SerialNumber).First()
                : null;

            OnEvtWirelessSelectedSelectedSelectionChanged();

            // Cleared before the channel count check, so with no headstage shown the choices stay
            // empty.
            AvailableHeadstageLayouts.Clear();

            if (_selectedSelectedHeadstage != null)
            {
                int numChannels = _selectedSelectedHeadstage.NumberOfElectrodeChannels;

                if (AvailableHeadstageLayouts.NumberOfElectrodeChannels != numChannels)
                {
                    var availableMeaIDs = branelorDataSource.MeaConfiguration.GetAvailableMeaIDsForChannels(
                        numChannels,
                        DataSourceMeaConfiguration.EnLayoutUsage.Daq);

                    ChangeAvailableHeadstageLayouts(availableMeaIDs, numChannels);
                }
            }

            OnChanged("SelectedSelectedHeadstage");
        }

        /// <summary>
        /// Updates the device first. dataAcquisition is updated only when that succeeds, and
        /// StateChangeSucceeded then takes its result.
        /// </summary>
        protected override void HandleChannelSelection(ButtonChangedEventArgs args, int multiwellArrayIndex)
        {
            if (HandleMWChannelSelection(args).IsOK())
            {
                args.StateChangeSucceeded = dataAcquisition.UpdateChannelSelected(args.HardwareID,
                    args.ButtonState == ButtonPanelItem.EnMeaButtonState.Pressed);
            }
        }

        /// <summary>
        /// For multiple headstages mode ONLY!
        /// </summary>
        /// <param name="changedButtons"></param>
        protected override void HandleSelectionOfManyChannels(List<ButtonChangedEventArgs> changedButtons)
        {
            // Sends every change to the device even after one fails. dataAcquisition is updated
            // only when all of them succeed. Each failed change has already shown a message and
            // set StateChangeSucceeded to false.
            bool hasError = false;

            foreach (var args in changedButtons)
            {
                if (!HandleMWChannelSelection(args).IsOK())
                {
                    hasError = true;

                    continue;

                }
               
            }

            if (hasError) return;

            dataAcquisition.UpdateManyChannelsSelected(changedButtons);
        }

        /// <summary>
        /// Marks the channel in the settings, then sends that headstage's whole channel set to the
        /// device. On success, listeners are told. On failure, a message box appears and the button
        /// change is marked as failed, while the settings flag stays as set.
        /// </summary>
        private DeviceResult HandleMWChannelSelection(ButtonChangedEventArgs args)
        {
            branelorDataSource.SelectW2100Channel(args.SerialNumber, args.HardwareIDWithoutOffset,
                args.ButtonState == ButtonPanelItem.EnMeaButtonState.Pressed);

            DeviceResult res = branelorDataSource.SetW2100ChannelsForSelectedHeadstage(args.SerialNumber);

            if (res.IsOK())
            {
                OnEvtWirelessChannelSelectionChanged();
            }
            else
            {
                MessageBox.Show("Error changing selected channels");
                args.StateChangeSucceeded = false;
            }

            return res;
        }

        /// <summary>
        /// Both arrays are indexed by time slot, so they must be longer than the highest time slot
        /// of any selected headstage. Unselected items are reset to status 0, a transparent colour
        /// and no charge text.
        /// </summary>
        public void PaintButtonPanelBorder(Tuple<int, Color>[] statusColor, string[] chargeString)
        {
            foreach (WpaHeadstageItem selectedHeadstageItem in _availableWpaHeadstageItems.HsItems)
            {
                if (branelorDataSource.W2100Settings.GetSelectedW2100HeadstageSerialNumbers().Contains(selectedHeadstageItem.SerialNumber))
                {
                    var timeSlotNumber = branelorDataSource.W2100Settings.Settings[selectedHeadstageItem.SerialNumber].W2100TimeSlotNumber;
                    selectedHeadstageItem.RfConnectionStatus = statusColor[timeSlotNumber].Item1;
                    selectedHeadstageItem.ChargeString = chargeString[timeSlotNumber];
                    selectedHeadstageItem.RfConnectionStatusColor = new SolidColorBrush(statusColor[timeSlotNumber].Item2);
                }
                else
                {
                    selectedHeadstageItem.RfConnectionStatus = 0;
                    selectedHeadstageItem.RfConnectionStatusColor = new SolidColorBrush(Colors.Transparent);
                    selectedHeadstageItem.ChargeString = string.Empty;
                }
            }
        }

        /// <summary>
        /// Any add, remove or reset runs the selection logic and allows other instances to be
        /// notified.
        /// </summary>
        private void _selectedHeadstageItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ManageAvailableHeadstageItemsIfRunning(true);
        }

        public bool IsLayoutSelectionVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Applies the chosen headstages to the device and the layout settings. It returns early
        /// when muted, when nothing is chosen, when more are chosen than the mode allows (more than
        /// 1 in single mode), or while acquisition runs. In single mode, choosing a second
        /// headstage does nothing until one is removed. At the end it sends the sample rate and
        /// headstage events and reports the selected count.
        /// </summary>
        private void ManageAvailableHeadstageItemsIfRunning(bool notifyOtherInstances)
        {
            if (_managingHeadstageSelection)
            {
                return;
            }

            // An emptied list returns here, so the device keeps its previous selection.
            if (SelectedHeadstageItems.Count == 0)
            {
                return;
            }

            if (!branelorDataSource.W2100Settings.MultiHeadstageMode)
            {
                if (SelectedHeadstageItems.Count > 1)
                {
                    return;
                }
            }

            if (branelorDataSource.W2100Settings.MultiHeadstageMode)
            {
                if (SelectedHeadstageItems.Count > MaxTimeSlotNrForW2100MultiHeadstageMode)
                {
                    return;
                }
            }

            if (IsDataAcquisitionRunning)
            {
                return;
            }

            // This null test comes after the MultiHeadstageMode checks above, which already
            // dereference branelorDataSource, so it cannot guard them.
            if (branelorDataSource == null)
            {
                return;
            }

            try
            {
                // finally resets the cursor even if a device call throws; the RF timer restore
                // inside the try then does not run.
                Mouse.OverrideCursor = Cursors.Wait;

                // The RF timer is paused during reselection and restored to this state afterwards.
                bool wasRfTimerRunning = dataAcquisition.GetRfTimer();
                dataAcquisition.SetRfTimer(false);

                // Compared at the end so the sample rate event fires only when the new selection
                // changed the rate.
                decimal previousSampleRate = branelorDataSource.GetSampleRate();

                if (!IsMultiHeadstageMode)
                {
                    // Single mode starts from an empty device selection and selects the one chosen
                    // item at offset 0.
                    branelorDataSource.DeselectAllW2100Headstages();
                    if (branelorDataSource != null && SelectedHeadstageItems.Count == 1)
                    {                    
                        if (branelorDataSource.SelectW2100Headstage(SelectedHeadstageItems[0].SerialNumber, 0).IsOK())
                        {
                            OnChanged("HasRedLed");
                        }
                        else
                        {
                            // A failed selection is undone, so the count check below takes the
                            // else branch and disables the panel.
                            branelorDataSource.DeselectAllW2100Headstages();
                        }
                        if (branelorDataSource.W2100Settings.GetNumberOfSelectedW2100Headstages() > 0)
                        {
                            // Index 0 is the one selected headstage in single mode.
                            var wpaSetting = branelorDataSource.W2100Settings.GetSelectedW2100HeadstageSettings()[0];
                            //default to the same MEA as was used for the given headstage
                            MeaIdentifier id = dataAcquisitionSettings.GetSelectedMeaIDForCurrentSelectedHeadstage(wpaSetting.SerialNumber);

                            // An empty ID means no layout is stored yet for this serial number.
                            // The default depends on channel count, and the 14-plus-2 variant
                            // applies only to an opto headstage flagged W16IsW14.
                            if (id.MeaID == string.Empty)
                            {
                                id = GetDefaultLayoutIDPerNumberOfChannels(wpaSetting.ChannelSelection.Count,
                                    wpaSetting.GetW2100HeadstageType() == EnW2100StimulationType.Opto && wpaSetting.W16IsW14);
                            }

                            dataAcquisitionSettings.SelectedMeaID = new MeaIdentifier(id.MeaID, id.MeaName);
                            dataAcquisitionSettings.SetSelectedMeaIDForCurrentSelectedHeadstage(
                                wpaSetting.SerialNumber, wpaSetting.ChannelSelection.Count);

                            dataAcquisition.SetSelectedW2100HeadstageLayoutSingle(wpaSetting.SerialNumber, true, false);


                            // Leaves exactly one layout entry selected and sets its connector
                            // index to the time slot. The serial number must already be in
                            // MeaLayoutInfos, which SetMeaLayoutsForHeadstages ensures for
                            // available items.
                            foreach (var meaLayoutInfo in dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.Values)
                            {
                                meaLayoutInfo.Selected = false;
                            }

                            dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages
                                .MeaLayoutInfos[
                                    wpaSetting.SerialNumber].Selected = true;

                            dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages
                                .MeaLayoutInfos[
                                    wpaSetting.SerialNumber].HeadstageConnectorIndex = wpaSetting.W2100TimeSlotNumber;

                            // Sends the stored channel set of the newly selected headstage to the
                            // device.
                            branelorDataSource.SetW2100ChannelsForSelectedHeadstage(branelorDataSource.W2100Settings.GetSelectedW2100HeadstageSettings()[0].SerialNumber);

                            // Listeners hear about the channel change only while the instrument
                            // window is open.
                            if (dataAcquisition.Settings.IsInstrumentWindowOpen)
                            {
                                OnEvtWirelessChannelSelectionChanged();
                            }
                            
                            MultiwellButtonPanelViewModel.IsEnabled = true;  

                            var w2100StgInfos = branelorDataSource.W2100Settings.GetW2100StgInfos();

                            dataAcquisition.OnEvtW2100HeadstageChanged(new W2100HeadstageChangedEventArgs(w2100StgInfos));
                        }
                        else
                        {
                            // An empty info list tells listeners that no headstage is active.
                            MultiwellButtonPanelViewModel.IsEnabled = false;      

                            var w2100StgInfos = new List<W2100StgInfo>();                          

                            dataAcquisition.OnEvtW2100HeadstageChanged(new W2100HeadstageChangedEventArgs(w2100StgInfos));
                        }
                    }
                    else
                    {
                        MultiwellButtonPanelViewModel.IsEnabled = false;

                        var w2100StgInfos = new List<W2100StgInfo>();

                        dataAcquisition.OnEvtW2100HeadstageChanged(new W2100HeadstageChangedEventArgs(w2100StgInfos));
                    }

                    OnChanged("SetSelectedW2100Headstages");
                }
                else
                {
                    // Multi mode deselects all headstages, then
                    // GetHeadstageChannelLayoutInfoList(true) reselects each chosen headstage at
                    // its position.
                    branelorDataSource.DeselectAllW2100Headstages();

                    var isHeadstageSelected = false;
                    // If the headstage shown is still chosen, the array index follows its rank;
                    // otherwise the index goes back to 0.
                    if (_selectedSelectedHeadstage != null && SelectedHeadstageItems.Any(s => s.SerialNumber == _selectedSelectedHeadstage.SerialNumber))
                    {
                        isHeadstageSelected = true;
                    }
                    if (!isHeadstageSelected)
                    {
                        dataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex = 0;
                        dataAcquisitionSettings.GetRtFeedbackLayoutSettings()[0].SelectedArrayIndex = 0;
                    }
                    else
                    {

                        int indexOfSelectedSelected = -1;
                        // Sorted with the item type's own comparison, while the layout list is
                        // ordered by SerialNumber.
                        var selectedHeadstageItemsList = new List<WpaHeadstageItem>(SelectedHeadstageItems.ToList());
                        selectedHeadstageItemsList.Sort();
                        foreach (var item in selectedHeadstageItemsList.WithIndex())
                        {
                            if (item.Value.SerialNumber == _selectedSelectedHeadstage.SerialNumber)
                            {
                                indexOfSelectedSelected = item.Index;
                                break;
                            }
                        }

                        dataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex =
                            indexOfSelectedSelected;
                        dataAcquisitionSettings.GetRtFeedbackLayoutSettings()[0].SelectedArrayIndex =
                            indexOfSelectedSelected;
                    }

                    //We are in WPA multi headstage mode here
                    
                    HeadstageChannelLayoutInfoList headstageChannelLayoutInfo = GetHeadstageChannelLayoutInfoList(true);
                    
                    // The combined layout uses the identifier "Wireless" for both the ID and the
                    // name.
                    dataAcquisitionSettings.SelectedMeaID = new MeaIdentifier("Wireless", "Wireless");

                    // Passed no serial number, unlike the per-headstage calls in the setters.
                    dataAcquisition.SetSelectedW2100HeadstageLayoutMulti(
                        headstageChannelLayoutInfo, null, true, false);

                    foreach (var meaLayoutInfo in dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.Values)
                    {
                        meaLayoutInfo.Selected = false;
                    }

                    foreach (var headstageChannelLayoutInfoItem in headstageChannelLayoutInfo) 
                    {
                        dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages
                            .MeaLayoutInfos[
                                headstageChannelLayoutInfoItem.SerialNumber].Selected = true;

                        foreach (var hs in new ObservableCollection<WpaHeadstageItem>(SelectedHeadstageItems
                            .OrderBy(s => s.SerialNumber)))
                        {
                            if (branelorDataSource.W2100Settings.Settings.ContainsKey(hs.SerialNumber))
                            {
                                dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages
                                    .MeaLayoutInfos[
                                        headstageChannelLayoutInfoItem.SerialNumber].HeadstageConnectorIndex =
                                            hs.HeadstageConnectorIndex;
                            }
                        }
                    }

                    if (dataAcquisition.Settings.IsInstrumentWindowOpen)
                    {
                        OnEvtWirelessChannelSelectionChanged();
                    }

                    // The panel is enabled only when the device reports at least one selected
                    // headstage.
                    MultiwellButtonPanelViewModel.IsEnabled = branelorDataSource.W2100Settings.GetNumberOfSelectedW2100Headstages() > 0;                
                }

                // Runs in both modes, after the device selection.
                VideoSyncViewModel.EnableVideoSynchronization = dataAcquisitionSettings.VideoSyncSettings.IsEnabled;

                // Restored before the notifications, so listeners see the RF timer in its earlier
                // state.
                dataAcquisition.SetRfTimer(wasRfTimerRunning);
                OnChanged("SetSelectedW2100Headstages");

                // Syncs every available item's selected flag to the device settings; each serial
                // number must be a key in Settings.
                foreach (WpaHeadstageItem item in AvailableWpaHeadstageItems.HsItems)
                {
                    item.Selected = branelorDataSource.W2100Settings.Settings[item.SerialNumber].W2100Selected;
                }

                // The event carries the electrode sample rate and tick length read after
                // reselection.
                if (previousSampleRate != branelorDataSource.GetSampleRate())
                {
                    var args = new SampleRateChangedEventArgs(branelorDataSource.Property.SampleRateElectrodes, branelorDataSource.Property.TickInMicroSec);                   

                    dataAcquisition.OnEvtSampleRateChanged(args);
                }

                // Sent in both modes, so in single mode listeners also receive this second
                // headstage event.
                var w2100InfosFromSettings = branelorDataSource.W2100Settings.GetW2100StgInfos();

                dataAcquisition.OnEvtW2100HeadstageChanged(new W2100HeadstageChangedEventArgs(w2100InfosFromSettings));

                //selection in one ExpHost instance might be too fast to match architecture of other instances
                if (notifyOtherInstances)
                    Thread.Sleep(100);

                // Keeps the headstage shown if it is still chosen; otherwise it falls back to the
                // lowest serial number.
                RefreshSelectedSelectedHeadstage(true);

                OnChanged("SelectedHeadstageLayout");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            //return selected headstages through event handler
            var res = branelorDataSource.GetNumberOfSelectedW2100Headstages();

            dataAcquisition.HandleWpaHeadstagesChanged(res, notifyOtherInstances);

            // Reports whether anything is selected, not whether anything is connected.
            OnEvtWirelessHeadstageConnectionChanged(IsAtleastOneHeadstageSelected);
        }

        /// <summary>
        /// Asks the MEA configuration for the default layout for that channel count; callers pass
        /// W16isW14 as is14Plus2.
        /// </summary>
        private MeaIdentifier GetDefaultLayoutIDPerNumberOfChannels(int numChannels, bool is14Plus2)
        {
            var layout = branelorDataSource.MeaConfiguration.GetDefaultLayoutForChannels(numChannels, is14Plus2);
            var layoutId = new MeaIdentifier(layout.MeaID, layout.MeaName);
            return layoutId;
        }

        /// <summary>
        /// Builds one layout entry per chosen headstage that still has settings, in serial number
        /// order. offset counts these entries, and electrode indices start at offset × 32. Two
        /// chosen 16-channel headstages give indices 0–15 and 32–47. With doSelect, each headstage
        /// is also selected on the device at its offset. Items without settings are skipped and
        /// advance neither counter.
        /// </summary>
        private HeadstageChannelLayoutInfoList GetHeadstageChannelLayoutInfoList(bool doSelect)
        {
            var offset = 0;
            HeadstageChannelLayoutInfoList headstageChannelLayoutInfoList = new HeadstageChannelLayoutInfoList();

            var headstageItems = new ObservableCollection<WpaHeadstageItem>(SelectedHeadstageItems.OrderBy(s => s.SerialNumber));

            int instanceIndex = 0;
            foreach (var selectedHeadstageItem in headstageItems)
            {
                if (branelorDataSource.W2100Settings.Settings.ContainsKey(selectedHeadstageItem.SerialNumber))
                {
                    var numChannels = branelorDataSource.W2100Settings.Settings[selectedHeadstageItem.SerialNumber].NumberOfChannels;

                    HeadstageChannelLayoutInfo headstageChannelLayoutInfo =
                        new HeadstageChannelLayoutInfo(selectedHeadstageItem.SerialNumber, numChannels, offset);

                    var startIndex = instanceIndex * MaximumNumberOfChannelsPerHeadstage;

                    //Need this in case opto stimulation Headstage was requested. Then electrodeIndices are continuous and the opto headstage returns electrode indices upto 16
                    for (var i = 0; i < numChannels; i++)
                    {
                        var electrodeInfo = new HeadstageElectrodeInfo(startIndex + i, offset, MeaElectrode.EnElectrodeType.VipTiming);
                        // For a 16-channel opto headstage flagged W16IsW14, channels 1 and 15 are
                        // marked as stimulation; every other electrode keeps the VipTiming type.
                        if (numChannels == 16 &&
                            branelorDataSource.W2100Settings.Settings[selectedHeadstageItem.SerialNumber].GetW2100HeadstageType() == EnW2100StimulationType.Opto &&
                            branelorDataSource.W2100Settings.Settings[selectedHeadstageItem.SerialNumber].W16IsW14)
                        {
                            if (i == 1 || i == 15)
                            {
                                electrodeInfo = new HeadstageElectrodeInfo(startIndex + i, offset,
                                    MeaElectrode.EnElectrodeType.Stimulation);
                            }
                        }

                        headstageChannelLayoutInfo.HeadstageElectrodeInfos.Add(electrodeInfo);
                    }

                    // Added after all its electrodes, so the list holds complete entries in serial
                    // number order.
                    headstageChannelLayoutInfoList.AddHeadstageChannelLayoutInfo(headstageChannelLayoutInfo);

                    if (doSelect)
                    {
                        branelorDataSource.SelectW2100Headstage(selectedHeadstageItem.SerialNumber, offset);
                    }

                    offset++;

                    instanceIndex++;
                }
            }

            return headstageChannelLayoutInfoList;
        }

        /// <summary>
        /// Shows the ratio at the headstage's time slot as a percentage, in dark orange for the
        /// final ratio and white otherwise; 0.8731 becomes "87.31%". A selected item whose time
        /// slot is beyond the list keeps its old text. Null ratios or an unselected item clear the
        /// text.
        /// </summary>
        public void PaintButtonPanelLabel(List<double> ratios, bool finalRatio)
        {
            foreach (var wpaHeadstageItem in _availableWpaHeadstageItems.HsItems)
            {
                if (branelorDataSource.W2100Settings.GetSelectedW2100HeadstageSerialNumbers().Contains(wpaHeadstageItem.SerialNumber)
                    && ratios != null)
                {
                    var timeSlotNumber = branelorDataSource.W2100Settings.Settings[wpaHeadstageItem.SerialNumber].W2100TimeSlotNumber;

                    if (ratios.Count > timeSlotNumber)
                    {
                        wpaHeadstageItem.QualityString = ratios[timeSlotNumber].ToString("0.00%");
                        wpaHeadstageItem.QualityLabelBrush = finalRatio ? Brushes.DarkOrange : Brushes.White;
                    }
                }
                else
                {
                    wpaHeadstageItem.QualityString = string.Empty;
                }
            }
        }

        protected void OnEvtSelectedMeaChanged(SelectedMeaEventArgs obj)
        {
            // Raised by the SelectedHeadstageLayout setter with the newly chosen layout ID.
            EvtSelectedMeaChanged?.Invoke(obj);
        }

        /// <summary>
        /// Takes the selection of the headstages again, e.g. after another instance changed it.
        /// </summary>
        public void RestoreHeadstage()
        {
            // Keeps the headstage shown when it is still chosen; otherwise it falls back to the
            // lowest serial number and refills the layout choices.
            RefreshSelectedSelectedHeadstage(true);
        }

        /// <summary>
        /// The newest data of the headstages' overview: the analog thresholds, the sidebands of
        /// the stimulator channels, the auxiliary thresholds and the stimulation (quality) data.
        /// </summary>
        public RawDataPacket<int> ThresholdOverview { get; private set; }

        public RawDataPacket<int> Channel1StimulatorSideBandOverview { get; private set; }

        public RawDataPacket<int> Channel2StimulatorSideBandOverview { get; private set; }

        public RawDataPacket<int> ThresholdAux { get; private set; }

        public RawDataPacket<uint> StimulationOverview { get; private set; }

        /// <summary>
        /// Keeps only the newest packet and raises its change notification; the other Add methods
        /// work the same way for their own property.
        /// </summary>
        public void AddThresholdOverview(RawDataPacket<int> packet)
        {
            ThresholdOverview = packet;
            OnChanged(nameof(ThresholdOverview));
        }

        public void AddChannel1StimulatorSideBandOverview(RawDataPacket<int> packet)
        {
            Channel1StimulatorSideBandOverview = packet;
            OnChanged(nameof(Channel1StimulatorSideBandOverview));
        }

        public void AddChannel2StimulatorSideBandOverview(RawDataPacket<int> packet)
        {
            Channel2StimulatorSideBandOverview = packet;
            OnChanged(nameof(Channel2StimulatorSideBandOverview));
        }

        public void AddThresholdAux(RawDataPacket<int> packet)
        {
            ThresholdAux = packet;
            OnChanged(nameof(ThresholdAux));
        }

        public void AddStimulationOverview(RawDataPacket<uint> packet)
        {
            StimulationOverview = packet;
            OnChanged(nameof(StimulationOverview));
        }
    }
}
