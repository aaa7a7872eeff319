/*
 * Drives W2100 and ME2100 headstages over a USB device: it scans for them, keeps per-headstage
 * settings in line with what the hardware reports, and writes LED, power, sleep, IMU and
 * stimulation-layout commands. Many device methods follow one pattern. ConnectIfNecessary reports
 * whether a connection already existed, the work runs in a try that turns CUsbExceptionNet into a
 * failed DeviceResult, and DisconnectIfNecessary gets that flag so only a connection the method
 * opened is closed again. Three setters instead hand the connect and disconnect methods to
 * dataSourceWireless as callbacks. A W2100 scan rebuilds W2100Settings.Settings keyed by serial
 * number, seeds defaults for new headstages, reads back their IMU configuration and then refreshes
 * the IMU and optical stimulation unit factors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Branelor.DeviceTools;
using Branelor.Usb;

namespace JaldeVia
{
    public partial class DataSource : IDisposable
    {
        /// <summary>
        /// Sets the type of the headstage.
        /// </summary>
        /// <param name="numberOfChannels">The number of channels.</param>
        /// <returns>Execution result.</returns>
        public DeviceResult SetWpaType(int numberOfChannels)
        {
            // The connect and disconnect methods are passed as delegates, so dataSourceWireless
            // opens and closes the connection around its own device calls.
            return dataSourceWireless.SetWpaType(numberOfChannels, ConnectIfNecessary, DisconnectIfNecessary);
        }

        /// <summary>
        /// Sets the red led state.
        /// </summary>
        /// <param name="timeSlotNr">The time slot nr.</param>
        /// <param name="ledState">State of the led.</param>
        /// <returns>Execution result.</returns>
        public DeviceResult SetW2100RedLedState(int timeSlotNr, EnWpaLedState ledState)
        {
            // Remembers whether a connection already existed, so the DisconnectIfNecessary at the
            // end keeps a connection the caller opened.
            bool wasConnectedBeforeFunctionCall = ConnectIfNecessary();
            DeviceResult result;
            // Both LED states of the slot are read first, because one write sets blue and red
            // together; the blue state read here is written back unchanged.
            var wpaLedState = dataSourceWireless.GetWpaW2100HeadstageLedState(timeSlotNr);
            // If the read fails, its result is returned and nothing is written to the headstage.
            if (!wpaLedState.Item1.IsOK())
            {
                result = wpaLedState.Item1;
            }
            else
            {
                // The blue state read from the headstage goes into the first argument and the
                // requested red state into the second, matching GetWpaLedStates(blue, red).
                ushort dataWrite = GetWpaLedStates(wpaLedState.Item2.Item1, ledState);
                try
                {
                    var w2100Function = new CW2100_FunctionNet((CBranelorUsbNet)this.meaDevice);
                    // The combined LED word goes through SetHeadstageOnOff, the same call
                    // SetWpaHeadstageOff uses with 0.
                    w2100Function.SetHeadstageOnOff(dataWrite, timeSlotNr);
                    result = DeviceResult.CreateOkResult();
                }
                catch (CUsbExceptionNet ex)
                {
                    result = DeviceResult.CreateFailResult("Failed to set red LED state: " + ex.Message);
                }
            }

            // Runs on success and on failure alike, since the USB exception is caught above.
            DisconnectIfNecessary(wasConnectedBeforeFunctionCall);
            return result;
        }

        /// <summary>
        /// Sets the blue led state.
        /// </summary>
        /// <param name="timeSlotNr">The time slot nr.</param>
        /// <param name="ledState">State of the led.</param>
        /// <returns>Execution result.</returns>
        public DeviceResult SetW2100BlueLedState(int timeSlotNr, EnWpaLedState ledState)
        {
            bool wasConnectedBeforeFunctionCall = ConnectIfNecessary();
            DeviceResult result;
            var wpaLedState = dataSourceWireless.GetWpaW2100HeadstageLedState(timeSlotNr);
            if (!wpaLedState.Item1.IsOK())
            {
                result = wpaLedState.Item1;
            }
            else
            {
                // Mirror of the red setter: the requested blue state replaces the first argument,
                // and the red state read from the headstage is kept.
                ushort dataWrite = GetWpaLedStates(ledState, wpaLedState.Item2.Item2);
                try
                {
                    var w2100Function = new CW2100_FunctionNet((CBranelorUsbNet)this.meaDevice);
                    w2100Function.SetHeadstageOnOff(dataWrite, timeSlotNr);
                    result = DeviceResult.CreateOkResult();
                }
                catch (CUsbExceptionNet ex)
                {
                    result = DeviceResult.CreateFailResult("Failed to set blue LED state: " + ex.Message);
                }
            }

            DisconnectIfNecessary(wasConnectedBeforeFunctionCall);
            return result;
        }

        /// <summary>
        /// Sets the blue led state.
        /// </summary>
        /// <param name="timeSlotNr">The time slot nr.</param>
        /// <param name="ledState">State of the led.</param>
        /// <returns>Execution result.</returns>
        public DeviceResult SetWpaBlueLedState(int timeSlotNr, EnWpaLedState ledState)
        {
           // Delegates like SetWpaType, with the connection handled through the passed callbacks.
           return dataSourceWireless.SetWpaBlueLedState(timeSlotNr, ledState, ConnectIfNecessary, DisconnectIfNecessary);
        }

        /// <summary>
        /// Gets the WPA led states.
        /// </summary>
        /// <param name="blueLedState">Blue state of the LED.</param>
        /// <param name="redLedState">Red state of the LED.</param>
        /// <returns>State of the LED.</returns>
        private ushort GetWpaLedStates(EnWpaLedState blueLedState, EnWpaLedState redLedState)
        {
            // Folds both LED states into one word for SetHeadstageOnOff. A device that is wireless
            // or is not a W2100 device gets 3, whatever states are asked for.
            ushort ledStates = 3;
            if (!DeviceID.IsWirelessDevice() && DeviceID.IsW2100Device())
            {
                // Blue picks the base value; Invalid leaves the starting 3 in place.
                switch (blueLedState)
                {
                    case EnWpaLedState.On:
                        ledStates = 69;
                        break;
                    case EnWpaLedState.Off:
                        ledStates = 1;
                        break;
                    case EnWpaLedState.Blinking:
                        ledStates = 35;
                        break;
                    case EnWpaLedState.Invalid:
                        break;
                }

                // Red adds to the base: On adds 272, Blinking adds 136, and Off or Invalid add
                // nothing. For example, blue Blinking with red On gives 35 + 272 = 307, and blue
                // Off with red Blinking gives 1 + 136 = 137.
                switch (redLedState)
                {
                    case EnWpaLedState.On:
                        ledStates += 272;
                        break;
                    case EnWpaLedState.Blinking:
                        ledStates += 136;
                        break;
                }
            }

            return ledStates;
        }

        /// <summary>
        /// Sets the output power.
        /// </summary>
        /// <param name="outputPower">The output power.</param>
        /// <returns>Execution return code.</returns>
        public DeviceResult SetWpaRfPower(EnWpaRfOutputPower outputPower)
        {
           // Delegates to dataSourceWireless with the connect and disconnect callbacks, like the
           // other Wpa setters.
           return dataSourceWireless.SetWpaRfPower(outputPower, ConnectIfNecessary, DisconnectIfNecessary);
        }

        /// <summary>
        /// Sets the W2100 headstage in power off.
        /// </summary>
        /// <param name="timeSlotNr">The time slot nr.</param>
        /// <returns>Execution return code.</returns>
        public DeviceResult SetWpaHeadstageOff(int timeSlotNr)
        {
            var wasConnectedBeforeFunctionCall = ConnectIfNecessary();
            DeviceResult result;
            try
            {
                var w2100Function = new CW2100_FunctionNet((CBranelorUsbNet)this.meaDevice);
                // Writes 0 as the on/off word. Unlike the LED setters, it does not read the
                // current LED states first.
                w2100Function.SetHeadstageOnOff(0, timeSlotNr);
                result = DeviceResult.CreateOkResult();
            }
            catch (CUsbExceptionNet ex)
            {
                // Returns the bare USB message, without the prefix that the LED setters add.
                result = DeviceResult.CreateFailResult(ex.Message);
            }

            DisconnectIfNecessary(wasConnectedBeforeFunctionCall);
            return result;
        }

        /// <summary>
        /// Sets the W2100 headstages in power off.
        /// </summary>
        /// <param name="headstageTimeSlots">The timeslots of the headstages for which the HS sampling state should be set.</param>
        /// <param name="timeRangeInNs">The duration for which the headstage should not sample in ns compared to the time of USB data collection.</param>
        /// <returns>Execution return code.</returns>
        private DeviceResult SetW2100HeadstagesForCertainTimeInactiveSamplingState(int[] headstageTimeSlots, long timeRangeInNs)
        {
            // Handles only headstages that are both selected in W2100Settings and listed in
            // headstageTimeSlots. Slot numbers with no selected setting are ignored, and an empty
            // array leads to no device calls and an OK result.
            var wasConnectedBeforeFunctionCall = ConnectIfNecessary();
            DeviceResult result;
            try
            {
                var w2100Function = new CW2100_FunctionNet((CBranelorUsbNet)this.meaDevice);

                var activeHeadstages = new List<int>();

                // Setting the samplingActiveState = false sets the next sampling state change in (Deepsleep) 16 cycles.
                // This sampling state change has to happen after the last sample that should be received by the USB device.
                foreach (var headstageSetting in this.W2100Settings.Settings.Values)
                {
                    // A selected setting whose slot appears in the array is kept. Two selected
                    // settings that share a slot are both added, and each one adds a UsbLatency to
                    // the deduction below.
                    if (!headstageSetting.W2100Selected ||
                        !headstageTimeSlots.Contains(headstageSetting.W2100TimeSlotNumber))
                    {
                        continue;
                    }

                    activeHeadstages.Add(headstageSetting.W2100TimeSlotNumber);
                }

                // Every sampling-off command is sent before any sleep command.
                foreach (var headstageTimeSlot in activeHeadstages)
                {
                    w2100Function.SetHeadstageSamplingActive(false, headstageTimeSlot);
                }
                
                // Setting sleep cycles.
                var cycles = (int)(((timeRangeInNs - activeHeadstages.Count * UsbLatency) * 0.001) / 16);
                // cycles is the time range minus one UsbLatency per active headstage, multiplied
                // by 0.001, divided by 16 and truncated by the int cast. For example, with 2
                // headstages, a UsbLatency of 1,000,000 and a range of 50,000,000, it is
                // (50,000,000 - 2,000,000) * 0.001 / 16 = 3000. A zero or negative result sends no
                // sleep command.
                if (cycles > 0)
                {
                    foreach (var h in activeHeadstages)
                    {
                        w2100Function.SetHeadstageToSleep((uint)cycles, h);
                    }
                }

                // OK is returned even when no headstage matched.
                result = DeviceResult.CreateOkResult();
            }
            catch (CUsbExceptionNet ex)
            {
                result = DeviceResult.CreateFailResult(ex.Message);
            }

            DisconnectIfNecessary(wasConnectedBeforeFunctionCall);
            return result;
        }

        /// <summary>
        /// Scans for W2100 headstages.
        /// </summary>
        /// <returns>Device result which can be checked via IsOK() to see if the function call succeeded.</returns>
        public DeviceResult ScanForW2100Headstages()
        {
            // The connection flag is kept for the DisconnectIfNecessary near the end, which runs
            // whatever the scan result.
            var wasConnectedBeforeFunctionCall = ConnectIfNecessary();
            List<(HeadStageIDType headstageId, int timeSlotNumber, bool headstageConnected)> headstageData;
            // headstageData holds selected headstages with their slot and connected = true, and
            // available ones with slot -1 and connected = false, all sorted by serial number.
            var deviceResult = this.IndicateHeadstageHardwareConnection(out headstageData);

            // we don't want old headstages to remain in the configuration
            var sortedDict = new SortedDictionary<string, WpaSetting>();
            // This runs even when the scan failed, so an empty list drops every stored setting.
            // Each serial number must appear once, because SortedDictionary.Add throws on a
            // repeated key.
            foreach (var currentHeadstageData in headstageData)
            {
                if (this.W2100Settings.Settings.ContainsKey(currentHeadstageData.headstageId.SN))
                {
                    sortedDict.Add(currentHeadstageData.headstageId.SN, this.W2100Settings.Settings[currentHeadstageData.headstageId.SN]);
                }
            }

            this.W2100Settings.Settings = sortedDict;

            // New defaults and IMU reads follow only after a successful scan.
            if (deviceResult.IsOK())
            {
                // DeviceID is filled in once and is not overwritten by later scans.
                if (this.W2100Settings.DeviceID == null)
                {
                    this.W2100Settings.DeviceID = this.DeviceID;
                }

                foreach (var currentHeadstageData in headstageData)
                {
                    // On the first sighting of a serial number, a fresh WpaSetting gets all
                    // channels selected, blue LED blinking, red LED off and its serial number. For
                    // an IMU headstage with a slot of 0 or more, the default IMU configuration is
                    // also written to the device.
                    if (!this.W2100Settings.Settings.ContainsKey(currentHeadstageData.headstageId.SN))
                    {
                        this.W2100Settings.Settings.Add(currentHeadstageData.headstageId.SN, new WpaSetting());
                        this.AddChannelSelection(currentHeadstageData.headstageId);
                        this.AddDefaultLedSettings(currentHeadstageData.headstageId);
                        this.AddWpaSerialNumber(currentHeadstageData.headstageId);
                        deviceResult = SetSamplingRateForWpaImuChannels(currentHeadstageData.headstageId, currentHeadstageData.timeSlotNumber, this.meaDevice);
                        if (!deviceResult.IsOK())
                        {
                            // A failed IMU write stops the loop, so this headstage and later ones
                            // skip SetSettingsForHeadstage and the IMU read-back, and the failure
                            // is returned.
                            break;
                        }
                    }

                    // Runs for known and new headstages alike, with the slot and connection state
                    // from this scan.
                    this.W2100Settings.SetSettingsForHeadstage(
                        currentHeadstageData.headstageId,
                        currentHeadstageData.timeSlotNumber,
                        currentHeadstageData.headstageConnected);

                    // The DeviceResult it returns does not affect the scan result.
                    SetAccelerationConfigurationForExistingConnectedHeadstage(currentHeadstageData.headstageId, currentHeadstageData.timeSlotNumber);
                }
            }

            // The unit-factor updates come after the disconnect and work from W2100Settings.
            DisconnectIfNecessary(wasConnectedBeforeFunctionCall);
            this.UpdatePhysicalUnitSettings();
            this.UpdateOptoStimPhysicalUnitSettings();
            return deviceResult;
        }

        /// <summary>
        /// This function updates the physical unit settings.
        /// </summary>
        private void UpdatePhysicalUnitSettings()
        {
            // Only the first headstage reporting an IMU sets the factors. If none reports one, all
            // four IMU factor sets keep their previous values.
            var imuInfo = this.W2100Settings.GetW2100ImuInfos().FindAll(infos => infos.HeadstageHasImu).FirstOrDefault();
            if (imuInfo == null)
            {
                return;
            }

            // base2 is half the ADC span, so a full-scale value times the factor equals the
            // configured range. With 16 ADC bits it is 32768: an 8000 mG range gives 8000 / 32768
            // = 0.244140625 per step, with exponent -3 in g, and a 2000 °/s range gives
            // 0.06103515625 °/s per step.
            double base2 = Math.Pow(2, imuInfo.ADCBits - 1);

            this.PhysicalUnitFactorsAcc.AdcZero = 0;
            this.PhysicalUnitFactorsAcc.NumberOfAdcBits = imuInfo.ADCBits;
            this.PhysicalUnitFactorsAcc.Exponent = -3;
            this.PhysicalUnitFactorsAcc.SetConversionFactor((decimal)(imuInfo.AccelerationRangeInMilliG / base2));
            this.PhysicalUnitFactorsAcc.Unit = "g";
            this.PhysicalUnitFactorsAcc.SampleRate = (decimal)imuInfo.CurrentSampleRate;

            this.PhysicalUnitFactorsGyro.AdcZero = 0;
            this.PhysicalUnitFactorsGyro.NumberOfAdcBits = imuInfo.ADCBits;
            this.PhysicalUnitFactorsGyro.Exponent = 0;
            this.PhysicalUnitFactorsGyro.SetConversionFactor((decimal)(imuInfo.GyroscopeRangeInDegreesPerSecond / base2));
            this.PhysicalUnitFactorsGyro.Unit = "°/s";
            this.PhysicalUnitFactorsGyro.SampleRate = (decimal)imuInfo.CurrentSampleRate;

            // The upsampled sets get the same bits, exponents and factors, but their sample rate
            // is left as it was.
            this.UpsampledPhysicalUnitFactorsAcc.AdcZero = 0;
            this.UpsampledPhysicalUnitFactorsAcc.NumberOfAdcBits = imuInfo.ADCBits;
            this.UpsampledPhysicalUnitFactorsAcc.Exponent = -3;
            this.UpsampledPhysicalUnitFactorsAcc.SetConversionFactor((decimal)(imuInfo.AccelerationRangeInMilliG / base2));
            this.UpsampledPhysicalUnitFactorsAcc.Unit = "g";

            this.UpsampledPhysicalUnitFactorsGyro.AdcZero = 0;
            this.UpsampledPhysicalUnitFactorsGyro.NumberOfAdcBits = imuInfo.ADCBits;
            this.UpsampledPhysicalUnitFactorsGyro.Exponent = 0;
            this.UpsampledPhysicalUnitFactorsGyro.SetConversionFactor((decimal)(imuInfo.GyroscopeRangeInDegreesPerSecond / base2));
            this.UpsampledPhysicalUnitFactorsGyro.Unit = "°/s";
        }

        /// <summary>
        /// This function updates the optical stimulation physical unit settings.
        /// </summary>
        private void UpdateOptoStimPhysicalUnitSettings()
        {
            // The first selected headstage with an opto-stimulation current channel only decides
            // whether to update; the values written below are fixed.
            var wpaSetting = this.W2100Settings.Settings.Values.ToList().FindAll(setting => setting.W2100Selected && setting.HasOptoStimCurrentChannel).FirstOrDefault();
            if (wpaSetting == null)
            {
                return;
            }

            this.PhysicalUnitFactorsOptoStim.AdcZero = 0;
            this.PhysicalUnitFactorsOptoStim.NumberOfAdcBits = 16;
            this.PhysicalUnitFactorsOptoStim.Exponent = -3;
            this.PhysicalUnitFactorsOptoStim.SetConversionFactor(1M);
            this.PhysicalUnitFactorsOptoStim.Unit = "A";
            // The sample rate is copied from the electrode factors, so those must be set first for
            // it to be current.
            this.PhysicalUnitFactorsOptoStim.SampleRate = this.PhysicalUnitFactorsElectrodes.SampleRate;
        }

        /// <summary>
        /// Scans for me2100 headstages.
        /// </summary>
        /// <param name="isDeserialized">Indicates whether the DataSource was deserialized.</param>
        /// <param name="isMe2100MultiInstance">Parameter for Me2100 devices.</param>
        /// <returns>Device result which can be checked via IsOK() to see if the function call succeeded.</returns>
        public DeviceResult ScanForMe2100Headstages(bool isDeserialized, bool isMe2100MultiInstance)
        {
            DeviceResult deviceResult;
            // Without deserialization, the settings come from DeviceID for its mode, the device is
            // not contacted, and the result is OK.
            if (!isDeserialized)
            {
                this.Me2100Settings = this.DeviceID.GetMe2100ScuSettingsForMode();
                deviceResult = DeviceResult.CreateOkResult();
            }
            else
            {
                var wasConnectedBeforeFunctionCall = ConnectIfNecessary();

                List<Me2100HeadstageSetting> headstageSettingList;
                // The scan result is tested here and is also the value the method returns.
                if ((deviceResult = Branelor.DeviceList.DeviceList.DoScanForMe2100Headstages(
                            this.meaDevice,
                            this.DeviceID,
                            out headstageSettingList,
                            isMe2100MultiInstance)).IsOK())
                {
                    // The branch follows the mode stored in Me2100Settings, not the
                    // isMe2100MultiInstance argument, which only goes to the scan.
                    if (this.Me2100Settings.IsMe2100MultiInstanceMode)
                    {
                        // In multi-instance mode, only the scanned headstage whose serial number
                        // equals the first stored key is kept. With no stored keys, an empty list
                        // is passed.
                        this.Me2100Settings.CreateHeadstageSettingsFromScan(
                            this.Me2100Settings.HeadstageSettings.Keys.Count > 0
                                ? headstageSettingList.Where(headstage =>
                                    headstage.SerialNumber == this.Me2100Settings.HeadstageSettings.Keys.First()).ToList()
                                : new List<Me2100HeadstageSetting>());
                        this.DeviceID.Me2100Settings = this.Me2100Settings;
                    }
                    else
                    {
                        this.Me2100Settings.CreateHeadstageSettingsFromScan(headstageSettingList);
                        this.DeviceID.Me2100Settings = this.Me2100Settings;
                    }
                }
                else
                {
                    // A failed scan leaves an empty headstage dictionary, which is shared with
                    // DeviceID just as on the success paths.
                    this.Me2100Settings.HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>();
                    this.DeviceID.Me2100Settings = this.Me2100Settings;
                }

                DisconnectIfNecessary(wasConnectedBeforeFunctionCall);
            }

            // GE2100 parameters are read on every path, whatever the scan result.
            if (this.DeviceID.IsGe2100Device())
            {
                this.GetGE2100Params();
            }

            return deviceResult;
        }

        /// <summary>
        /// Sets the default IMU configuration of the headstage.
        /// </summary>
        /// <param name="currentHeadstageData">The current headstage data.</param>
        /// <param name="timeSlotNumber">The time slot number of the headstage.</param>
        /// <param name="meaDevice">The device.</param>
        /// <returns>Execution result.</returns>
        private static DeviceResult SetSamplingRateForWpaImuChannels(HeadStageIDType currentHeadstageData, int timeSlotNumber, CMeaDeviceNet meaDevice)
        {
            // A headstage without an IMU returns OK with no device call. A negative slot, as for
            // headstages that are only available, runs the loop zero times and also returns OK.
            var startTimeSlot = timeSlotNumber;
            var endTimeSlot = 0;
            for (int actualTimeSlot = startTimeSlot; actualTimeSlot >= endTimeSlot; actualTimeSlot--)
            {
                if (!currentHeadstageData.HasIMU)
                {
                    return DeviceResult.CreateOkResult();
                }
                try
                {
                    // Enables accelerometer and gyroscope, then writes rate 1600, acceleration
                    // range 8000 and gyro range 2000 for the slot. The first USB error ends the
                    // sequence, and its message is returned.
                    var w2100Function = new CW2100_FunctionNet((CBranelorUsbNet)meaDevice);
                    w2100Function.SetAccelGyroEnabled(W2100_Accel_Gyro_Select_EnumNet.AccelGyro, timeSlotNumber);
                    w2100Function.SetAccelGyroDesiredRate(1600, timeSlotNumber);
                    w2100Function.SetAccelRange(8000, timeSlotNumber);
                    w2100Function.SetGyroRange(2000, timeSlotNumber);
                    return DeviceResult.CreateOkResult();
                }
                catch (CUsbExceptionNet ex)
                {
                    return DeviceResult.CreateFailResult(ex.Message);
                }
            }

            return DeviceResult.CreateOkResult();
        }

        /// <summary>
        /// Reads the IMU configuration of the headstage into its settings.
        /// </summary>
        /// <param name="currentHeadstageData">The current headstage data.</param>
        /// <param name="timeSlotNumber">The time slot number of the headstage.</param>
        /// <returns>Execution result.</returns>
        private DeviceResult SetAccelerationConfigurationForExistingConnectedHeadstage(
            HeadStageIDType currentHeadstageData,
            int timeSlotNumber)
        {
            DeviceResult result;
            // A negative slot or a missing IMU zeroes the stored IMU values and marks the IMU Off
            // without touching the device. Either way, the serial number must already be a key in
            // W2100Settings.Settings, because the indexer is used with it.
            if (timeSlotNumber < 0 || !currentHeadstageData.HasIMU)
            {
                this.W2100Settings.Settings[currentHeadstageData.SN].ImuDesiredSampleRate = 0;
                this.W2100Settings.Settings[currentHeadstageData.SN].ImuCurrentSampleRate = 0;
                this.W2100Settings.Settings[currentHeadstageData.SN].ImuStatus = EnW2100ImuStatusType.Off;
                this.W2100Settings.Settings[currentHeadstageData.SN].AccelerationRangeInMilliG = 0;
                this.W2100Settings.Settings[currentHeadstageData.SN].GyroscopeRangeInDegreesPerSecond = 0;
                result = DeviceResult.CreateOkResult();
            }
            else
            {
                try
                {
                    var w2100Function = new CW2100_FunctionNet((CBranelorUsbNet)this.meaDevice);
                    var wpaSetting = this.W2100Settings.Settings[currentHeadstageData.SN];
                    // Values are read from the headstage one at a time, so a USB error part-way
                    // leaves the earlier values already stored.
                    wpaSetting.ImuDesiredSampleRate = w2100Function.GetAccelGyroDesiredRate(timeSlotNumber);
                    this.W2100Settings.Settings[currentHeadstageData.SN].ImuCurrentSampleRate = w2100Function.GetAccelGyroCurrentRate(timeSlotNumber);
                    this.W2100Settings.Settings[currentHeadstageData.SN].ImuStatus = this.ConvertW2100ImuStatus(w2100Function.GetAccelGyroEnabled(timeSlotNumber));
                    this.W2100Settings.Settings[currentHeadstageData.SN].AccelerationRangeInMilliG = w2100Function.GetAccelRange(timeSlotNumber);
                    this.W2100Settings.Settings[currentHeadstageData.SN].GyroscopeRangeInDegreesPerSecond = w2100Function.GetGyroRange(timeSlotNumber);
                    result = DeviceResult.CreateOkResult();
                }
                catch (CUsbExceptionNet ex)
                {
                    result = DeviceResult.CreateFailResult(ex.Message);
                }
            }

            // Refreshes the unit factors on every path, including after a USB failure.
            this.UpdatePhysicalUnitSettings();
            return result;
        }

        /// <summary>
        /// Converts the w2100 imu status specified in the CW2100_Fucntion.
        /// </summary>
        /// <param name="imuStatusNet">The imu status net.</param>
        /// <returns>Converted EnW2100ImuStatusType status.</returns>
        private EnW2100ImuStatusType ConvertW2100ImuStatus(W2100_Accel_Gyro_Select_EnumNet imuStatusNet)
        {
            // Off and any value not listed here both map to Off.
            switch (imuStatusNet)
            {
                case W2100_Accel_Gyro_Select_EnumNet.Accel:
                    return EnW2100ImuStatusType.Accel;
                case W2100_Accel_Gyro_Select_EnumNet.Gyro:
                    return EnW2100ImuStatusType.Gyro;
                case W2100_Accel_Gyro_Select_EnumNet.AccelGyro:
                    return EnW2100ImuStatusType.AccelGyro;
                case W2100_Accel_Gyro_Select_EnumNet.Off:
                default:
                    return EnW2100ImuStatusType.Off;
            }
        }

        /// <summary>
        /// Adds the default led settings.
        /// </summary>
        /// <param name="currentHeadstageData">The current headstage data.</param>
        private void AddDefaultLedSettings(HeadStageIDType currentHeadstageData)
        {
            // These are stored settings only; nothing is written to the device here.
            this.W2100Settings.Settings[currentHeadstageData.SN].BlueLedState = EnWpaLedState.Blinking;
            this.W2100Settings.Settings[currentHeadstageData.SN].RedLedState = EnWpaLedState.Off;
        }

        /// <summary>
        /// Adds the channel selection.
        /// </summary>
        /// <param name="currentHeadstageData">The current headstage data.</param>
        private void AddChannelSelection(HeadStageIDType currentHeadstageData)
        {
            // One true per analog channel selects every channel; a headstage that reports 0
            // channels gets an empty list.
            this.W2100Settings.Settings[currentHeadstageData.SN].ChannelSelection = Enumerable.Repeat(true, currentHeadstageData.NumberOfAnalogChannels).ToList();
        }

        /// <summary>
        /// Sets the wpa serial number.
        /// </summary>
        /// <param name="currentHeadstageData">The current headstage data.</param>
        private void AddWpaSerialNumber(HeadStageIDType currentHeadstageData)
        {
            // Copies the dictionary key into the setting, so the setting carries its own serial
            // number.
            this.W2100Settings.Settings[currentHeadstageData.SN].SerialNumber = currentHeadstageData.SN;
        }

        /// <summary>
        /// Indicates the headstage hardware connection.
        /// </summary>
        /// <param name="headstageLedData">The headstage ids with their time slot numbers (-1 if not selected) and connection states.</param>
        /// <returns>Device result which can be checked via IsOK() to see if the function call succeeded.</returns>
        private DeviceResult IndicateHeadstageHardwareConnection(out List<(HeadStageIDType headstageId, int timeSlotNumber, bool headstageConnected)> headstageLedData)
        {
            // The out list is created before the try, so on a USB error the caller gets the
            // entries gathered so far along with a failed result.
            headstageLedData = new List<(HeadStageIDType headstageId, int timeSlotNumber, bool headstageConnected)>();
            try
            {
                var w2100Function = new CW2100_FunctionNet((CBranelorUsbNet)this.meaDevice);
                // In multi-headstage mode every slot below MaxTimeSlotNrForW2100MultiHeadstageMode
                // is polled; otherwise only slot 0 is.
                int numSlots = W2100Settings.MultiHeadstageMode ? MaxTimeSlotNrForW2100MultiHeadstageMode : 1;

                for (int slot = 0; slot < numSlots; slot++)
                {
                    var headstageState = w2100Function.GetSelectedHeadstageState(slot);
                    // Slots whose ID reads 65535 are skipped; the others enter the list as
                    // connected, with their slot number.
                    if (headstageState.IdType.ID != 65535)
                    {
                        headstageLedData.Add(new ValueTuple<HeadStageIDType, int, bool>(
                            headstageState.IdType,
                            slot,
                            true));
                    }
                }

                // Headstages from GetAvailableHeadstages(30) are added with slot -1 and marked as
                // not connected.
                var availableHeadstages = w2100Function.GetAvailableHeadstages(30);
                for (int i = 0; i < availableHeadstages.Length; i++)
                {
                    headstageLedData.Add(new ValueTuple<HeadStageIDType, int, bool>(
                        availableHeadstages[i],
                        -1,
                        false));
                }

                // sort List by SN
                headstageLedData.Sort((a, b) => a.headstageId.SN.CompareTo(b.headstageId.SN));

                // The sort uses string.CompareTo on serial numbers. An empty list is reported as a
                // failure rather than as an empty success.
                return headstageLedData.Count > 0 ? DeviceResult.CreateOkResult() : DeviceResult.CreateFailResult("no headstage found");
            }
            catch (CUsbExceptionNet ex)
            {
                return DeviceResult.CreateFailResult(ex.Message);
            }
        }

        /// <summary>
        /// Sets the stimulation layout configuration.
        /// </summary>
        /// <param name="numberOfArrays">The number of arrays.</param>
        public void SetStimulationLayoutConfiguration(int numberOfArrays)
        {
            // Single is the default: 1 and any count other than 6 or 9 select it. For example, 4
            // falls through to default, fails the 9 test and stays Single.
            StimulationLayoutConfigurationEnumNet stimulationLayoutConfigurationEnum = StimulationLayoutConfigurationEnumNet.Single;
            switch (numberOfArrays)
            {
                case 1:
                    stimulationLayoutConfigurationEnum = StimulationLayoutConfigurationEnumNet.Single;
                    break;
                case 6:
                    stimulationLayoutConfigurationEnum = StimulationLayoutConfigurationEnumNet.SixWell;
                    break;
                default:
                    if (numberOfArrays == 9)
                    {
                        stimulationLayoutConfigurationEnum = StimulationLayoutConfigurationEnumNet.NineWell;
                    }

                    break;
            }

            // After the layout write, spike detection is switched on only if realtimeFeedbackOn is
            // set, and the result of that switch is discarded.
            var wasConnectedBeforeFunctionCall = ConnectIfNecessary();
            new CMEA2100x256FunctionNet(meaDevice).SetLayoutConfiguration(stimulationLayoutConfigurationEnum);
            this.SwitchOnOffSpikeDetectionAmplifierTest(true, realtimeFeedbackOn, out _);
            DisconnectIfNecessary(wasConnectedBeforeFunctionCall);
        }

        /// <summary>
        /// Gets the stimulation layout configuration.
        /// </summary>
        /// <returns>The configured stimulation layout configuration.</returns>
        public EnStimulationLayoutConfiguration GetStimulationLayoutConfiguration()
        {
            // Disconnects right after reading, before the mapping; a USB error returns Unknown
            // instead of throwing.
            var wasConnectedBeforeFunctionCall = ConnectIfNecessary();
            try
            {
                var stimulationLayoutConfigurationEnum = new CMEA2100x256FunctionNet(meaDevice).GetLayoutConfiguration();
                DisconnectIfNecessary(wasConnectedBeforeFunctionCall);

                // Any layout value other than the three listed stays Unknown.
                EnStimulationLayoutConfiguration configuration = EnStimulationLayoutConfiguration.Unknown;
                switch (stimulationLayoutConfigurationEnum)
                {
                    case StimulationLayoutConfigurationEnumNet.Single:
                        configuration = EnStimulationLayoutConfiguration.SingleWell;
                        break;
                    case StimulationLayoutConfigurationEnumNet.SixWell:
                        configuration = EnStimulationLayoutConfiguration.SixWell;
                        break;
                    case StimulationLayoutConfigurationEnumNet.NineWell:
                        configuration = EnStimulationLayoutConfiguration.NineWell;
                        break;
                }

                return configuration;
            }
            catch (CUsbExceptionNet)
            {
                return EnStimulationLayoutConfiguration.Unknown;
            }
        }

        /// <summary>
        /// Switches the spike detection of the realtime feedback on, if realtime feedback is on,
        /// or off.
        /// </summary>
        private void SwitchOnOffSpikeDetectionAmplifierTest(bool on, bool realtimeFeedbackOnOff, out DeviceResult result)
        {
            // Starts as OK and is replaced only if the feedback write throws.
            result = DeviceResult.CreateOkResult();
            try
            {
                // Writes 1 only when both on and realtimeFeedbackOnOff are true, else 0. For
                // example, on = true with feedback off writes 0, which is how
                // SetStimulationLayoutConfiguration leaves spike detection off.
                meaDevice.MeaFeedbackFunctionNet.FeedbackSetFeedback((byte)(on && realtimeFeedbackOnOff ? 1 : 0), 0xFFFF, 0);
            }
            catch (CUsbExceptionNet ex)
            {
                result = DeviceResult.CreateFailResult("Could not switch the spike detection: " + ex.Message);
            }
        }

        /// <summary>
        /// Wakes the selected W2100 headstages: their sampling is switched on. USB errors are
        /// ignored; the caller goes on with the wake-up.
        /// </summary>
        private void EnterActiveState()
        {
            try
            {
                // Only selected settings are woken, each by its stored slot number. A USB error on
                // one headstage ends the loop, so later selected headstages are not switched on.
                var w2100Function = new CW2100_FunctionNet((CBranelorUsbNet)this.meaDevice);
                foreach (var setting in this.W2100Settings.Settings.Values.Where(s => s.W2100Selected))
                {
                    w2100Function.SetHeadstageSamplingActive(true, setting.W2100TimeSlotNumber);
                }
            }
            catch (CUsbExceptionNet)
            {
            }
        }

        /// <summary>
        /// Restarts the time stamp bookkeeping at the given stamp, so the gap of a suspend is not
        /// taken for lost data.
        /// </summary>
        private void ResetTimeTable(long timeStamp)
        {
            // All three previous stamps get the same value, so the electrode, digital and quality
            // checks restart from one common point.
            prevTimeStampElectrodes = timeStamp;
            prevTimeStampDigital = timeStamp;
            prevTimeStampQuality = timeStamp;
        }
    }
}
