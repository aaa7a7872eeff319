/*
 * Drives the wireless headstage setup for a WPF view: it lists the headstages found by a scan of
 * the data source, tracks the selected one, and sets its RF output power, blue and red LED states
 * and channel selection. Most writes go to the device through the data source first and are copied
 * into WpaSettings only when the device call succeeds. _selectedIndex links the selection to both
 * WpaSettings and the HsItems list, which is built in the same order. Channel clicks from the
 * multiwell button panel reach the device before the acquisition is updated. The panel is switched
 * on and off as the selection, scan results and acquisition state change.
 */
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using BranelorUserControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools;
using WpfTools.MVVM;
using static JaldeVia.DataSource;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    public class WpaConfigCtrlViewModel : DaqViewModel
    {
        #region Events

        public event Action<bool> EvtWirelessHeadstageConnectionChanged;
        protected virtual void OnEvtWirelessHeadstageConnectionChanged(bool connected)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var hdl = EvtWirelessHeadstageConnectionChanged;
            hdl?.Invoke(connected);
        }
        
        public event Action<System.EventArgs> EvtWirelessChannelSelectionChanged;
        protected virtual void OnEvtWirelessChannelSelectionChanged()
        {
            var hdl = EvtWirelessChannelSelectionChanged;
            hdl?.Invoke(System.EventArgs.Empty);
        }
        #endregion Events

        #region Commands

        #region CmdWpaScanHeadstages
        public ICommand CmdWpaScanHeadstages { get; set; }
        #endregion CmdWpaScanHeadstages

        #region CmdWpaSwitchOff
        public ICommand CmdWpaSwitchOff { get; set; }
        #endregion CmdWpaSwitchOff

        #endregion Commands

        #region Properties
        private bool _isDataAcquisitionRunning;
        public override bool IsDataAcquisitionRunning
        {
            get
            {
                return _isDataAcquisitionRunning;
            }
            set
            {
                _isDataAcquisitionRunning = value;
                // The channel panel is locked while acquisition runs and unlocked when it stops;
                // the check below keeps it locked when running without a connected headstage.
                MultiwellButtonPanelViewModel.IsEnabled = !value;
                if ((_isDataAcquisitionRunning) && (!IsWirelessHeadstageConnected))
                {
                    MultiwellButtonPanelViewModel.IsEnabled = false;
                }

                OnChanged(nameof(IsDataAcquisitionRunning));
            }
        }
        private bool _isDataAcquisitionConnected;
        public override bool IsDataAcquisitionConnected
        {
            get
            {
                return _isDataAcquisitionConnected;
            }
            set
            {
                _isDataAcquisitionConnected = value;
                // Here a connection only ever disables the panel; enabling is left to the scan,
                // the selection and the running flag.
                if ((_isDataAcquisitionConnected) && (!IsWirelessHeadstageConnected))
                {
                    MultiwellButtonPanelViewModel.IsEnabled = false;
                }

                OnChanged(nameof(IsDataAcquisitionConnected));
            }
        }

        /// <summary>
        /// Counts as connected unless a disconnect is shown: no data source, no selection or an
        /// index past the list give true, an empty list gives false, and otherwise the selected
        /// item's Connected flag decides. Example: three items, _selectedIndex 1 and item 1 not
        /// connected give false; _selectedIndex 5 gives true.
        /// </summary>
        public bool IsWirelessHeadstageConnected
        {
            get
            {
                    if (branelorDataSource == null)
                        return true;

                    if (_availableWpaHeadstageItems.HsItems.Count == 0)
                        return false;
                    if (_selectedIndex == -1)
                        return true;

                    if (_availableWpaHeadstageItems.HsItemCount > _selectedIndex)
                    {
                        if( _availableWpaHeadstageItems.HsItems[_selectedIndex].Connected)
                            return true;
                       return false;
                    }
                return true;
            }
        }


        private WpaHeadstageItems _availableWpaHeadstageItems;
        public WpaHeadstageItems AvailableWpaHeadstageItems
        {
            get
            {
                // The getter rewrites HsItems as a side effect, with dummy items when there is no
                // data source and empty items when the device has no ID; otherwise it returns the
                // list built by the last scan.
                if (branelorDataSource == null) _availableWpaHeadstageItems.HsItems = WpaHeadstageItems.GetDummyItems().HsItems;
                else if (branelorDataSource.WpaSettings.DeviceID == null) _availableWpaHeadstageItems.HsItems = WpaHeadstageItems.GetEmptyItems().HsItems;
                return _availableWpaHeadstageItems;
            }
            // Assignments are ignored; the list changes only through its HsItems.
            set
            {
            }
        }

        /// <summary>
        /// Rebuilds HsItems with one item per WpaSettings entry, in the same order, so a
        /// WpaSettings index is also an HsItems index. It needs a data source whose WpaSettings has
        /// a DeviceID. Each entry's Connected flag is passed twice, and every item starts with no
        /// stimulation type.
        /// </summary>
        private void CreateWpaHeadstageItems()
        {
            _availableWpaHeadstageItems.HsItems.Clear();

            foreach (var setting in branelorDataSource.WpaSettings.Settings)
            {
                var hsItem = new WpaHeadstageItem(branelorDataSource.WpaSettings.DeviceID.DeviceName, setting.Label,
                    setting.SerialNumber, setting.ChannelSelection.Count, setting.W2100TimeSlotNumber,
                    setting.W16IsW14, GetWpaIconFileName(dummyProduct), setting.Connected, setting.Connected,
                    setting.BlueLedState, setting.RedLedState, EnW2100StimulationType.None, setting.HasIMU, setting.HasOptoStimCurrentChannel);
                _availableWpaHeadstageItems.HsItems.Add(hsItem);
            }
            // The acquisition gets the connected headstage count after the list is rebuilt.
            dataAcquisition.HandleWpaHeadstagesChanged(branelorDataSource.WpaSettings.GetNumberofConnectedHeadstages(), false);

        }

        public void InitEmptyHeadstageItems()
        {
            _availableWpaHeadstageItems.HsItems = WpaHeadstageItems.GetEmptyItems().HsItems;
        }


        /// <summary>
        /// Index of the selected headstage in both WpaSettings and HsItems; -1 means none.
        /// </summary>
        private int _selectedIndex = -1;
        public WpaHeadstageItem SelectedWpaHeadstage
        {
            get
            {
                if (branelorDataSource == null)
                {
                    return new WpaHeadstageItem("test", "A", "1234", 0, 0, false, GetWpaIconFileName(dummyProduct), true, true, EnWpaLedState.Off, EnWpaLedState.On, EnW2100StimulationType.None, false, false);
                }
                if (branelorDataSource.DeviceID.IsWirelessDevice() == false)
                {
                    return null;
                }

                // Finds the item whose serial number matches the selected settings entry and that
                // is connected, or null if none does. Reading AvailableWpaHeadstageItems can
                // replace HsItems first.
                var selectedHs = branelorDataSource.WpaSettings.GetSelectedWpaHeadstageSettings();
                WpaHeadstageItem selectedItem = null;
                foreach (var item in AvailableWpaHeadstageItems.HsItems)
                {
                    if ((item.SerialNumber == selectedHs.SerialNumber) && (item.Connected))
                    {
                        selectedItem = item;
                        break;
                    }
                }

                return selectedItem;
            }
            set
            {
                // The selection is cleared up front, so every failure path leaves no headstage
                // selected.
                _selectedIndex = -1;

                if ((branelorDataSource != null) && (value != null))
                {
                    var handlingDone = branelorDataSource.SelectWpaHeadstage(value.SerialNumber);
                    if (handlingDone.IsOK())
                    {
                        // The index comes from the settings once the data source has accepted the
                        // serial number; power and LED properties are reported changed because
                        // they read the new selection.
                        _selectedIndex = branelorDataSource.WpaSettings.SelectedHeadstageIndex;
                        OnChanged(nameof(SelectedWpaRfPowerValue));
                        OnChanged(nameof(SelectedBlueLedState));
                        OnChanged(nameof(SelectedRedLedState));
                        OnChanged(nameof(HasRedLed));
                    }
                    else
                    {
                        _selectedIndex = -1;
                    }

                    if (_selectedIndex != -1)
                    {
                        WpaSetting stg = branelorDataSource.WpaSettings.GetSelectedWpaHeadstageSettings();
                        // Replays the headstage's stored channel flags into the data source, the
                        // acquisition, the layout settings of well 0 and the button panel, mapping
                        // hardware ID i to its electrode. Example: flags [true, false] select
                        // channel 0 and clear channel 1 everywhere.
                        for (int i = 0; i < stg.ChannelSelection.Count; i++)
                        {
                            branelorDataSource.SelectWpaChannel(i, stg.ChannelSelection[i]);
                            dataAcquisition.UpdateChannelSelected(i,stg.ChannelSelection[i]);

                            dataAcquisitionSettings.MultiwellLayoutSettings.SetMeaButtonState(0, i, stg.ChannelSelection[i] ? ButtonPanelItem.EnMeaButtonState.Selected : ButtonPanelItem.EnMeaButtonState.NotSelected);
                            MeaElectrode refElectrode = MeaLayout.GetElectrodeFromHardwareID(i);
                            MultiwellButtonPanelViewModel.SetButtonSelected(refElectrode,
                                stg.ChannelSelection[i] ? ButtonPanelItem.EnMeaButtonState.Selected : ButtonPanelItem.EnMeaButtonState.NotSelected);
                        }

                        // The staged channels reach the device in a single apply after the loop.
                        branelorDataSource.ApplyWpaSelectedChannels();
                        MultiwellButtonPanelViewModel.IsEnabled = true;
                    }
                    else
                    {
                        MultiwellButtonPanelViewModel.IsEnabled = false;
                    }
                }
                else
                {
                    _selectedIndex = -1;
                    MultiwellButtonPanelViewModel.IsEnabled = false;
                }

                OnChanged(nameof(SelectedWpaHeadstage));
            }
        }


        private WpaRfOutputPowerList _availableWpaRfOutputPowerValues;
        public WpaRfOutputPowerList AvailableWpaRfOutputPowerValues
        {
            get { return _availableWpaRfOutputPowerValues; }
        }

        public int SignalStrengthValue
        {
            // Reads through the property getter, so without a wireless device this reports the
            // value of Zero.
            get { return SelectedWpaRfPowerValue.OutputPowerValue; }
        }

        /// <summary>
        /// Last RF power read from the settings; the click cycle steps from this value. The
        /// SelectedWpaRfPowerValue getter refreshes it, and so does a scan that finds a connected
        /// headstage.
        /// </summary>
        private EnWpaRfOutputPower _selectedRfPower;
        public WpaOutputPowerInfo SelectedWpaRfPowerValue
        {
            get
            {
                if (branelorDataSource == null)
                {
                    _selectedRfPower = EnWpaRfOutputPower.Zero;
                    return new WpaOutputPowerInfo(EnWpaRfOutputPower.Zero);
                }

                if (branelorDataSource.DeviceID.IsWirelessDevice() == false)
                {
                    _selectedRfPower = EnWpaRfOutputPower.Zero;
                    return new WpaOutputPowerInfo(EnWpaRfOutputPower.Zero);
                }

                // Reading the power also refreshes the cached value.
                _selectedRfPower = branelorDataSource.WpaSettings.GetRfOutputPower();
                
                // Falls back to Zero when the device power is not in the list.
                WpaOutputPowerInfo outputPi = new WpaOutputPowerInfo(EnWpaRfOutputPower.Zero);
                foreach (WpaOutputPowerInfo opi in _availableWpaRfOutputPowerValues.PowerValues)
                {
                    if (opi.OutputPower == _selectedRfPower)
                    {
                        outputPi = opi;
                        break;
                    }
                }

                return outputPi;
            }

            set
            {
                if (branelorDataSource != null)
                {
                    // The setting is stored only if the device accepted the power, and
                    // SignalStrengthValue is reported changed either way; the cached value waits
                    // for the getter to refresh it.
                    if (branelorDataSource.SetWpaRfPower(value.OutputPower).IsOK())
                    {
                        branelorDataSource.WpaSettings.SetSelectedRfOutputPower(value.OutputPower);
                    }
                    OnChanged(nameof(SignalStrengthValue));
                }
            }
        }

        private WpaLedStateList _wpaBlueLedStates;
        public WpaLedStateList AvailableBlueLedStates => _wpaBlueLedStates;

        public WpaLedStateInfo SelectedBlueLedState
        {
            get
            {
                if (branelorDataSource == null)
                {
                    return new WpaLedStateInfo(EnWpaLedState.Off);
                }

                // Maps the stored blue LED state to its list entry, falling back to Off if no
                // entry matches.
                EnWpaLedState index = branelorDataSource.WpaSettings.GetBlueLedState();
                WpaLedStateInfo ledStateInfo = new WpaLedStateInfo(EnWpaLedState.Off);
                foreach (WpaLedStateInfo lsi in _wpaBlueLedStates.WpaLedStateInfos)
                {
                    if (lsi.WpaLedState == index)
                    {
                        ledStateInfo = lsi;
                        break;
                    }
                }

                return ledStateInfo;
            }
            set
            {
                if (branelorDataSource != null)
                {
                    // Headstage 0 is addressed, and the stored state changes only when the device
                    // call succeeds.
                    var handlingDone = branelorDataSource.SetWpaBlueLedState(0, value.WpaLedState);
                    if (handlingDone.IsOK())
                        branelorDataSource.WpaSettings.SetSelectedBlueLedState(value.WpaLedState);
                }
            }
        }
        /// <summary>
        /// False when there is no data source.
        /// </summary>
        public bool HasRedLed => branelorDataSource != null && branelorDataSource.HeadStageHasRedLed();

        private WpaLedStateList _wpaRedLedStates;
        public WpaLedStateList AvailableRedLedStates => _wpaRedLedStates;

        public WpaLedStateInfo SelectedRedLedState
        {
            get
            {
                if (branelorDataSource == null)
                {
                    return new WpaLedStateInfo(EnWpaLedState.Off);
                }

                // Same lookup as for the blue LED, using the red state list.
                EnWpaLedState index = branelorDataSource.WpaSettings.GetRedLedState();
                WpaLedStateInfo ledStateInfo = new WpaLedStateInfo(EnWpaLedState.Off);
                foreach (WpaLedStateInfo lsi in _wpaRedLedStates.WpaLedStateInfos)
                {
                    if (lsi.WpaLedState == index)
                    {
                        ledStateInfo = lsi;
                        break;
                    }
                }

                return ledStateInfo;
            }
            set
            {
                if (branelorDataSource != null)
                {
                    var handlingDone = branelorDataSource.SetWpaRedLedState(0, value.WpaLedState);
                    if (handlingDone.IsOK())
                        branelorDataSource.WpaSettings.SetSelectedRedLedState(value.WpaLedState);
                }
            }
        }

        #endregion Properties

        #region Construction

        /// <summary>
        /// The parameterless constructor passes nothing to the base; both constructors share
        /// Initialize.
        /// </summary>
        public WpaConfigCtrlViewModel()
        {
            Initialize();
        }

        public WpaConfigCtrlViewModel(DataSource ds, DataAcquisition dataAcquisition,
                                    DataAcquisitionSettings dataAcquisitionSettings, MeaLayout meaLayout)
            : base(ds, dataAcquisition, dataAcquisitionSettings, meaLayout)
        {
           Initialize();
        }

        private void Initialize()
        {
            _availableWpaRfOutputPowerValues = new WpaRfOutputPowerList();
            _wpaBlueLedStates = new WpaLedStateList();
            _wpaRedLedStates = new WpaLedStateList();

            // Both commands can always execute; their handlers make their own checks.
            CmdWpaScanHeadstages = new ActionCommand(OnWpaScanHeadstagesExecuted, OnWpaScanHeadstagesExecuted_CanExecute);
            CmdWpaSwitchOff = new ActionCommand(OnWpaSwitchOffExecuted, OnWpaSwitchOffExecuted_CanExecute);
            _availableWpaHeadstageItems = new WpaHeadstageItems();

            InitMultiwellButtonPanelVM();
        }
        #endregion Construction

        /// <summary>
        /// Product name used for sample items and as the fallback for icon names.
        /// </summary>
        private const string dummyProduct = "W4";


        /// <summary>
        /// Adds "Headstage.png" to a product name: the device's own product if it is wireless,
        /// otherwise the given default. Example: default W4 without acquisition settings gives
        /// W4Headstage.png.
        /// </summary>
        public string GetWpaIconFileName(string defaultProductName)
        {
            if (dataAcquisitionSettings == null)
            {
                return defaultProductName + "Headstage.png";
            }

            if (branelorDataSource.DeviceID.IsWirelessDevice())
            {
                return branelorDataSource.DeviceID.ProductName + "Headstage.png";
            }

            return defaultProductName + "Headstage.png";
        }


        #region execute methods

        private bool OnWpaSwitchOffExecuted_CanExecute(object arg)
        {
            return true;
        }

        private void OnWpaSwitchOffExecuted(object obj)
        {
            // Does nothing without a selection; otherwise it needs a connected device and a
            // connected headstage, shows an error and stops if either is missing, then switches
            // off headstage 0.
            if (_selectedIndex != -1)
            {
                if (IsDataAcquisitionConnected == false)
                {
                    StandardMessageBoxes.DisplayStandardErrorMessage("Device is not connected");
                    return;
                }

                if (IsWirelessHeadstageConnected == false)
                {
                    StandardMessageBoxes.DisplayStandardErrorMessage("Headstage is not connected");
                    return;
                }

                branelorDataSource.SetWpaHeadstageOff(0);
            }

        }

        private bool OnWpaScanHeadstagesExecuted_CanExecute(object arg)
        {
            return true;
        }

        public void OnWpaScanHeadstagesExecuted(object obj)
        {
            DeviceResult result;

            if (IsDataAcquisitionConnected)
            {
                // A failed scan is reported, but the list is still rebuilt from whatever
                // WpaSettings now holds.
                result = branelorDataSource.ScanForWpaHeadstages();
                if (result.IsOK() == false)
                {
                    MessageBox.Show("Error scanning headstages: " + result.Message);
                }

                CreateWpaHeadstageItems();

                OnChanged(nameof(AvailableWpaHeadstageItems));

                // The first connected headstage is chosen through the property setter, which
                // replays its channels and enables the panel; the index is checked against the
                // rebuilt list.
                int connectedHeadstageIndex = _availableWpaHeadstageItems.GetFirstConnectedHeadstageIndex();
                if ((connectedHeadstageIndex != -1) && (_availableWpaHeadstageItems.HsItemCount > connectedHeadstageIndex))
                {
                    SelectedWpaHeadstage = _availableWpaHeadstageItems.HsItems[connectedHeadstageIndex];
                }

                if (connectedHeadstageIndex == -1)
                {
                    MultiwellButtonPanelViewModel.IsEnabled = false;
                }
                else
                {
                    MultiwellButtonPanelViewModel.IsEnabled = true;
                    // Refreshing the cache makes the next RF power click step from the device's
                    // current power.
                    _selectedRfPower = branelorDataSource.WpaSettings.GetRfOutputPower();
                }
            }
            else
            {
                // Without a connection the error is shown and the panel locked, yet listeners
                // still get the connection state before the return.
                result = DeviceResult.CreateFailResult("Device is not connected");
                MessageBoxResult msboxresul = MessageBox.Show("Error scanning headstages: " + result.Message);
                MultiwellButtonPanelViewModel.IsEnabled = false;
                OnChanged(nameof(AvailableWpaHeadstageItems));
                OnChanged(nameof(IsWirelessHeadstageConnected));
                SendWirelessHeadstageConnectionChanged();
                return;
            }

            // Both paths end by reporting the connection property and raising the connection
            // event.
            OnChanged(nameof(IsWirelessHeadstageConnected));
            SendWirelessHeadstageConnectionChanged();
        }

        private void SendWirelessHeadstageConnectionChanged()
        {
            OnEvtWirelessHeadstageConnectionChanged(IsWirelessHeadstageConnected);
        }
        #endregion execute methods

        #region MultiwellLayoutPanel

        protected override void HandleChannelSelection(ButtonChangedEventArgs args, int multiwellArrayIndex)
        {
            // The acquisition is updated only after the device accepted the channel; on failure
            // the helper has already marked the change as failed.
            if (HandleChannelSelectionAndCheckWpaChannelSelectionError(args).IsOK()) {
                args.StateChangeSucceeded = dataAcquisition.UpdateChannelSelected(args.HardwareID, args.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
            }
        }

        protected override void HandleSelectionOfManyChannels(List<ButtonChangedEventArgs> changedButtons)
        {

            // Each button is applied to the device on its own, so earlier ones stay applied when a
            // later one fails. Any failure skips the bulk acquisition update for the whole batch,
            // and each failure shows its own message.
            bool error = false;
            foreach (ButtonChangedEventArgs args in changedButtons)
            {
                if (HandleChannelSelectionAndCheckWpaChannelSelectionError(args).IsOK()) continue;
                error = true;
            }

            if (error==false)
                dataAcquisition.UpdateManyChannelsSelected(changedButtons);
        }


        private DeviceResult HandleChannelSelectionAndCheckWpaChannelSelectionError(ButtonChangedEventArgs args)
        {
            // Stages the channel, then applies the whole selection to the device; success raises
            // the channel selection event, while failure shows a message and marks the button
            // change as failed.
            branelorDataSource.SelectWpaChannel(args.HardwareID, args.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
            DeviceResult retVal = branelorDataSource.ApplyWpaSelectedChannels();
            if (retVal.IsOK())
            {
                OnEvtWirelessChannelSelectionChanged();
                return retVal;
            }

            MessageBox.Show("Error changing selected channels");
            args.StateChangeSucceeded = false;
            return retVal;
        }
        #endregion MultiwellLayoutPanel

        public void SetWpaRfConnectionStatusColor(Tuple<int, Color> statusColor)
        {
            // Clears the status on every item, then gives the status code Item1 and colour Item2
            // only to the selected item, and only when it is in range and connected.
            foreach (WpaHeadstageItem item in _availableWpaHeadstageItems.HsItems)
            {
                item.RfConnectionStatus = 0;
                item.RfConnectionStatusColor = new SolidColorBrush(Colors.Transparent);
            }

            if ((_selectedIndex != -1) && (_availableWpaHeadstageItems.HsItemCount > _selectedIndex) && (_availableWpaHeadstageItems.HsItems[_selectedIndex].Connected))
            {
                _availableWpaHeadstageItems.HsItems[_selectedIndex].RfConnectionStatus = statusColor.Item1;
                _availableWpaHeadstageItems.HsItems[_selectedIndex].RfConnectionStatusColor = new SolidColorBrush(statusColor.Item2);
            }

        }

   
        /// <summary>
        /// Steps from the cached _selectedRfPower, which this method does not update; the cache
        /// only moves when SelectedWpaRfPowerValue is read again, as SignalStrengthValue does.
        /// Example: a cache of Minus6 requests Minus12.
        /// </summary>
        public void ChangeSelectedWpaRfPowerValue()
        {
            EnWpaRfOutputPower newOutputPower;

            if (branelorDataSource != null)
            {
                // Click cycle: Zero -> Minus6 -> Minus12 -> Minus18 -> Zero; any other value
                // restarts at Zero.
                switch (_selectedRfPower)
                {
                    case EnWpaRfOutputPower.Zero:
                        newOutputPower = EnWpaRfOutputPower.Minus6;
                        break;
                    case EnWpaRfOutputPower.Minus6:
                        newOutputPower = EnWpaRfOutputPower.Minus12;
                        break;
                    case EnWpaRfOutputPower.Minus12:
                        newOutputPower = EnWpaRfOutputPower.Minus18;
                        break;
                    case EnWpaRfOutputPower.Minus18:
                        newOutputPower = EnWpaRfOutputPower.Zero;
                        break;
                    default:
                        newOutputPower = EnWpaRfOutputPower.Zero;
                        break;
                }

                // The new power is stored in the settings only when the device accepts it.
                if (branelorDataSource.SetWpaRfPower(newOutputPower).IsOK())
                {
                    branelorDataSource.WpaSettings.SetSelectedRfOutputPower(newOutputPower);
                }
                OnChanged(nameof(SignalStrengthValue));
            }
        }
    }
}
