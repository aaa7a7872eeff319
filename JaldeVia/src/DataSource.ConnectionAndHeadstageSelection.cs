/*
 * Manages the link between the data source and its acquisition device. It creates the device
 * object for the configured bus, connects and disconnects it, and sends the device its sample
 * rate, reference electrode, digital out, LED, channel selection, audio and headstage selection
 * settings. Most device-facing methods wrap their work between ConnectIfNecessary and
 * DisconnectIfNecessary, handing the returned flag back so that the connection state is restored
 * when the call ends. Several calls go to the digital-out and wireless helpers, which get these
 * two methods as delegates. In most methods a CUsbExceptionNet becomes a failed DeviceResult
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Branelor.DeviceTools;
using Branelor.DeviceList;
using Branelor.Usb;
using System.Threading;

namespace JaldeVia
{
    /// <summary>
    /// Class representing the data that are read from the special Mea data source.
    /// </summary>
    public partial class DataSource : IDisposable
    {
        #region Public functions

        /// <summary>
        /// Builds the device object for the configured bus and hands it the data and message
        /// callbacks. A bus value other than the two handled leaves meaDevice as it was. Connect,
        /// IsConnected and Dispose all act on the object created here, and Connect reports "No
        /// device" while it is null.
        /// </summary>
        public void CreateDevice()
        {
            switch (Property.DeviceDataSourceBus)
            {
                case EnDataSourceBus.BRANELOR_INTERFACE_BOARD:
                    this.meaDevice = new CMC_CardDeviceNet(OnEvtData, OnEvtMsg);
                    break;
                case EnDataSourceBus.USB:
                    this.meaDevice = new CMeaUSBDeviceNet(OnEvtData, OnEvtMsg);
                    break;
            }
        }

        public void DisposeDevice()
        {
            // Only drops the reference: Dispose is not called on the device here, unlike
            // Dispose(bool). Afterwards IsConnected returns false and Connect fails with "No
            // device".
            this.meaDevice = null;
        }

        public void UpdateOffset()
        {
            // Only sets the flag that requests an offset measurement; nothing is sent to the
            // device by this method.
            this.measureOffsetOn = true;
        }

        public bool IsConnected()
        {
            // The null check comes first, so a device that was never created or was dropped reads
            // as not connected instead of throwing.
            return this.meaDevice != null && meaDevice.IsConnected();
        }

        /// <summary>
        /// A rate of 0 is treated as 1000. With toDevice false any rate is stored and true is
        /// returned. With toDevice true the rate must be in Property.SampleRates; otherwise the
        /// fallback (1000 on a W2100, else the default every device handles) is stored and sent,
        /// and false is returned. Example: toDevice true, 25000 not in the list, W2100 device: 1000
        /// is stored and sent, result false.
        /// </summary>
        public bool SetSampleRate(decimal sampleRate, bool toDevice)
        {
            bool isOk;
            decimal newSampleRate = DefaultSampleRateWhichAllDevicesCanHandle;

            if (sampleRate == 0)
            {
                sampleRate = 1000;
            }
            if (DeviceID.IsW2100Device())
            {
                // W2100 device falls back to a sample rate of 1 kHz.
                newSampleRate = 1000;
            }
            if (!toDevice)
            {
                isOk = true;
                newSampleRate = sampleRate;
            }
            else
            {
                if (this.Property.SampleRates.Contains((sampleRate)))
                {
                    newSampleRate = sampleRate;
                    isOk = true;
                }
                else
                {
                    isOk = false;
                }
            }

            // The rate is stored and given to all six conversion-factor sets, auxiliary, digital,
            // opto-stim and the upsampled accelerometer and gyro included, before any device
            // access, so these local values change even if the device cannot be reached.
            this.Property.SampleRateElectrodes = newSampleRate;
            this.PhysicalUnitFactorsElectrodes.SetSampleRate(this.Property.SampleRateElectrodes);
            this.PhysicalUnitFactorsAuxiliary.SetSampleRate(this.Property.SampleRateElectrodes);
            this.PhysicalUnitFactorsDigital.SetSampleRate(this.Property.SampleRateElectrodes);
            this.PhysicalUnitFactorsOptoStim.SetSampleRate(this.Property.SampleRateElectrodes);
            this.UpsampledPhysicalUnitFactorsAcc.SetSampleRate(this.Property.SampleRateElectrodes);
            this.UpsampledPhysicalUnitFactorsGyro.SetSampleRate(this.Property.SampleRateElectrodes);

            if (toDevice)
            {
                bool connected = this.ConnectIfNecessary();

                // If the connection could not be made, nothing is sent, but the locally stored
                // rate stays changed and the return value still reflects only the list check.
                if (this.meaDevice.IsConnected())
                {
                    // The decimal rate is truncated to int, and the target is picked by the
                    // virtual device or SCU headstage connector index of the device ID.
                    this.meaDevice.SetSamplerate(
                        (int)this.Property.SampleRateElectrodes,
                        1,
                        (uint)this.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex()
                        );
                }

                this.DisconnectIfNecessary(connected);
            }

            return isOk;
        }


        /// <summary>
        /// Gets the current sample rate of the device.
        /// </summary>
        /// <returns>The sample in Hz</returns>
        public decimal GetSampleRate()
        {
            return this.Property.SampleRateElectrodes;
        }


        /// <summary>
        /// Sets the user defined gain.
        /// </summary>
        /// <param name="gain">The gain in Volt/Volt</param>
        public void SetUserDefinedGainForElectrodes(decimal gain)
        {
            this.Property.UserDefinedGainElectrodeGroup = gain;
            // The stored gain and the electrode group's resolution per digit together give the new
            // conversion factor, so both must be current when this runs.
            this.PhysicalUnitFactorsElectrodes.SetUserDefinedGainAndUpdateConversionFactor(gain,
                this.Property.ResolutionPerDigitInPicoVoltElectrodeGroup);
        }

        /// <summary>
        /// Returns the user defined gain.
        /// </summary>
        /// <param name="fromInitialize">False: the internal value is returned. True: the value 
        /// from the device is returned.</param>
        /// <returns>The gain in Volt/Volt</returns>
        public decimal GetUserDefinedGainForElectrodes(bool fromInitialize)
        {
            // With fromInitialize true the default gain is returned and the stored user gain is
            // neither read nor changed.
            if (fromInitialize)
            {
                return this.GetDefaultGainForElectrodes();
            }
            return this.PhysicalUnitFactorsElectrodes.UserDefinedGain; // just return internal value
        }

        /// <summary>
        /// Connects to the device.
        /// </summary>
        /// <returns></returns>
        public DeviceResult Connect()
        {
            if (this.meaDevice != null)
            {
                try
                {
                    // A CUsbExceptionNet from the device list lookup is swallowed so that
                    // listEntry stays null and the call reports "Device not found" with the device
                    // name.
                    CBranelorUsbListEntryNet listEntry = null;
                    try
                    {
                        listEntry = Branelor.DeviceList.DeviceList.GetListEntryForDeviceID(this.DeviceID, DeviceEnumNet.BRANELOR_ALL_DEVICES);
                    }
                    catch (CUsbExceptionNet)
                    {
                        // Intentionally does nothing.
                    }

                    DeviceResult failResult;
                    if (listEntry != null)
                    {
                        // The lock mask comes from the device configuration; a result of 0 is
                        // success and any other code is reported in hex, for example 31 becomes
                        // "1F".
                        uint result = this.meaDevice.Connect(listEntry, this.DeviceID.PropDeviceConfig.LockMaskDataSource);
                        if (result == 0)
                        {
                            return DeviceResult.CreateOkResult();
                        }

                        failResult = DeviceResult.CreateFailResult(string.Format("Connect failed, result: {0:X}", result));
                    }
                    else
                    {
                        failResult = DeviceResult.CreateFailResult("Device not found: " + this.DeviceID.DeviceName);
                    }

                    // Both failure paths disconnect before returning, so a failed Connect does not
                    // leave a half-open device behind.
                    this.meaDevice.Disconnect();
                    return failResult;
                }
                catch (CUsbExceptionNet refEx)
                {
                    return DeviceResult.CreateFailResult(refEx.Message);
                }

            }
            return DeviceResult.CreateFailResult("No device");
        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        public void Disconnect()
        {
            // Does nothing without a device object, and USB errors while disconnecting are
            // ignored, so this can be called in cleanup paths without a check.
            if (this.meaDevice != null)
            {
                try
                {
                    this.meaDevice.Disconnect();
                }
                catch (CUsbExceptionNet)
                {
                    // Intentionally does nothing.
                }
            }
        }

        /// <summary>
        /// returns a list of strings containing hardware and firmware version information.
        /// </summary>
        /// <returns></returns>
        public List<FirmwareInfo> GetFirmwareInfo()
        {
            List<FirmwareInfo> list = new List<FirmwareInfo>();

            bool connected = this.ConnectIfNecessary();

            try
            {
                // The loop body runs at most once because of the break; it only acts as a guard,
                // so a device that is not connected yields an empty list.
                while (this.meaDevice.IsConnected())
                {
                    DriverVersionNet driverVersion = this.meaDevice.GetVersion();

                    // One FirmwareInfo per version entry, pairing the destination name with its
                    // version string at the same index.
                    for (uint i = 0; i < driverVersion.GetNumEntries(); ++i)
                    {
                        FirmwareInfo fi = new FirmwareInfo(driverVersion.GetDestinationName(i), driverVersion.GetVersionString(i));
                        list.Add(fi);
                    }

                    break;
                }
            }
            finally
            {
                // The finally block restores the connection state even when reading the version
                // throws; the exception itself still reaches the caller.
                this.DisconnectIfNecessary(connected);
            }

            return list;
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed device object is released, and only when called with disposing true.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing && this.meaDevice != null)
            {
                this.meaDevice.Dispose();
            }
        }

        public DeviceResult SetMe2100ReferenceElectrodeSwitchState(int hsIndex, EnMe2100ReferenceElectrodeSwitchPosition switchPos)
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            bool connected = this.ConnectIfNecessary();
            // A device that is missing or could not be connected is not treated as an error here:
            // the OK result is returned unchanged and nothing is sent.
            if (this.meaDevice == null || !this.meaDevice.IsConnected())
            {
                // Nothing to do.
            }
            else
            {
                try
                {
                    // The SCU function wrapper is built on the current device object for this one
                    // call; hsIndex is passed as uint.
                    CSCUFunctionNet scuFunctionNet = new CSCUFunctionNet(this.meaDevice);
                    scuFunctionNet.SetReferenceElectrodeSwitchState((uint)hsIndex, this.ConvertEnMe2100ReferenceElectrodeSwitchPositionEnumToNet(switchPos));
                }
                catch (CUsbExceptionNet ex)
                {
                    res = DeviceResult.CreateFailResult("Error SetMe2100DigitalOutStartStopTriggerSource: " + ex.Message);
                }
            }

            this.DisconnectIfNecessary(connected);

            return res;
        }

        public DeviceResult SetMe2100ReferenceElectrodeMode(int hsIndex, EnMe2100ReferenceElectrodeMode mode)
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            bool connected = this.ConnectIfNecessary();
            // Same pattern as the switch-state setter: no device or no connection gives an OK
            // result and sends nothing.
            if (this.meaDevice == null || !this.meaDevice.IsConnected())
            {
                // Nothing to do.
            }
            else
            {
                try
                {
                    CSCUFunctionNet scuFunctionNet = new CSCUFunctionNet(this.meaDevice);
                    scuFunctionNet.SetReferenceElectrodeMode((uint)hsIndex, this.ConvertEnMe2100ReferenceElectrodeModeEnumToNet(mode));
                }
                catch (CUsbExceptionNet ex)
                {
                    res = DeviceResult.CreateFailResult("Error SetMe2100DigitalOutStartStopTriggerSource: " + ex.Message);
                }
            }

            this.DisconnectIfNecessary(connected);

            return res;
        }

        /// <summary>
        /// The digital out helper gets ConnectIfNecessary and DisconnectIfNecessary as delegates,
        /// so it wraps its own device access the same way the methods here do; the next three
        /// methods do the same for the other device types.
        /// </summary>
        public DeviceResult SetMea2100DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
        {
            return this.dataSourceDigitalOut.SetMea2100DigitalOutStimulatorStartStop(
                digitalOutChannel, start, this.ConnectIfNecessary, this.DisconnectIfNecessary);
        }

        public DeviceResult SetMea2100_256_DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
        {
            return this.dataSourceDigitalOut.SetMea2100_256_DigitalOutStimulatorStartStop(
                digitalOutChannel, start, this.ConnectIfNecessary, this.DisconnectIfNecessary);
        }

        public DeviceResult SetMe2100DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
        {
            return this.dataSourceDigitalOut.SetMe2100DigitalOutStimulatorStartStop(
                digitalOutChannel, start, this.ConnectIfNecessary, this.DisconnectIfNecessary);
        }

        public DeviceResult SetW2100DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
        {
            return this.dataSourceDigitalOut.SetW2100DigitalOutStimulatorStartStop(
                digitalOutChannel, start, this.ConnectIfNecessary, this.DisconnectIfNecessary);
        }

        /// <summary>
        /// Downloads the pulse pattern of the digital out stimulator of a digital output: the
        /// level of each segment and its duration.
        /// </summary>
        public DeviceResult DownloadDigitalOutStimulatorData(int digitalOutChannel, int[] values, ulong[] durations)
        {
            // values and durations describe the pattern segment by segment, a level and its
            // duration at the same index.
            DeviceResult result = DeviceResult.CreateOkResult();
            bool wasConnected = this.ConnectIfNecessary();
            // Only a CBranelorUsbDacqNet device accepts stimulator data; any other device type, or
            // one that is not connected, gets the "not connected" failure.
            if (this.meaDevice is CBranelorUsbDacqNet dacq && dacq.IsConnected())
            {
                try
                {
                    dacq.SetDigitalOutStimulatorData(digitalOutChannel, values, durations);
                }
                catch (CUsbExceptionNet exc)
                {
                    result = DeviceResult.CreateFailResult("Error DownloadDigitalOutStimulatorData: " + exc.Message);
                }
            }
            else
            {
                result = DeviceResult.CreateFailResult("DownloadDigitalOutStimulatorData: the device is not connected.");
            }

            this.DisconnectIfNecessary(wasConnected);
            return result;
        }

        /// <summary>
        /// Electrode8, 16, 24 and 32 map to Position1 to Position4 in that order, and Reference
        /// maps to ShortCircuit; any other value falls back to Position1.
        /// </summary>
        private ReferenceElectrodeSwitchPositionEnumNet ConvertEnMe2100ReferenceElectrodeSwitchPositionEnumToNet(EnMe2100ReferenceElectrodeSwitchPosition position)
        {
            switch (position)
            {
                case EnMe2100ReferenceElectrodeSwitchPosition.Electrode8:
                    return ReferenceElectrodeSwitchPositionEnumNet.Position1;
                case EnMe2100ReferenceElectrodeSwitchPosition.Electrode16:
                    return ReferenceElectrodeSwitchPositionEnumNet.Position2;
                case EnMe2100ReferenceElectrodeSwitchPosition.Electrode24:
                    return ReferenceElectrodeSwitchPositionEnumNet.Position3;
                case EnMe2100ReferenceElectrodeSwitchPosition.Electrode32:
                    return ReferenceElectrodeSwitchPositionEnumNet.Position4;
                case EnMe2100ReferenceElectrodeSwitchPosition.Reference:
                    return ReferenceElectrodeSwitchPositionEnumNet.ShortCircuit;
            }

            return ReferenceElectrodeSwitchPositionEnumNet.Position1;
        }

        /// <summary>
        /// Each mode maps to the member of the same name; any other value falls back to
        /// ReferenceElectrode.
        /// </summary>
        private ReferenceElectrodeModeEnumNet ConvertEnMe2100ReferenceElectrodeModeEnumToNet(EnMe2100ReferenceElectrodeMode mode)
        {
            switch (mode)
            {
                case EnMe2100ReferenceElectrodeMode.ReferenceElectrode:
                    return ReferenceElectrodeModeEnumNet.ReferenceElectrode;
                case EnMe2100ReferenceElectrodeMode.ChannelLocalReferenced:
                    return ReferenceElectrodeModeEnumNet.ChannelLocalReferenced;
                case EnMe2100ReferenceElectrodeMode.Unused0:
                    return ReferenceElectrodeModeEnumNet.Unused0;
                case EnMe2100ReferenceElectrodeMode.Unused1:
                    return ReferenceElectrodeModeEnumNet.Unused1;
            }

            return ReferenceElectrodeModeEnumNet.ReferenceElectrode;
        }


        /// <summary>
        /// Only the local WPA selection changes; ApplyWpaSelectedChannels sends it to the device.
        /// </summary>
        public void SelectWpaChannel(int hardwareID, bool selected)
        {
            this.WpaSettings.SetChannelSelected(selected, hardwareID);
        }

        public void SelectW2100Channel(string serialNumber, int hardwareID, bool selected)
        {
            this.W2100Settings.SetChannelSelected(serialNumber, selected, hardwareID);
        }

        /// <summary>
        /// The selection is written both to the data source's settings and to the copy held by the
        /// device ID, so the two stay in step.
        /// </summary>
        public void SelectMe2100Channel(string serialNumber, int hardwareID, bool selected)
        {
            this.Me2100Settings.SetChannelSelected(serialNumber, selected, hardwareID);
            this.DeviceID.Me2100Settings.SetChannelSelected(serialNumber, selected, hardwareID);
        }

        /// <summary>
        /// Sets the red LED state of a W2100 head stage.
        /// </summary>
        /// <param name="timeSlotNr">The time slot of the head stage</param>
        /// <param name="ledState">The LED state</param>
        /// <returns></returns>
        public DeviceResult SetWpaRedLedState(int timeSlotNr, EnWpaLedState ledState)
        {
            return this.dataSourceWireless.SetWpaRedLedState(
                timeSlotNr, ledState, this.ConnectIfNecessary, this.DisconnectIfNecessary);
        }

        /// <summary>
        /// Sets the LED states for the selected head stage.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public DeviceResult SetW2100LedStatesForSelectedHeadstage(string serialNumber)
        {
            // One connection is opened around both LED calls, and the time slot comes from the
            // headstage's settings entry, so it must be set before this runs.
            bool connected = this.ConnectIfNecessary();

            DeviceResult res = this.SetW2100BlueLedState(
                this.W2100Settings.Settings[serialNumber].W2100TimeSlotNumber,
                this.W2100Settings.GetBlueLedState(serialNumber));

            this.SetW2100RedLedState(
                this.W2100Settings.Settings[serialNumber].W2100TimeSlotNumber,
                this.W2100Settings.GetRedLedState(serialNumber));


            this.DisconnectIfNecessary(connected);

            return DeviceResult.CreateOkResult();
        }


        public DeviceResult SetW2100ChannelsForSelectedHeadstage(string serialNumber)
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            // The selection is turned into one byte per channel, 1 for selected and 0 for not,
            // sized to the channels of one headstage.
            bool[] channelSelected = this.W2100Settings.GetSelectedChannels(serialNumber);
            byte[] selectedChannelsPerGroup = new byte[W2100ChannelConfiguration.ElectrodeChannelsPerHS];
            for (int i = 0; i < channelSelected.Length; i++)
            {
                selectedChannelsPerGroup[i] = (byte)(channelSelected[i] ? 1 : 0);
            }
            // If fewer flags are stored than a headstage has channels, the rest are sent as
            // inactive; for example 20 flags with 32 channels per headstage leave bytes 20 to 31
            // at 0.
            for (int i = channelSelected.Length; i < W2100ChannelConfiguration.ElectrodeChannelsPerHS; i++)
            {
                // Missing entries are decoded that they are inactive.
                selectedChannelsPerGroup[i] = 0;
            }

            bool connected = this.ConnectIfNecessary();
            try
            {
                CW2100_FunctionNet w2100Function = new CW2100_FunctionNet(this.meaDevice);
                // The bytes go to the time slot stored for this headstage, then the local
                // electrode channel group is brought in line with the same selection.
                w2100Function.SetSelectedChannels(selectedChannelsPerGroup, this.W2100Settings.Settings[serialNumber].W2100TimeSlotNumber);
                this.GetSampleRate();


                // Setting the electrode channel map.
                this.ApplyHardwareSelectedChannels();
            }
            catch (CUsbExceptionNet e)
            {
                res = DeviceResult.CreateFailResult("Error setting selected channels: " + e.Message);
            }

            this.DisconnectIfNecessary(connected);

            return res;
        }

        public DeviceResult GetW2100NumberOfAudioChannels(out int numChannels)
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            bool connected = this.ConnectIfNecessary();

            try
            {
                CW2100_FunctionNet f = new CW2100_FunctionNet(this.meaDevice);
                // The channel count is the length of the array the device returns.
                CW2100_FunctionNet.AudioChannelsNet[] inputChannel = f.GetAudioChannels();

                numChannels = inputChannel.Length;
            }
            catch (CUsbExceptionNet e)
            {
                res = DeviceResult.CreateFailResult("Error setting selected channels: " + e.Message);
                numChannels = 2; /* 2 stereo channels is default value */
            }

            this.DisconnectIfNecessary(connected);

            return res;
        }

        /// <summary>
        /// hs picks the headstage (0 to 3 map to H1 to H4) and receiver picks the group (0 to
        /// Group1, 1 to Group2); for example hs 2 and receiver 1 give DacqChannelGroup2H3. Any
        /// value outside these ranges falls back to DacqChannelGroup1H1.
        /// </summary>
        private W2100DacqGroupChannelEnumNet GetAudioChannel(int receiver, int hs)
        {
            switch (hs)
            {
                case 0:
                    {
                        switch (receiver)
                        {
                            case 0:
                                return W2100DacqGroupChannelEnumNet.DacqChannelGroup1H1;
                            case 1:
                                return W2100DacqGroupChannelEnumNet.DacqChannelGroup2H1;
                        }
                        break;
                    }
                case 1:
                    {
                        switch (receiver)
                        {
                            case 0:
                                return W2100DacqGroupChannelEnumNet.DacqChannelGroup1H2;
                            case 1:
                                return W2100DacqGroupChannelEnumNet.DacqChannelGroup2H2;
                        }
                        break;
                    }
                case 2:
                    {
                        switch (receiver)
                        {
                            case 0:
                                return W2100DacqGroupChannelEnumNet.DacqChannelGroup1H3;
                            case 1:
                                return W2100DacqGroupChannelEnumNet.DacqChannelGroup2H3;
                        }
                        break;
                    }
                case 3:
                    {
                        switch (receiver)
                        {
                            case 0:
                                return W2100DacqGroupChannelEnumNet.DacqChannelGroup1H4;
                            case 1:
                                return W2100DacqGroupChannelEnumNet.DacqChannelGroup2H4;
                        }
                        break;
                    }
            }

            return W2100DacqGroupChannelEnumNet.DacqChannelGroup1H1;

        }

        public DeviceResult SetW2100AudioConfig(List<int> receiv, List<int> hs, List<int> channelIndex, List<int> volume)
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            bool connected = this.ConnectIfNecessary();

            try
            {
                int numChannels;
                // The status of the count query is not checked; on failure it reports the default
                // of 2 channels, which then drives the loop.
                this.GetW2100NumberOfAudioChannels(out numChannels);
                CW2100_FunctionNet f = new CW2100_FunctionNet(this.meaDevice);
                // The current audio configuration is read first so that only the first numChannels
                // entries are replaced and the whole array is written back.
                CW2100_FunctionNet.AudioChannelsNet[] inputChannel = f.GetAudioChannels();

                for (int c = 0; c < numChannels; c++)
                {
                    // Entry c of each of the four lists builds audio channel c, so each list needs
                    // at least numChannels entries.
                    inputChannel[c] = new CW2100_FunctionNet.AudioChannelsNet
                    {
                        dacqgroup = GetAudioChannel(receiv[c], hs[c]),
                        channel = channelIndex[c],
                        amplification = volume[c]
                    };
                }

                f.SetAudioChannels(inputChannel);
            }
            catch (CUsbExceptionNet e)
            {
                res = DeviceResult.CreateFailResult("Error setting selected audio channels: " + e.Message);
            }

            this.DisconnectIfNecessary(connected);

            return res;
        }


        public DeviceResult ApplyWpaSelectedChannels()
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            // The local selection is read before connecting and sent to the device through the
            // classic function set, for the connector index of the device ID.
            bool[] channelSelected = this.WpaSettings.GetSelectedChannels();

            bool connected = this.ConnectIfNecessary();

            try
            {
                Trace.TraceInformation("Ci64: SetHWSelectedChannels");
                this.meaDevice.WClassicFunctionNet.SetHWSelectedChannels(
                    channelSelected, (uint)this.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());

                // Setting the electrode channel map.
                this.ApplyHardwareSelectedChannels();
            }
            catch (CUsbExceptionNet e)
            {
                res = DeviceResult.CreateFailResult("Error setting selected channels: " + e.Message);
            }

            this.DisconnectIfNecessary(connected);

            return res;
        }


        public DeviceResult SelectWpaHeadstage(string serialNumber)
        {
            return this.DataSourceWireless.SelectWpaHeadstage(serialNumber, this.ConnectIfNecessary, this.DisconnectIfNecessary);
        }

        /// <summary>
        /// The function wrapper is created before the connection is opened, on whatever device
        /// object exists at that moment.
        /// </summary>
        public DeviceResult DeselectAllW2100Headstages()
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            CW2100_FunctionNet w2100Function = new CW2100_FunctionNet(this.meaDevice);
            bool connected = this.ConnectIfNecessary();
            try
            {
                w2100Function.DeselectAllHeadstages();
            }
            catch (CUsbExceptionNet refEx)
            {
                res = DeviceResult.CreateFailResult(refEx.Message);
            }
            this.DisconnectIfNecessary(connected);


            // Pauses 100 ms after disconnecting before the local flags are cleared.
            System.Threading.Thread.Sleep(100);

            // The local selection flags are cleared whether or not the device call succeeded.
            foreach (KeyValuePair<string, WpaSetting> entry in this.W2100Settings.Settings)
            {
                entry.Value.W2100Selected = false;
            }

            return res;
        }

        public DeviceResult SelectW2100Headstage(string serialNumber, int timeSlotNumber)
        {
            // The serial number must already be in the W2100 settings, which supply the entry
            // passed to the device.
            uint w2100Entry = this.W2100Settings.Settings[serialNumber].W2100Entry;

            DeviceResult res;
            bool connected = this.ConnectIfNecessary();
            try
            {
                CW2100_FunctionNet w2100Function = new CW2100_FunctionNet(this.meaDevice);
                w2100Function.SelectHeadstage(w2100Entry, timeSlotNumber);
                // The time slot and the selected flag are stored before the LED and channel steps,
                // because those read the time slot from the settings and
                // ApplyHardwareSelectedChannels only handles headstages that are selected with a
                // time slot of 0 or more.
                this.W2100Settings.Settings[serialNumber].W2100TimeSlotNumber = timeSlotNumber;
                this.W2100Settings.Settings[serialNumber].W2100Selected = true;


                this.SetW2100LedStatesForSelectedHeadstage(serialNumber);

                this.SetW2100ChannelsForSelectedHeadstage(serialNumber);


                // Offset correction is only switched on if the switch to MEA mode succeeded; a
                // failure there is returned as the result without reaching the catch below.
                res = this.SwitchToMeaMode(
                    this.W2100Settings.Settings[serialNumber].W2100HeadstageIdType, timeSlotNumber, this.meaDevice);
                if (res.IsOK())
                {
                    res = this.SetOffsetCorrectionForWpaHeadstage(
                        this.W2100Settings.Settings[serialNumber].W2100HeadstageIdType, timeSlotNumber);
                }
            }
            catch (CUsbExceptionNet refEx)
            {
                // Unselect the head stage in case of error.
                this.W2100Settings.Settings[serialNumber].W2100TimeSlotNumber = -1;
                // With the time slot at -1 and the flag cleared, the headstage is left out by
                // ApplyHardwareSelectedChannels and counts as unselected.
                this.W2100Settings.Settings[serialNumber].W2100Selected = false;
                res = DeviceResult.CreateFailResult(refEx.Message);
            }

            this.DisconnectIfNecessary(connected);

            return res;
        }

        public DeviceResult ScanForWpaHeadstages()
        {
            return this.dataSourceWireless.ScanForWpaHeadstages(this.ConnectIfNecessary, this.DisconnectIfNecessary);
        }

        public DeviceResult GetWpaRfConnectionStatus(out uint status)
        {
            return this.dataSourceWireless.GetWpaRfConnectionStatus(out status, this.ConnectIfNecessary, this.DisconnectIfNecessary);
        }

        /// <summary>
        /// Returns true if things are ok, false in case of errors.
        /// </summary>
        /// <returns></returns>
        private bool IsW2100HeadstageSelected()
        {
            // Returns false when the state query fails or when any selected headstage's time slot
            // reads Disconnected or Unknown; with no headstage selected it returns true.
            EnWpaConnectionState[] wpaState;
            if (!this.GetWpaConnectionState(out wpaState).IsOK())
            {
                return false;
            }
            foreach (var x in this.W2100Settings.Settings.Values)
            {
                if (x.W2100Selected)
                {
                    // The stored time slot is used as an index into the state array, so it must be
                    // below that array's length: 1 outside multi-headstage mode.
                    if ((wpaState[x.W2100TimeSlotNumber] == EnWpaConnectionState.Disconnected)
                        || wpaState[x.W2100TimeSlotNumber] == EnWpaConnectionState.Unknown)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private DeviceResult GetWpaConnectionState(out EnWpaConnectionState[] state)
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            int maxTimeSlotNumber;
            // Multi-headstage mode queries every time slot up to the maximum; otherwise only slot
            // 0 is queried.
            if (this.W2100Settings.MultiHeadstageMode)
            {
                maxTimeSlotNumber = MaxTimeSlotNrForW2100MultiHeadstageMode;
            }
            else
            {
                maxTimeSlotNumber = 1;
            }
            state = new EnWpaConnectionState[maxTimeSlotNumber];

            bool connected = this.ConnectIfNecessary();
            try
            {
                if (this.meaDevice == null)
                {
                    res = DeviceResult.CreateFailResult("Device is not initialized");
                }
                else
                {
                    CW2100_FunctionNet func = new CW2100_FunctionNet(this.meaDevice);
                    for (int i = 0; i < maxTimeSlotNumber; i++)
                    {
                        // Each slot starts as Unknown so that its state is never left unset once
                        // the query for it has started.
                        state[i] = EnWpaConnectionState.Unknown;
                        HeadStageIDTypeState idTypeState = func.GetSelectedHeadstageState(i);
                        // A slot with neither control nor data active, or reporting ID 65535,
                        // counts as disconnected. Otherwise data wins over control: with both
                        // active the slot reads Sampling, with only control Standby.
                        if ((!idTypeState.ControlState && !idTypeState.DataState)
                            || (idTypeState.IdType.ID == 65535))
                        {
                            state[i] = EnWpaConnectionState.Disconnected;
                        }
                        else
                        {
                            if (idTypeState.ControlState)
                            {
                                state[i] = EnWpaConnectionState.Standby;
                            }
                            if (idTypeState.DataState)
                            {
                                state[i] = EnWpaConnectionState.Sampling;
                            }
                        }
                    }
                }
            }
            catch (CUsbExceptionNet refEx)
            {
                // A USB error stops the loop, so slots not yet reached keep the array's default
                // value and the result is a failure.
                res = DeviceResult.CreateFailResult("Error: " + refEx.Message);
            }


            this.DisconnectIfNecessary(connected);

            return res;
        }

        /// <summary>
        /// Returns the connection state and the state of charge of the W2100 head stages.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="chargeString">State of charge as given by the head stage, empty if it could not be read.</param>
        /// <returns></returns>
        public DeviceResult GetW2100ConnectionStatusAndCharge(
            out EnWpaConnectionState[] state, out string[] chargeString)
        {
            DeviceResult res = DeviceResult.CreateOkResult();

            int maxTimeSlotNumber;
            if (this.W2100Settings.MultiHeadstageMode)
            {
                maxTimeSlotNumber = MaxTimeSlotNrForW2100MultiHeadstageMode;
            }
            else
            {
                maxTimeSlotNumber = 1;
            }
            state = new EnWpaConnectionState[maxTimeSlotNumber];
            // The charge strings parallel the state array; slots found disconnected leave their
            // entry null.
            chargeString = new string[maxTimeSlotNumber];

            bool connected = this.ConnectIfNecessary();
            try
            {
                if (this.meaDevice == null)
                {
                    res = DeviceResult.CreateFailResult("Device is not initialized");
                }
                else
                {
                    CW2100_FunctionNet func = new CW2100_FunctionNet(this.meaDevice);
                    for (int i = 0; i < maxTimeSlotNumber; i++)
                    {
                        state[i] = EnWpaConnectionState.Unknown;
                        HeadStageIDTypeState idTypeState = func.GetSelectedHeadstageState(i);
                        if ((!idTypeState.ControlState && !idTypeState.DataState)
                            || (idTypeState.IdType.ID == 65535))
                        {
                            state[i] = EnWpaConnectionState.Disconnected;
                        }
                        else
                        {
                            // A failed battery read only blanks that slot's charge string; it
                            // neither fails the result nor stops the loop.
                            try
                            {
                                BatteryState batteryState = func.GetBatteryState(i);
                                chargeString[i] = batteryState.ChargeString;
                            }
                            catch (CUsbExceptionNet)
                            {
                                chargeString[i] = String.Empty;
                            }
                            if (idTypeState.ControlState)
                            {
                                state[i] = EnWpaConnectionState.Standby;
                            }
                            if (idTypeState.DataState)
                            {
                                state[i] = EnWpaConnectionState.Sampling;
                            }
                        }
                    }
                }
            }
            catch (CUsbExceptionNet refEx)
            {
                res = DeviceResult.CreateFailResult("Error: " + refEx.Message);
            }

            this.DisconnectIfNecessary(connected);

            return res;
        }

        /// <summary>
        /// Enables in the electrode group the channels selected on the wireless headstage: for a
        /// W2100 the channels of each selected headstage, 32 per time slot, otherwise those of the
        /// selected wireless probe.
        /// </summary>
        private void ApplyHardwareSelectedChannels()
        {
            // Channel positions are mapped onto the hardware IDs the electrode group offers, in
            // list order.
            List<int> hardwareIDs = this.AdcChannelGroups.ElectrodeChannelGroup.GetAvailableHardwareIDs();
            if (this.DeviceID.IsW2100Device())
            {
                foreach (WpaSetting setting in this.W2100Settings.Settings.Values.Where(s => s.W2100Selected && s.W2100TimeSlotNumber >= 0))
                {
                    for (int i = 0; i < setting.ChannelSelection.Count; i++)
                    {
                        // Each time slot owns a block of ElectrodeChannelsPerHS positions; with 32
                        // per headstage, time slot 2 and channel 5 give index 69. Indexes beyond
                        // the list are skipped.
                        int index = setting.W2100TimeSlotNumber * W2100ChannelConfiguration.ElectrodeChannelsPerHS + i;
                        if (index < hardwareIDs.Count)
                        {
                            this.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hardwareIDs[index], setting.ChannelSelection[i]);
                        }
                    }
                }
            }
            else
            {
                // Outside W2100, the first selection flags are applied, as many as both the flags
                // and the hardware IDs cover; channels beyond that keep their current state.
                bool[] selected = this.WpaSettings.GetSelectedChannels();
                for (int i = 0; i < Math.Min(selected.Length, hardwareIDs.Count); i++)
                {
                    this.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hardwareIDs[i], selected[i]);
                }
            }
        }

        /// <summary>
        /// Puts the W2100 headstage of the time slot into recording (MEA) mode.
        /// </summary>
        private DeviceResult SwitchToMeaMode(HeadStageIDType headstage, int timeSlotNumber, CMeaDeviceNet device)
        {
            // Uses the device passed in rather than the field; the headstage is only used for its
            // serial number in the error message.
            try
            {
                new CW2100_FunctionNet(device).SetHeadstageMeaMode(timeSlotNumber);
                return DeviceResult.CreateOkResult();
            }
            catch (CUsbExceptionNet e)
            {
                return DeviceResult.CreateFailResult("Could not switch headstage " + headstage.SN + " to MEA mode: " + e.Message);
            }
        }

        /// <summary>
        /// Switches on the offset correction of the amplifiers of the W2100 headstage of the time
        /// slot.
        /// </summary>
        private DeviceResult SetOffsetCorrectionForWpaHeadstage(HeadStageIDType headstage, int timeSlotNumber)
        {
            try
            {
                // The correction is always switched on here, never off.
                new CW2100_FunctionNet(this.meaDevice).SetHeadstageOffsetCorrection(true, timeSlotNumber);
                return DeviceResult.CreateOkResult();
            }
            catch (CUsbExceptionNet e)
            {
                return DeviceResult.CreateFailResult("Could not set the offset correction of headstage " + headstage.SN + ": " + e.Message);
            }
        }

        #endregion
    }
}
