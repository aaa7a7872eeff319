/*
 * Connects stimulator and data-acquisition devices to the main window view model and turns their
 * events into LED visibility, LED on/off state and start/stop-all button state for the GUI. The
 * Add methods subscribe handlers to a device's events, initialize it from device and application
 * settings, set the initial LED visibility and return the initialization result. The status
 * handlers then map stimulus port numbers or headstage time slots onto fixed sets of LED
 * properties. The Set…Visibility helpers show one of four LEDs for a connector index. The field
 * isMe2100ScuStimMultiInstance is written by AddBaseStimulator and read later by
 * StgME2100StatusChanged, which uses the value last set there.
 */
using System.Collections.Generic;
using System.Windows;
using CommonGui;
using Branelor.DeviceTools;
using Branelor.Tools;
using AlnoTra.SysaLio;
using AlnoTra.FenriDex;
using AlnoTra.DraneDor;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;
using static ExperimenterMain.ApplicationSettings;

namespace ExperimenterMain
{
    internal partial class MainWindowViewModel : CommonGui.MainWindowViewModelBase
    {
        #region  StgBoxME2100+

        /// <summary>
        /// Registers an SCU stimulator with the view model. It subscribes the stimulator's status
        /// and GUI-state events, initializes it, maps digital-out bits to stimulus IDs and sets the
        /// SCU LED visibility from the connection state. The returned ResultTuple is whatever
        /// Initialize produced. The LED setup below runs whatever that result is, and depends only
        /// on IsConnected.
        /// </summary>
        private ResultTuple AddBaseStimulator(ME2100ScuStimulator stimulator, DeviceID deviceId, long daqChannelResetBitValue, List<BitInfo> digitalOutBitInfos)
        {
            // Handlers are attached before Initialize, so any status or GUI-state event the
            // stimulator raises from this point on reaches this view model.
            stimulator.EvtStatusChanged += StgME2100StatusChanged;
            stimulator.EvtGuiStateChanged += HandleGuiState;

            // The flag is reset first, so a device outside the three families below runs in
            // single-instance mode. Each of the three branches reads the same application setting.
            isMe2100ScuStimMultiInstance = false;
            if (deviceId.IsMe2100Device())
            {
                isMe2100ScuStimMultiInstance = appSettings.IsScuStimulatorMultiInstanceMode;
            }
            else if (deviceId.IsBetaScreenDevice())
            {
                isMe2100ScuStimMultiInstance = appSettings.IsScuStimulatorMultiInstanceMode;
            }
            else if (deviceId.IsMea2100LpDevice())
            {
                isMe2100ScuStimMultiInstance = appSettings.IsScuStimulatorMultiInstanceMode;
            }

            // The multi-instance flag computed above and the configured SCU stimulator mode are
            // passed in. The digital-out mapping is applied afterwards, to the initialized
            // stimulator.
            ResultTuple result = stimulator.Initialize(deviceId, deviceManager, daqChannelResetBitValue, isMe2100ScuStimMultiInstance, appSettings.ScuStimulatorMode);
            stimulator.SetDigitalOutBitToStimulusID(digitalOutBitInfos);

            // The visibility stays Collapsed unless the stimulator reports a connection.
            // StgScuState becomes Off when connected but idle, and Disconnected otherwise.
            Visibility visibility = Visibility.Collapsed;
            if (stimulator.IsConnected())
            {
                visibility = Visibility.Visible;
                StgScuState = EnStgState.Off;
            }
            else
            {
                StgScuState = EnStgState.Disconnected;
            }

            // The MEA2100 LEDs, including LED 3, are hidden for this stimulator type.
            StgLedsMea2100Visibility = Visibility.Collapsed;
            StgLedsMea2100Led3Visibility = Visibility.Collapsed;

            // In multi-instance mode only the LED of this instance's headstage connector is shown.
            // For example, connector index 2 shows SCU LED 3 and hides the other three. This
            // branch ignores the connection-based visibility computed above. Otherwise all four
            // SCU LEDs share that visibility.
            if (isMe2100ScuStimMultiInstance && deviceId.IsMe2100OrMea2100LpMultiInstance())
            {
                int connectorIndex = deviceId.GetScuMultiInstanceHeadstageConnectorIndex();
                SetS1S2S3S4LedVisibility(connectorIndex);
            }
            else
            {
                StgLedsMe2100Scu1Visibility = visibility;
                StgLedsMe2100Scu2Visibility = visibility;
                StgLedsMe2100Scu3Visibility = visibility;
                StgLedsMe2100Scu4Visibility = visibility;
            }

            // The 6-well and 9-well LED groups are hidden for this stimulator type.
            StgLedsMea2100_256_6WellVisibility = Visibility.Collapsed;
            StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;

            // Bindings on the aggregate LED properties are notified by name. The strings must
            // match the property names exactly, or the notification has no effect.
            OnChanged("StgLedsVisibility");
            OnChanged("StgLedsMe2100ScuVisibility");

            return result;
        }

        /// <summary>
        /// Shows exactly one of the four SCU LEDs for a connector index from 0 to 3. For example,
        /// index 1 shows LED 2 only. Any other index leaves all four visibilities as they were.
        /// </summary>
        private void SetS1S2S3S4LedVisibility(int scuHeadstageConnectorIndex)
        {
            switch (scuHeadstageConnectorIndex)
            {
                case 0:
                {
                    StgLedsMe2100Scu1Visibility = Visibility.Visible;
                    StgLedsMe2100Scu2Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu3Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu4Visibility = Visibility.Collapsed;
                    break;
                }
                case 1:
                {
                    StgLedsMe2100Scu1Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu2Visibility = Visibility.Visible;
                    StgLedsMe2100Scu3Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu4Visibility = Visibility.Collapsed;
                    break;
                }
                case 2:
                {
                    StgLedsMe2100Scu1Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu2Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu3Visibility = Visibility.Visible;
                    StgLedsMe2100Scu4Visibility = Visibility.Collapsed;
                    break;
                }
                case 3:
                {
                    StgLedsMe2100Scu1Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu2Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu3Visibility = Visibility.Collapsed;
                    StgLedsMe2100Scu4Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Applies the same one-of-four pattern to the headstage LEDs, for indexes 0 to 3. It
        /// writes the backing fields directly, so no change notification is raised here.
        /// DaqMe2100StatusChanged raises OnChanged for the four Hs names after calling it.
        /// </summary>
        private void SetHs1Hs2Hs3Hs4LedVisibility(int headstageId)
        {
            switch (headstageId)
            {
                case 0:
                {
                    stgLedsMe2100Hs1Visibility = Visibility.Visible;
                    stgLedsMe2100Hs2Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs3Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs4Visibility = Visibility.Collapsed;
                    break;
                }
                case 1:
                {
                    stgLedsMe2100Hs1Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs2Visibility = Visibility.Visible;
                    stgLedsMe2100Hs3Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs4Visibility = Visibility.Collapsed;
                    break;
                }
                case 2:
                {
                    stgLedsMe2100Hs1Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs2Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs3Visibility = Visibility.Visible;
                    stgLedsMe2100Hs4Visibility = Visibility.Collapsed;
                    break;
                }
                case 3:
                {
                    stgLedsMe2100Hs1Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs2Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs3Visibility = Visibility.Collapsed;
                    stgLedsMe2100Hs4Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the stimulator's start/stop-all enablement and its description into the
        /// SCU-specific button and its tooltip.
        /// </summary>
        private void HandleGuiState(StimGuiStateChangedEventArgs e)
        {
            StgScuAllButtonEnabled = e.StartStopAllEnabled;
            StgScuAllButtonToolTip = e.StartStopAllDescription;
        }

        /// <summary>
        /// Handles GUI-state events for the general start/stop-all stimulator button.
        /// AddW2100Stimulator subscribes it for W2100 stimulators.
        /// </summary>
        private void StgBoxWpaOrMe2100StateChanged(StimGuiStateChangedEventArgs e)
        {
            // For MEA21 256 devices the button stays enabled whenever any stimulator runs. For
            // example, NumberOfAllStgsRunning of 2 enables it even when StartStopAllEnabled is
            // false. With none running, the button follows the event.
            if (e.DeviceID.IsMea21_256Device())
            {
                if (e.NumberOfAllStgsRunning > 0)
                {
                    StgAllButtonEnabled = true; //Always active when at least one stimulator runs
                }
                else
                {
                    StgAllButtonEnabled = e.StartStopAllEnabled; //Either start or stop all
                }
            }
            else
            {
                StgAllButtonEnabled = e.StartStopAllEnabled;
            }

            // The tooltip always follows the event's description, whichever branch ran.
            StgAllButtonToolTip = e.StartStopAllDescription;
        }

        /// <summary>
        /// Updates the SCU LEDs and the SCU state from a stimulator status event. The visibility is
        /// Visible when at least one stimulator is connected, and Collapsed otherwise.
        /// </summary>
        private void StgME2100StatusChanged(StgStatusChangedEventArgs e)
        {
            Visibility visibility = Visibility.Collapsed;
            if (e.AtLeastOneStimulatorIsConnected)
            {
                visibility = Visibility.Visible;
            }

            // Multi-instance handling applies only when AddBaseStimulator set the flag and the
            // event names a multi-instance device. A null StgDeviceID falls through to the
            // shared-visibility branch.
            if (isMe2100ScuStimMultiInstance && e.StgDeviceID is not null && e.StgDeviceID.IsMe2100OrMea2100LpMultiInstance())
            {
                int connectorIndex = e.StgDeviceID.GetScuMultiInstanceHeadstageConnectorIndex();
                SetS1S2S3S4LedVisibility(connectorIndex);
            }
            else
            {
                // These backing fields are written directly, so the aggregate notification below
                // is what updates the bindings.
                stgLedsMe2100Scu1Visibility = visibility;
                stgLedsMe2100Scu2Visibility = visibility;
                stgLedsMe2100Scu3Visibility = visibility;
                stgLedsMe2100Scu4Visibility = visibility;
                OnChanged("StgLedsMe2100ScuVisibility");
            }

            // The state is On if any stimulator runs and Off otherwise. A disconnect also disables
            // the SCU start/stop-all button, but this handler does not enable it again once the
            // disconnect is gone.
            StgScuState = e.AtLeastOneStimulatorIsRunning ? EnStgState.On : EnStgState.Off;
            if (e.AtLeastOneStimulatorIsDisconnected)
            {
                StgScuAllButtonEnabled = false;
            }

            if (e.StgDeviceID is not null)
            {
                // Ports 9 to 12 drive the green, blue, red and yellow SCU LEDs, and other ports
                // are ignored. All ports are skipped when StgDeviceID is null. Any status other
                // than Running switches that port's LED off.
                foreach (int stimPort in e.Status.Keys)
                {
                    bool running = e.Status[stimPort] == StgStatusChangedEventArgs.EnStgStatus.Running;

                    switch (stimPort)
                    {
                        case 9:
                            StgLedGreenScuOn = running;
                            break;

                        case 10:
                            StgLedBlueScuOn = running;
                            break;

                        case 11:
                            StgLedRedScuOn = running;
                            break;

                        case 12:
                            StgLedYellowScuOn = running;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the headstage and MEA2100 LEDs, StgState and the per-port channel LEDs from a
        /// status event. The set of LEDs it drives depends on the device type.
        /// </summary>
        private void DaqMe2100StatusChanged(StgStatusChangedEventArgs e)
        {
            Visibility visibility = Visibility.Collapsed;
            if (e.AtLeastOneStimulatorIsConnected)
            {
                visibility = Visibility.Visible;
            }

            // The order of the branches matters. An SCU multi-instance device shows only its
            // connector's Hs LED. An ME2100 or MEA2100 LP device shows all four Hs LEDs together.
            // Anything else, including a null StgDeviceID, drives the MEA2100 LED group.
            if (e.StgDeviceID is not null && e.StgDeviceID.IsScuMultiInstance())
            {
                int connectorIndex = e.StgDeviceID.GetScuMultiInstanceHeadstageConnectorIndex();
                SetHs1Hs2Hs3Hs4LedVisibility(connectorIndex);
            }
            else if (e.StgDeviceID is not null && e.StgDeviceID.IsMe2100OrMea2100LpDevice())
            {
                stgLedsMe2100Hs1Visibility = visibility;
                stgLedsMe2100Hs2Visibility = visibility;
                stgLedsMe2100Hs3Visibility = visibility;
                stgLedsMe2100Hs4Visibility = visibility;
            }
            else
            {
                // LED 3 of the MEA2100 group is always hidden for MEA21 256 devices. For other
                // devices it follows the connection visibility.
                if (e.StgDeviceID is not null && e.StgDeviceID.IsMea21_256Device())
                {
                    StgLedsMea2100Led3Visibility = Visibility.Collapsed;
                }
                else
                {
                    StgLedsMea2100Led3Visibility = visibility;
                }

                StgLedsMea2100Visibility = visibility;
            }

            // All headstage and aggregate names are notified whichever branch ran, because the Hs
            // fields above are written without any notification.
            OnChanged("StgLedsMe2100Hs1Visibility");
            OnChanged("StgLedsMe2100Hs2Visibility");
            OnChanged("StgLedsMe2100Hs3Visibility");
            OnChanged("StgLedsMe2100Hs4Visibility");
            OnChanged("StgLedsVisibility");
            OnChanged("StgLedsMe2100Visibility");
            OnChanged("StgLedsW2100Visibility");

            // The same rule as for the SCU applies: a running stimulator sets On, and a disconnect
            // disables the start/stop-all button.
            StgState = e.AtLeastOneStimulatorIsRunning ? EnStgState.On : EnStgState.Off;
            if (e.AtLeastOneStimulatorIsDisconnected)
            {
                StgAllButtonEnabled = false;
            }

            // SCU devices use ports 1 to 8 as green/blue pairs for four slots. An odd port drives
            // green and the next even port drives blue. For example, port 5 Running turns
            // StgLedGreen3On on, and port 6 drives StgLedBlue3On.
            if (e.StgDeviceID is not null && e.StgDeviceID.IsScuDevice())
            {
                foreach (int stimPort in e.Status.Keys)
                {
                    bool running = e.Status[stimPort] == StgStatusChangedEventArgs.EnStgStatus.Running;

                    switch (stimPort)
                    {
                        case 1:
                            StgLedGreen1On = running;
                            break;

                        case 2:
                            StgLedBlue1On = running;
                            break;

                        case 3:
                            StgLedGreen2On = running;
                            break;

                        case 4:
                            StgLedBlue2On = running;
                            break;

                        case 5:
                            StgLedGreen3On = running;
                            break;

                        case 6:
                            StgLedBlue3On = running;
                            break;

                        case 7:
                            StgLedGreen4On = running;
                            break;

                        case 8:
                            StgLedBlue4On = running;
                            break;
                    }
                }
            }
            else if (e.StgDeviceID is not null && e.StgDeviceID.IsMea21_256Device())
            {
                // MEA21 256 devices use ports 1 to 18 as nine green/blue pairs, by the same
                // odd/even rule. Ports 1 and 2 also drive the general green and blue LEDs.
                foreach (int stimPort in e.Status.Keys)
                {
                    bool running = e.Status[stimPort] == StgStatusChangedEventArgs.EnStgStatus.Running;

                    switch (stimPort)
                    {
                        case 1:
                            StgLedGreenOn = running;
                            StgLedGreen1On = running;
                            break;

                        case 2:
                            StgLedBlueOn = running;
                            StgLedBlue1On = running;
                            break;

                        case 3:
                            StgLedGreen2On = running;
                            break;

                        case 4:
                            StgLedBlue2On = running;
                            break;

                        case 5:
                            StgLedGreen3On = running;
                            break;

                        case 6:
                            StgLedBlue3On = running;
                            break;

                        case 7:
                            StgLedGreen4On = running;
                            break;

                        case 8:
                            StgLedBlue4On = running;
                            break;

                        case 9:
                            StgLedGreen5On = running;
                            break;

                        case 10:
                            StgLedBlue5On = running;
                            break;

                        case 11:
                            StgLedGreen6On = running;
                            break;

                        case 12:
                            StgLedBlue6On = running;
                            break;

                        case 13:
                            StgLedGreen7On = running;
                            break;

                        case 14:
                            StgLedBlue7On = running;
                            break;

                        case 15:
                            StgLedGreen8On = running;
                            break;

                        case 16:
                            StgLedBlue8On = running;
                            break;

                        case 17:
                            StgLedGreen9On = running;
                            break;

                        case 18:
                            StgLedBlue9On = running;
                            break;
                    }
                }
            }
            else
            {
                // All other devices, including a null StgDeviceID, map ports 1, 2 and 3 to the
                // general green, blue and red LEDs. Other ports are ignored.
                foreach (int stimPort in e.Status.Keys)
                {
                    bool running = e.Status[stimPort] == StgStatusChangedEventArgs.EnStgStatus.Running;

                    switch (stimPort)
                    {
                        case 1:
                            StgLedGreenOn = running;
                            break;

                        case 2:
                            StgLedBlueOn = running;
                            break;

                        case 3:
                            StgLedRedOn = running;
                            break;
                    }
                }
            }
        }

        #endregion StgBoxME2100+

        #region  W2100

        /// <summary>
        /// Sets the four Hs LEDs for a W2100 device from a list of time-slot visibilities, and sets
        /// StgState to Off or Disconnected. All four LEDs are collapsed first, so any slot missing
        /// from the list stays hidden.
        /// </summary>
        private void ModifyW2100Visibility(bool isConnected, List<(bool isVisible, int timeSlotNumber)> headstageTimeSlotVisibilities)
        {
            //Initial value
            stgLedsMe2100Hs1Visibility = Visibility.Collapsed;
            stgLedsMe2100Hs2Visibility = Visibility.Collapsed;
            stgLedsMe2100Hs3Visibility = Visibility.Collapsed;
            stgLedsMe2100Hs4Visibility = Visibility.Collapsed;

            // When disconnected, the list is not read and every Hs LED stays collapsed. Time slots
            // 0 to 3 map to Hs1 to Hs4, and other slots are ignored. If a slot appears twice, the
            // later entry wins. For example, (true, 1) followed by (false, 1) leaves Hs2
            // collapsed.
            if (isConnected)
            {
                //Modify the visibility of the Hs square LEDs
                foreach ((bool isVisible, int timeSlotNumber) in headstageTimeSlotVisibilities)
                {
                    switch (timeSlotNumber)
                    {
                        case 0:
                            stgLedsMe2100Hs1Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            break;

                        case 1:
                            stgLedsMe2100Hs2Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            break;

                        case 2:
                            stgLedsMe2100Hs3Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            break;

                        case 3:
                            stgLedsMe2100Hs4Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                    }
                }

                StgState = EnStgState.Off;
            }
            else
            {
                StgState = EnStgState.Disconnected;
            }

            // The fields were written directly, so each Hs name and the aggregate names are
            // notified here.
            OnChanged("StgLedsMe2100Hs1Visibility");
            OnChanged("StgLedsMe2100Hs2Visibility");
            OnChanged("StgLedsMe2100Hs3Visibility");
            OnChanged("StgLedsMe2100Hs4Visibility");

            OnChanged("StgLedsVisibility");
            OnChanged("StgLedsMe2100Visibility");
            OnChanged("StgLedsW2100Visibility");
        }

        /// <summary>
        /// Rebuilds three things from the headstage states in the event: the W2100 Hs LED
        /// visibility, the overall StgState and the per-slot channel LEDs.
        /// </summary>
        private void StgW2100StatusChanged(StgW2100StatusChangedEventArgs e)
        {
            //Initial value
            stgLedsW2100Hs1Visibility = Visibility.Collapsed;
            stgLedsW2100Hs2Visibility = Visibility.Collapsed;
            stgLedsW2100Hs3Visibility = Visibility.Collapsed;
            stgLedsW2100Hs4Visibility = Visibility.Collapsed;

            // Each reported headstage makes the LED for its time slot visible, with slots 0 to 3
            // mapped to Hs1 to Hs4. Slots not in the list stay collapsed from the reset above.
            foreach (StgW2100StatusChangedEventArgs.HeadstageState headstageState in e.HeadstageStates)
            {
                switch (headstageState.TimeSlotNumber)
                {
                    case 0:
                        stgLedsW2100Hs1Visibility = Visibility.Visible;
                        break;

                    case 1:
                        stgLedsW2100Hs2Visibility = Visibility.Visible;
                        break;

                    case 2:
                        stgLedsW2100Hs3Visibility = Visibility.Visible;
                        break;

                    case 3:
                        stgLedsW2100Hs4Visibility = Visibility.Visible;
                        break;
                }
            }

            OnChanged("StgLedsW2100Hs1Visibility");
            OnChanged("StgLedsW2100Hs2Visibility");
            OnChanged("StgLedsW2100Hs3Visibility");
            OnChanged("StgLedsW2100Hs4Visibility");

            OnChanged("StgLedsW2100Visibility");
            OnChanged("StgLedsVisibility");

            //Determine whether the bottom right round LED is green (at least 1 Stimulator is active)
            foreach (StgW2100StatusChangedEventArgs.HeadstageState headstageState in e.HeadstageStates)
            {
                // The first headstage with either channel running sets On and stops the loop. If
                // none is running, the last pass leaves Off. With an empty HeadstageStates the
                // loop body never runs, and StgState keeps its previous value.
                if (headstageState.Channel1Running || headstageState.Channel2Running)
                {
                    StgState = EnStgState.On;
                    break;
                }
                else
                {
                    StgState = EnStgState.Off;
                }
            }

            //Determine whether some small time slot LEDs at the left are green (channel 1 running) or blue (channel 2 running)
            foreach (StgW2100StatusChangedEventArgs.HeadstageState headstageState in e.HeadstageStates)
            {
                // Slot n drives green LED n+1 from channel 1 and blue LED n+1 from channel 2. For
                // example, slot 2 with only channel 2 running gives StgLedGreen3On false and
                // StgLedBlue3On true. Slots absent from the event keep their previous LED values.
                if (headstageState.TimeSlotNumber == 0)
                {
                    StgLedGreen1On = headstageState.Channel1Running;
                    StgLedBlue1On = headstageState.Channel2Running;
                }
                else if (headstageState.TimeSlotNumber == 1)
                {
                    StgLedGreen2On = headstageState.Channel1Running;
                    StgLedBlue2On = headstageState.Channel2Running;
                }
                else if (headstageState.TimeSlotNumber == 2)
                {
                    StgLedGreen3On = headstageState.Channel1Running;
                    StgLedBlue3On = headstageState.Channel2Running;
                }
                else if (headstageState.TimeSlotNumber == 3)
                {
                    StgLedGreen4On = headstageState.Channel1Running;
                    StgLedBlue4On = headstageState.Channel2Running;
                }
            }
        }

        /// <summary>
        /// Registers a W2100 stimulator. It subscribes the status and GUI-state handlers,
        /// initializes the stimulator with the stimulus file path, passes it the W2100 stimulator
        /// infos from the data acquisition and applies the digital-out mapping.
        /// </summary>
        private ResultTuple AddW2100Stimulator(W2100Stimulator stimulator, DeviceID deviceId, long daqChannelResetBitValue, List<BitInfo> digitalOutBitInfos)
        {
            stimulator.EvtStatusChanged += StgW2100StatusChanged;
            stimulator.EvtGuiStateChanged += StgBoxWpaOrMe2100StateChanged;

            ResultTuple result = stimulator.Initialize(deviceId, deviceManager, stimulusFilePath, daqChannelResetBitValue);

            // The as cast yields null when the instrument's data acquisition is not a
            // DataAcquisition. In that case the stimulator gets no W2100 infos and the data
            // acquisition is not flagged.
            DataAcquisition dataAcquisition = instrumentControl.GetDataAcquisition() as DataAcquisition;
            if (dataAcquisition is not null)
            {
                List<W2100StgInfo> w2100StgInfos = dataAcquisition.GetW2100StgInfos();
                stimulator.SetW2100StgInfos(w2100StgInfos);
                dataAcquisition.SetW2100StimulatorAdded(true); //Trigger HS grouping
            }

            // The 6-well and 9-well LED groups are hidden for W2100 stimulators, as in
            // AddBaseStimulator.
            StgLedsMea2100_256_6WellVisibility = Visibility.Collapsed;
            StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;

            stimulator.SetDigitalOutBitToStimulusID(digitalOutBitInfos);

            return result;
        }

        #endregion W2100

        #region DAQ

        /// <summary>
        /// Registers a data acquisition. It subscribes 13 event handlers and initializes the
        /// acquisition with device, path and application settings. For ME2100 devices it also sets
        /// the reference-subtraction LEDs. The ResultTuple from Initialize is returned unchanged.
        /// </summary>
        private ResultTuple AddDaq(DataAcquisition dataAcquisition, DeviceID deviceId, bool isInitAsRaw)
        {
            dataAcquisition.EvtDataLoss += UpdateRecorderDroppedFrames;
            dataAcquisition.EvtDeviceError += HandleDeviceErrorEvent;
            dataAcquisition.EvtStatusChanged += HandleDataAquisitionStatusChanged;
            dataAcquisition.EvtDataSegmentTick += UpdateTimeSinceDataAcquisitionStart;
            dataAcquisition.EvtDisplaySuspendLabel += DisplaySuspendLabelChanged;
            dataAcquisition.EvtDisplaySuspendTime += DisplaySuspendTimeChanged;
            dataAcquisition.EvtConnectedWpaHeadstagesChanged += HandleConnectedHeadstageChanged;
            dataAcquisition.EvtConnectedMe2100HeadstagesChanged += HandleConnectedHeadstagesChanged;
            dataAcquisition.EvtW2100AudioSettingsChanged += HandleW2100AudioSettingsChanged;
            dataAcquisition.EvtSampleRateChanged += HandleSampleRateChanged;
            dataAcquisition.EvtMeaLayoutChanged += HandleMeaLayoutChanged;
            dataAcquisition.EvtUpdateInstrumentFromDigitalOutSelection += HandleStimulationToolChannelExpressionValid;
            dataAcquisition.EvtMe2100ReferenceElectrodeSubtractionStatusChanged += HandleMe2100ReferenceElectrodeSubtractionStatus;

            // The linear amplifier layout setting is looked up only for a non-null deviceId. With
            // a null deviceId it stays false, and the ME2100 block below is skipped.
            bool useLinearAmplifierLayoutSettings = false;
            if (deviceId is not null)
            {
                useLinearAmplifierLayoutSettings = appSettings.IsUsbMeLinearLayout(deviceId);
            }

            // The shared-memory infos from the program instance handler are passed in both before
            // and after Initialize.
            dataAcquisition.InitializeSharedMemoryInfos(programInstanceHandler.GetSharedMemoryInfos());

            // The multi-instance, multi-well and SCU settings come from appSettings. The paths and
            // the mode flags come from view model fields.
            ResultTuple result = dataAcquisition.Initialize(isInitAsRaw, deviceId: deviceId, deviceManager: deviceManager, configurationFilePath: ApplicationSettings.ConfigurationFilePath,
                                                            userConfigFile: userConfigFilePath, customLayoutDir: customLayoutDir, pathToRackSettingFiles: appSettings.PathToRackFiles, firmwarePath: firmwarePath,
                                                            replayerDataFilePath: replayerDataFilePath, simulationFilename: simulationFilename, tradeFairMode: tradeFairMode,
                                                            useLinearAmplifierLayoutSettings: useLinearAmplifierLayoutSettings, isSingleMultiWellMode: appSettings.IsW2100MultiWellMode, isMe2100MultiInstanceMode: appSettings.IsMe2100MultiInstanceMode,
                                                            scuStimulatorMultiMode: appSettings.IsScuStimulatorMultiInstanceMode, enableAccelerator: enableAccelerator, enableImpossibleMode: enableImpossibleMode, enableHighQuality: enableHighQuality);

            dataAcquisition.InitializeSharedMemoryInfos(programInstanceHandler.GetSharedMemoryInfos());

            if (deviceId is not null && deviceId.IsMe2100Device())
            {
                bool isHs12Device = false;
                // Only headstages with a valid serial number are counted, and each one overwrites
                // the flag, so the last valid headstage decides. For example, an HS12 followed by
                // a non-HS12 gives false.
                foreach (KeyValuePair<string, Me2100HeadstageSetting> hsSetting in deviceId.Me2100Settings.HeadstageSettings)
                {
                    if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(hsSetting.Value.SerialNumber))
                    {
                        isHs12Device = hsSetting.Value.ScuHeadstageId == DeviceID.EnScuHeadstageId.HS12;
                    }
                }

                // An HS12 headstage hides all four subtraction LEDs. A multi-instance device shows
                // only its connector's LED. Otherwise all four LEDs are shown.
                if (isHs12Device)
                {
                    SubtractionLeds1Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds2Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds3Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds4Me2100Visibility = Visibility.Collapsed;
                }
                else if (deviceId.IsMe2100OrMea2100LpMultiInstance())
                {
                    int connectorIndex = deviceId.GetScuMultiInstanceHeadstageConnectorIndex();
                    SetSubtractionLedS1S2S3S4Visibility(connectorIndex);
                }
                else
                {
                    SubtractionLeds1Me2100Visibility = Visibility.Visible;
                    SubtractionLeds2Me2100Visibility = Visibility.Visible;
                    SubtractionLeds3Me2100Visibility = Visibility.Visible;
                    SubtractionLeds4Me2100Visibility = Visibility.Visible;
                }

                // Only the aggregate subtraction name is notified here, whichever branch set the
                // four LEDs.
                OnChanged("SubtractionLedsMe2100Visibility");
            }

            return result;
        }

        /// <summary>
        /// Switches the DAQ time label between the suspend text and the default text.
        /// </summary>
        private void DisplaySuspendLabelChanged(bool showSuspendLabel)
        {
            DaqTimeLabel = showSuspendLabel ? SuspendDaqTimeLabel : DefaultDaqTimeLabel;
        }

        /// <summary>
        /// Suspend-time events reuse the elapsed-time update that the data segment tick uses,
        /// passing the frame number straight through.
        /// </summary>
        private void DisplaySuspendTimeChanged(long frameNumber)
        {
            UpdateTimeSinceDataAcquisitionStart(frameNumber);
        }

        /// <summary>
        /// Shows exactly one subtraction LED for a connector index from 0 to 3. For example, index
        /// 3 shows LED 4 only. Any other index leaves all four unchanged.
        /// </summary>
        private void SetSubtractionLedS1S2S3S4Visibility(int scuHeadstageConnectorIndex)
        {
            switch (scuHeadstageConnectorIndex)
            {
                case 0:
                {
                    SubtractionLeds1Me2100Visibility = Visibility.Visible;
                    SubtractionLeds2Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds3Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds4Me2100Visibility = Visibility.Collapsed;
                    break;
                }
                case 1:
                {
                    SubtractionLeds1Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds2Me2100Visibility = Visibility.Visible;
                    SubtractionLeds3Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds4Me2100Visibility = Visibility.Collapsed;
                    break;
                }
                case 2:
                {
                    SubtractionLeds1Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds2Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds3Me2100Visibility = Visibility.Visible;
                    SubtractionLeds4Me2100Visibility = Visibility.Collapsed;
                    break;
                }
                case 3:
                {
                    SubtractionLeds1Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds2Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds3Me2100Visibility = Visibility.Collapsed;
                    SubtractionLeds4Me2100Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        #endregion DAQ
    }
}
