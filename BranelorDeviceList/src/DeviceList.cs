/*
 * Enumerates the USB devices whose vendor and product pair is listed as supported, turns each into
 * one or more DeviceID entries paired with a compatibility flag, and reports hot-plug arrival and
 * removal through two events. BuildDeviceList stores the instance index, firmware path and
 * multi-instance flag in fields that later arrival events also read, then walks the current USB
 * list. For each supported entry ConnectToDevice opens the device briefly to read adapter type,
 * channel counts, headstage ID and USB info, and AddDeviceListEntries then expands it: ME128 and
 * ME256 adapters gain virtual-device entries, and SCU devices are replaced by one entry per
 * scanned headstage. Helpers that need the device open connect it only when it is closed and
 * disconnect only what they opened themselves. The public static scan and lookup methods work on a
 * device the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Branelor.DeviceTools;
using Branelor.Usb;

namespace Branelor.DeviceList
{
    /// <summary>
    /// Holds the USB list and its arrival and removal subscriptions for its whole lifetime; Dispose
    /// releases that list.
    /// </summary>
    public class DeviceList : IDisposable
    {
        /// <summary>
        /// Sequence of vendor and product pairs read by IsDeviceSupported, with Item1 compared to
        /// the vendor ID and Item2 to the product ID.
        /// </summary>
        private readonly SupportedDevices supportedDevices;
        /// <summary>
        /// Built in the constructor over deviceEnum; its DeviceArrival and DeviceRemoval events
        /// drive HandleDeviceArrival and HandleDeviceRemoval, and it is disposed in Dispose(bool).
        /// </summary>
        private readonly CBranelorUsbListNet usbList;
        /// <summary>
        /// Kept so helpers can build a fresh USB list and find the entry needed to reconnect a
        /// device by vendor, product and serial number.
        /// </summary>
        private readonly DeviceEnumNet deviceEnum;
        /// <summary>
        /// Written only by BuildDeviceList; until it runs, arrival handling uses index 0,
        /// multi-instance off and a null firmware path, which makes IsMeaDeviceCompatible report
        /// every device as incompatible.
        /// </summary>
        private int instanceIndex;
        private bool isMe2100OrMea2100LpMultiInstance;
        private string pathToFirmwareFiles;

        private const int MaxNumScuHeadstages = 4;

        /// <summary>
        /// Raised once per plugged-in supported device with every entry built for it, and only when
        /// at least one entry was built.
        /// </summary>
        public event Action<List<(DeviceID devID, bool isCompatible)>> EvtDeviceArrival;
        /// <summary>
        /// Receives a DeviceID newly built from the removed list entry, so it is a different object
        /// from any instance handed out on arrival.
        /// </summary>
        public event Action<DeviceID> EvtDeviceRemoval;

        public DeviceList(SupportedDevices supported, BranelorUsbListDeviceEnum usbListDeviceEnum)
        {
            supportedDevices = supported;
            deviceEnum = (DeviceEnumNet)usbListDeviceEnum;
            usbList = new CBranelorUsbListNet(deviceEnum);
            // The handlers are attached before any BuildDeviceList call, so a hot-plug event can
            // be handled while the fields still hold their defaults.
            usbList.DeviceArrival += new OnDeviceArrivalRemoval(HandleDeviceArrival);
            usbList.DeviceRemoval += new OnDeviceArrivalRemoval(HandleDeviceRemoval);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it; unsupported entries are skipped, and
        /// one USB entry can add zero, one or several tuples depending on its type.
        /// </summary>
        public void BuildDeviceList(List<(DeviceID devID, bool isCompatible)> deviceList,
            int instIndex,
            bool isMe2100MultiInstance,
            string firmwarePath)
        {
            // The fields are set before the loop because ConnectToDevice and the helpers it
            // reaches read them rather than taking parameters.
            instanceIndex = instIndex;
            pathToFirmwareFiles = firmwarePath;
            isMe2100OrMea2100LpMultiInstance = isMe2100MultiInstance;
            
            // The count is read once, so entries are addressed by index 0 to numDevices - 1 of the
            // list as it stands at this moment.
            uint numDevices = usbList.GetNumberOfDevices();
            for (uint iDevice = 0; iDevice < numDevices; iDevice++)
            {
                var usbListEntry = usbList.GetUsbListEntry(iDevice);
                if (IsDeviceSupported(usbListEntry))
                {
                    ConnectToDevice(usbListEntry, deviceList);
                }
            }
        }

        /// <summary>
        /// Returns an OK result even when no matching headstage is found, and a fail result only
        /// when a CUsbExceptionNet escapes; deviceID.PropDeviceConfig must already be set, because
        /// the loop writes its HeadstageId.
        /// </summary>
        public static DeviceResult DoScanForMe2100Headstages(CMeaDeviceNet device,
            DeviceID deviceID,
            out List<Me2100HeadstageSetting> headStageIDs,
            bool isMe2100MultiInstance)
        {
            // Assigned first so the out list exists on every path; after a failure it can hold the
            // headstages accepted before the exception.
            headStageIDs = new List<Me2100HeadstageSetting>();
            try
            {
                var scu = new CSCUFunctionNet(device);
                uint maxNumHeadstages = scu.GetMaxNumberOfHeadstages();
                // Bit mask of occupied connectors: bit i set means connector i is scanned, so a
                // value of 0b101 with four connectors scans only connectors 0 and 2.
                uint availableHS = scu.GetAvailableHeadstages();
                int consecutiveHeadstageIndex = 0;
                for (int iHeadstageConnector = 0; iHeadstageConnector < maxNumHeadstages; ++iHeadstageConnector)
                {
                    if ((availableHS & (1 << iHeadstageConnector)) == 0)
                    {
                        continue;
                    }

                    string snr = scu.GetHeadstageSerialNumber((uint)iHeadstageConnector);
                    SCU_HeadstageIdEnumNet hsId;
                    // The ID is read through a second function object; if that read throws, the ID
                    // is taken from the low byte of a device register instead.
                    var headstageIdScu = new CSCUFunctionNet(device);
                    try
                    {
                        hsId = headstageIdScu.GetHeadstageID((uint)iHeadstageConnector);
                    }
                    catch (Exception)
                    {
                        uint port = device.GetMea21UsbPort();
                        // Register address from USB port and connector: port 1 and connector 2
                        // give 0xA000 + 0x4000 + 0x1000 = 0xF000.
                        uint regAddress = 0xA000 + port * 0x4000 + (uint)iHeadstageConnector * 0x800;
                        hsId = (SCU_HeadstageIdEnumNet)(device.ReadRegister(regAddress) & 0xFF);
                    }

                    // Each device family accepts only its own set of headstage IDs; a headstage
                    // outside that set is logged as a warning and left out of the result.
                    if ((deviceID.IsMe2100Device() &&
                         (hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_60_21 ||
                          hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_120_21 ||
                          hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_60_2_21 ||
                          hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_120_22_21)) ||
                        (deviceID.IsMea2100LpDevice() &&
                         (hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_10LP_21 ||
                          hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_60_1_LP_21 ||
                          hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_60_10_LP_21)) ||
                        (deviceID.IsBetaScreenDevice() && hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_300_10_21) ||
                        (deviceID.IsGe2100Device() && hsId == SCU_HeadstageIdEnumNet.HEADST_ID_MEA2100_120_22_21))
                    {
                        // A reported count of 64 is stored as 32 and a count of 0 as 60; all other
                        // counts are kept as reported.
                        int numAnalogChannels = (int)scu.GetHeadstageNumberOfAnalogChannels((uint)iHeadstageConnector);
                        if (numAnalogChannels == 64)
                        {
                            numAnalogChannels = 32;
                        }

                        if (numAnalogChannels == 0)
                        {
                            numAnalogChannels = 60;
                        }

                        // This holds only for a Beta-Screen device that is neither ME2100 nor
                        // MEA2100 Lp, and it overrides the count above with 5.
                        if (!deviceID.IsMe2100Device() && !deviceID.IsMea2100LpDevice() &&
                            deviceID.IsBetaScreenDevice())
                        {
                            numAnalogChannels = 5;
                        }

                        int numStimulationChannels =
                            (int)scu.GetHeadstageNumberOfStimulationChannels((uint)iHeadstageConnector);
                        // Stays "MEA" when none of the four family checks match.
                        string headstageName = "MEA";
                        if (deviceID.IsMe2100Device())
                        {
                            headstageName = "ME2100";
                        }
                        else if (deviceID.IsMea2100LpDevice())
                        {
                            headstageName = "MEA2100-Mini";
                        }
                        else if (deviceID.IsBetaScreenDevice())
                        {
                            headstageName = "MEA2100-Beta-Screen";
                        }
                        else if (deviceID.IsGe2100Device())
                        {
                            headstageName = "GE2100";
                        }

                        var headstage = new Me2100HeadstageSetting(headstageName, numAnalogChannels, snr,
                            numStimulationChannels, DeviceID.FromHeadstageID(hsId))
                            {
                                Me2100CurrentRangeInNanoAmp = 0
                            };

                        headstage.HeadstageConnectorIndex = iHeadstageConnector;
                        // In multi-instance mode every headstage gets array index 0; otherwise the
                        // array index equals the connector index.
                        if (isMe2100MultiInstance)
                        {
                            headstage.MultiInstanceArrayIndex = 0;
                        }
                        else
                        {
                            headstage.MultiInstanceArrayIndex = iHeadstageConnector;
                        }

                        // Takes the current counter value even if the headstage is later skipped;
                        // the counter only advances when a headstage is added.
                        headstage.ConsecutiveHeadstageIndex = consecutiveHeadstageIndex;
                        // The reads run in order, so if one throws, the properties before it keep
                        // their read values and the rest keep whatever the settings object started
                        // with.
                        try
                        {
                            headstage.Gain = (int)scu.GetHeadstageGainInPermille((uint)iHeadstageConnector);
                            headstage.AdcRange =
                                (int)scu.GetHeadstageAdcRangeInMicroVolt((uint)iHeadstageConnector);
                            headstage.AdcBits = (int)scu.GetHeadstageAdcBits((uint)iHeadstageConnector);
                            headstage.DacVoltageRange =
                                (int)scu.GetHeadstageDacVoltageRangeInMilliVolt((uint)iHeadstageConnector);
                            headstage.DacVoltageResolution =
                                (int)scu.GetHeadstageDacVoltageResolutionInMicroVolt((uint)iHeadstageConnector);
                            headstage.DacCurrentRange =
                                (int)scu.GetHeadstageDacCurrentRangeInMicroAmpere((uint)iHeadstageConnector);
                            headstage.DacCurrentResolution =
                                (int)scu.GetHeadstageDacCurrentResolutionInNanoAmpere((uint)iHeadstageConnector);
                            headstage.DacBits = (int)scu.GetHeadstageDacBits((uint)iHeadstageConnector);
                        }
                        catch (Exception)
                        {
                        }

                        // Written for every accepted ID, so after the loop it holds the ID of the
                        // last matching headstage, whether or not that headstage was added.
                        deviceID.PropDeviceConfig.HeadstageId = (DeviceID.EnHeadstageId)hsId;
                        // The first matching headstage is always added and becomes the reference
                        // that later ones are compared against.
                        if (consecutiveHeadstageIndex == 0)
                        {
                            headStageIDs.Add(headstage);
                            consecutiveHeadstageIndex++;
                        }
                        else if (deviceID.IsMea2100LpDevice())
                        {
                            if (isMe2100MultiInstance)
                            {
                                headStageIDs.Add(headstage);
                                consecutiveHeadstageIndex++;
                            }
                            else if (EqualDacAcqHwProperties(headStageIDs[0], headstage))
                            {
                                headStageIDs.Add(headstage);
                                consecutiveHeadstageIndex++;
                            }
                        }
                        else
                        {
                            if (isMe2100MultiInstance)
                            {
                                headStageIDs.Add(headstage);
                                consecutiveHeadstageIndex++;
                            }
                            else if (EqualDacAcqHwProperties(headStageIDs[0], headstage))
                            {
                                headStageIDs.Add(headstage);
                                consecutiveHeadstageIndex++;
                            }
                        }
                    }
                    else
                    {
                        Trace.TraceWarning($"Device with wrong headstage detected: {deviceID.DeviceName}: {hsId}");
                    }
                }

                return DeviceResult.CreateOkResult();
            }
            catch (CUsbExceptionNet e)
            {
                // Only USB exceptions end the scan here; an exception from the ID read or the
                // property reads is handled inside the loop.
                return DeviceResult.CreateFailResult($"Failed to scan for ME2100 headstages: {e.Message}");
            }
        }

        /// <summary>
        /// Compares only gain and ADC range; the DAC and ADC bit properties play no part in whether
        /// a headstage is grouped with the first.
        /// </summary>
        private static bool EqualDacAcqHwProperties(Me2100HeadstageSetting headstage1, Me2100HeadstageSetting headstage2)
        {
            return headstage1.Gain == headstage2.Gain
                   && headstage1.AdcRange == headstage2.AdcRange;
        }
        /// <summary>
        /// Adds the entries for one device to the list and, for some types, updates devID after it
        /// was added, which the list sees because DeviceID is a reference type.
        /// </summary>
        private void AddDeviceListEntries(CMeaDeviceNet device,
            List<(DeviceID devID, bool isCompatible)> deviceList,
            DeviceID devID,
            PropertyDeviceConfig propertyDeviceConfig,
            DeviceUsbInfo usbInfo)
        {
            // Attached before the compatibility check and before the list entry is added, so
            // everything downstream reads this config.
            devID.PropDeviceConfig = propertyDeviceConfig;
            // One flag is computed per physical device and reused for every entry derived from it
            // below.
            bool isCompatible = IsMeaDeviceCompatible(device, devID);
            // SCU devices are not listed themselves; the headstage scan further down adds their
            // entries instead.
            if (!devID.IsScuDevice())
            {
                deviceList.Add((devID, isCompatible));
            }

            if (propertyDeviceConfig.AdapterType == DeviceID.EnAdapterType.Usb8ChMe128
                || devID.IsUsbMe128Device())
            {
                // ME128 gets one extra entry copied from devID with a new config: one
                // virtual-device configuration and VirtualDevice 1.
                var specialME = new DeviceID(devID.Manufacturer, devID.ProductName, devID.DeviceName,
                    devID.SerialNumber, devID.HwVersion, devID.DevicePath, devID.VendorID, devID.ProductID, devID.BcdDevice,
                    devID.BusType);
                specialME.PropDeviceConfig = new PropertyDeviceConfig();
                specialME.PropDeviceConfig.ChannelCountHS1 = propertyDeviceConfig.ChannelCountHS1;
                specialME.PropDeviceConfig.ChannelCountHS2 = propertyDeviceConfig.ChannelCountHS2;
                specialME.PropDeviceConfig.ChannelCountIF = propertyDeviceConfig.ChannelCountIF;
                specialME.PropDeviceConfig.NumVirtualDevicesConfiguration = 1;
                specialME.PropDeviceConfig.VirtualDevice = 1;
                specialME.PropDeviceConfig.InstanceIndex = devID.PropDeviceConfig.InstanceIndex;
                specialME.PropDeviceConfig.AdapterType = propertyDeviceConfig.AdapterType;
                specialME.DeviceUsbInfo = DeviceUsbInfo.Clone(usbInfo);
                deviceList.Add((specialME, isCompatible));
            }
            else if (devID.IsUsbMe256Device())
            {
                // ME256 gets three extra entries with VirtualDevice 1, 2 and 3 and
                // NumVirtualDevicesConfiguration 2, each with its own USB info clone.
                for (int configNo = 0; configNo < 3; configNo++)
                {
                    var specialME = new DeviceID(devID.Manufacturer, devID.ProductName, devID.DeviceName,
                        devID.SerialNumber, devID.HwVersion, devID.DevicePath, devID.VendorID, devID.ProductID,
                        devID.BcdDevice, devID.BusType);
                    specialME.PropDeviceConfig = new PropertyDeviceConfig();
                    specialME.PropDeviceConfig.ChannelCountHS1 = propertyDeviceConfig.ChannelCountHS1;
                    specialME.PropDeviceConfig.ChannelCountHS2 = propertyDeviceConfig.ChannelCountHS2;
                    specialME.PropDeviceConfig.ChannelCountIF = propertyDeviceConfig.ChannelCountIF;
                    specialME.PropDeviceConfig.NumVirtualDevicesConfiguration = 2;
                    specialME.PropDeviceConfig.VirtualDevice = configNo + 1;
                    specialME.PropDeviceConfig.InstanceIndex = devID.PropDeviceConfig.InstanceIndex;
                    specialME.PropDeviceConfig.AdapterType = propertyDeviceConfig.AdapterType;
                    specialME.DeviceUsbInfo = DeviceUsbInfo.Clone(usbInfo);
                    deviceList.Add((specialME, isCompatible));
                }
            }
            else if (devID.IsScuDevice())
            {
                bool connectedHere = false;
                try
                {
                    // The connection is opened here only if the device is closed, because the scan
                    // reads headstage data from the device.
                    connectedHere = ConnectMe2100(device, devID, deviceEnum);
                    var headstageSettings = SetDeviceIdSettingsFromScan(device, devID,
                        propertyDeviceConfig,
                        usbInfo,
                        isMe2100OrMea2100LpMultiInstance);
                    foreach (var devIdHS in headstageSettings)
                    {
                        // Every DeviceID from the scan shares this device's compatibility flag; a
                        // failed scan adds nothing.
                        deviceList.Add((devIdHS, isCompatible));
                    }
                }
                catch (CUsbExceptionNet e)
                {
                    Trace.TraceInformation("Could not scan for headstages: " + e.Message);
                }

                // Runs after the try and catch so a connection opened here is closed whether or
                // not the scan threw a USB exception.
                DisconnectIfNecessary(device, connectedHere);
            }
            else if (devID.IsMea21_256Device())
            {
                // Reads the headstage ID into propertyDeviceConfig, which devID already references
                // from the first step, without opening the device here.
                char hsIndex = Get60HDHeadstageIndex(devID.SerialNumber);
                Set60HDHeadstageSerial(propertyDeviceConfig, device, hsIndex);
            }
            else if (devID.IsW2100Device())
            {
                // Stores the mode on the DeviceID already added to the list; it stays false if the
                // query fails.
                CheckIfWithMultipleHeadstages(device, devID, deviceEnum, out bool hasMultiHeadstages);
                devID.W2100MultiHeadstageMode = hasMultiHeadstages;
            }
        }

        /// <summary>
        /// Returns true only when this call opened the connection, so callers pass the result to
        /// DisconnectIfNecessary and leave an already open connection open; it is false when no
        /// matching list entry exists or Connect returns nonzero.
        /// </summary>
        private static bool ConnectMe2100(CMeaDeviceNet device, DeviceID deviceId,
            DeviceEnumNet deviceEnum)
        {
            bool connectedHere = false;
            if (!device.IsConnected())
            {
                var listEntry = GetListEntryForDeviceID(deviceId, deviceEnum);
                if (listEntry != null)
                {
                    if (device.Connect(listEntry, 0) == 0)
                    {
                        connectedHere = true;
                    }
                }
            }

            return connectedHere;
        }

        /// <summary>
        /// Builds a fresh list and returns the first entry whose vendor ID, product ID and serial
        /// number all match, or null when none does.
        /// </summary>
        public static CBranelorUsbListEntryNet GetListEntryForDeviceID(DeviceID devID, DeviceEnumNet devEnum)
        {
            var usbList = new CBranelorUsbListNet(devEnum);
            var listEntries = usbList.GetUsbListEntries();
            CBranelorUsbListEntryNet helperListEntry = null;
            foreach (var listEntry in listEntries)
            {
                var vendorID = (ushort)listEntry.DeviceId.IdVendor;
                var productID = (ushort)listEntry.DeviceId.IdProduct;
                if (vendorID == devID.VendorID
                    && productID == devID.ProductID
                    && listEntry.SerialNumber == devID.SerialNumber)
                {
                    helperListEntry = listEntry;
                    break;
                }
            }

            return helperListEntry;
        }

        /// <summary>
        /// Closes the device only when the flag says the caller opened the connection.
        /// </summary>
        public static void DisconnectIfNecessary(CMeaDeviceNet device, bool disconnect)
        {
            if (disconnect)
            {
                device.Disconnect();
            }
        }
        /// <summary>
        /// Gives false without touching the device when no firmware path is set, and false when
        /// reading the firmware information throws; otherwise the result is whatever
        /// CheckFirmwareUpdateNeeded returns.
        /// </summary>
        private  bool IsMeaDeviceCompatible(CMeaDeviceNet device, DeviceID deviceId)
        {
            bool isCompatible = false;
            if (!string.IsNullOrEmpty(pathToFirmwareFiles))
            {
                using (var cfu = new UsbUpdateNetDll.CheckForFirmwareUpdate(device))
                {
                    cfu.SetFirmwarePath(pathToFirmwareFiles);
                    // The firmware checker is created before the connection attempt, and the
                    // connection is opened only if the device is closed.
                    bool connectedHere = ConnectMe2100(device, deviceId, deviceEnum);
                    try
                    {
                        cfu.GetNewFirmwareFromIniFile();
                        if (cfu.CheckFirmwareUpdateNeeded())
                        {
                            isCompatible = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // A connection opened here is released on every path.
                        DisconnectIfNecessary(device, connectedHere);
                    }
                }
            }

            return isCompatible;
        }

        /// <summary>
        /// The out flag is reset to false first, so every failing path reports single-headstage
        /// mode.
        /// </summary>
        private static void CheckIfWithMultipleHeadstages(CMeaDeviceNet device, DeviceID deviceId,
            DeviceEnumNet deviceEnum, out bool isW2100InMultiHeadstageMode)
        {
            isW2100InMultiHeadstageMode = false;
            bool connectedHere = false;
            try
            {
                connectedHere = ConnectMe2100(device, deviceId, deviceEnum);
                var w2100Function = new CW2100_FunctionNet(device);
                try
                {
                    // This inner catch keeps a failed mode query from skipping the rest of the
                    // method; the outer catch covers the connect and the function object's
                    // creation.
                    isW2100InMultiHeadstageMode = w2100Function.GetMultiHeadstageMode();
                }
                catch (CUsbExceptionNet e)
                {
                    Trace.TraceInformation("Could not GetMultiHeadstageMode: " + e.Message);
                }
            }
            catch (CUsbExceptionNet e)
            {
                Trace.TraceInformation("Error in GetW2100HeadstageMode: " + e.Message);
            }

            // Closes only a connection opened above, also after either catch logged an error.
            DisconnectIfNecessary(device, connectedHere);
        }

        /// <summary>
        /// Runs the headstage scan and returns the DeviceID entries built from it; a failed scan
        /// returns an empty list and leaves deviceID untouched.
        /// </summary>
        public static List<DeviceID> SetDeviceIdSettingsFromScan(CMeaDeviceNet device, DeviceID deviceID,
            PropertyDeviceConfig propertyDeviceConfig, DeviceUsbInfo usbInfo, bool isMe2100MultiInstance)
        {
            DeviceResult scanResult = DoScanForMe2100Headstages(device, deviceID, out List<Me2100HeadstageSetting> hsIDs,
                isMe2100MultiInstance);
            var returnList = new List<DeviceID>();
            if (scanResult.IsOK())
            {
                // One settings object is built from the scanned headstages and attached to every
                // DeviceID returned below.
                var scu = new Me2100ScuSettings(deviceID.DeviceName);
                // The result is not checked; the settings object is attached whatever the outcome.
                scu.CreateHeadstageSettingsFromScan(hsIDs);
                scu.IsMe2100MultiInstanceMode = isMe2100MultiInstance;
                // Multi-instance with at least one headstage gives one new DeviceID per headstage;
                // with zero headstages or multi-instance off, the passed-in deviceID is the only
                // entry.
                if (isMe2100MultiInstance && hsIDs.Count > 0)
                {
                    for (int i = 0; i < hsIDs.Count; i++)
                    {
                        var deviceId = new DeviceID(deviceID.Manufacturer, deviceID.ProductName, deviceID.DeviceName,
                            deviceID.SerialNumber, deviceID.HwVersion, deviceID.DevicePath, deviceID.VendorID,
                            deviceID.ProductID, deviceID.BcdDevice, deviceID.BusType);
                        deviceId.PropDeviceConfig = new PropertyDeviceConfig();
                        deviceId.PropDeviceConfig.ChannelCountHS1 = propertyDeviceConfig.ChannelCountHS1;
                        deviceId.PropDeviceConfig.ChannelCountHS2 = propertyDeviceConfig.ChannelCountHS2;
                        deviceId.PropDeviceConfig.ChannelCountIF = propertyDeviceConfig.ChannelCountIF;
                        deviceId.PropDeviceConfig.NumVirtualDevicesConfiguration = 2;
                        // VirtualDevice here counts from 0 with the headstage's position in the
                        // scan list, so three headstages give 0, 1 and 2.
                        deviceId.PropDeviceConfig.VirtualDevice = i;
                        deviceId.PropDeviceConfig.InstanceIndex = deviceID.PropDeviceConfig.InstanceIndex;
                        deviceId.PropDeviceConfig.AdapterType = propertyDeviceConfig.AdapterType;
                        deviceId.DeviceUsbInfo = DeviceUsbInfo.Clone(usbInfo);
                        deviceId.PropDeviceConfig.ConsecutiveHeadstageIndex = hsIDs[i].ConsecutiveHeadstageIndex;
                        deviceId.PropDeviceConfig.HeadstageConnectorIndex = hsIDs[i].HeadstageConnectorIndex;
                        // Set on the settings object just before the entry that uses this
                        // headstage is finished.
                        scu.SelectedMultiInstanceSerialNumber = hsIDs[i].SerialNumber;
                        SetMe2100SettingsAndHeadstageSerialNumber(scu, returnList, deviceId, device);
                    }
                }
                else
                {
                    SetMe2100SettingsAndHeadstageSerialNumber(scu, returnList, deviceID, device);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Fills the config and USB info for a freshly connected device: a first pass from the
        /// adapter type, then an override chosen by the device type built from the list entry.
        /// </summary>
        private void HandleDeviceProperties(PropertyDeviceConfig propDeviceConfig, DeviceUsbInfo usbInfo,
            CMeaDeviceNet device, CBranelorUsbListEntryNet listEntry,
            bool isMe2100MultiInstance)
        {
            // The headstage letter comes from the serial suffix: "-A" gives 'A', "-B" gives 'B',
            // and any other serial gives 'X', which zeroes both headstage counts below.
            char hsIndex = Get60HDHeadstageIndex(listEntry.SerialNumber);
            // The error text is discarded; on failure the adapter type is NoHeadstage and no case
            // of the switch matches.
            var (adType, _) = GetAdapterType(device);
            propDeviceConfig.AdapterType = adType;
            // For the three USB adapters only the headstage named by the serial suffix gets
            // channels: a serial ending "-B" on Usb8ChMe256 gives HS1 = 0, HS2 = 120 and 8 IF
            // channels.
            switch (propDeviceConfig.AdapterType)
            {
                case DeviceID.EnAdapterType.Usb4ChMe60:
                    propDeviceConfig.ChannelCountHS1 = hsIndex == 'A' ? 60 : 0;
                    propDeviceConfig.ChannelCountHS2 = hsIndex == 'B' ? 60 : 0;
                    propDeviceConfig.ChannelCountIF = 8;
                    propDeviceConfig.NumVirtualDevicesConfiguration = 0;
                    propDeviceConfig.VirtualDevice = 0;
                    break;
                case DeviceID.EnAdapterType.Usb8ChMe128:
                    propDeviceConfig.ChannelCountHS1 = hsIndex == 'A' ? 60 : 0;
                    propDeviceConfig.ChannelCountHS2 = hsIndex == 'B' ? 60 : 0;
                    propDeviceConfig.ChannelCountIF = 8;
                    propDeviceConfig.NumVirtualDevicesConfiguration = 1;
                    propDeviceConfig.VirtualDevice = 0;
                    break;
                case DeviceID.EnAdapterType.Usb8ChMe256:
                    propDeviceConfig.ChannelCountHS1 = hsIndex == 'A' ? 120 : 0;
                    propDeviceConfig.ChannelCountHS2 = hsIndex == 'B' ? 120 : 0;
                    propDeviceConfig.ChannelCountIF = 8;
                    propDeviceConfig.NumVirtualDevicesConfiguration = 0;
                    propDeviceConfig.VirtualDevice = 0;
                    break;
            }

            // Reads the headstage ID even when the adapter type matched no case.
            Set60HDHeadstageSerial(propDeviceConfig, device, hsIndex);
            // Null only for a vendor ID other than the two handled there, and then the USB info is
            // not read.
            DeviceID otherDevID = GetOtherDeviceID(listEntry);
            if (otherDevID == null)
            {
                return;
            }

            // These device types override whatever the adapter switch wrote: ME128 reports 128
            // channels on HS1 and ME256 reports 256, both with no IF channels.
            if (otherDevID.IsUsbMe128Device())
            {
                propDeviceConfig.ChannelCountHS1 = 128;
                propDeviceConfig.ChannelCountHS2 = 0;
                propDeviceConfig.ChannelCountIF = 0;
                propDeviceConfig.NumVirtualDevicesConfiguration = 1;
                propDeviceConfig.VirtualDevice = 0;
            }
            else if (otherDevID.IsUsbMe256Device())
            {
                propDeviceConfig.ChannelCountHS1 = 256;
                propDeviceConfig.ChannelCountHS2 = 0;
                propDeviceConfig.ChannelCountIF = 0;
                propDeviceConfig.NumVirtualDevicesConfiguration = 2;
                propDeviceConfig.VirtualDevice = 0;
            }
            else if (otherDevID.IsMea21_256Device() || otherDevID.IsScuDevice() || otherDevID.IsPeltavikDevice())
            {
                HandleChannelCounts(propDeviceConfig, device, isMe2100MultiInstance, otherDevID, hsIndex);
            }

            // MC card and CI4600 VDI devices keep the default USB info.
            if (otherDevID.IsMcCardDevice() || otherDevID.IsCi4600VDIDevice())
            {
                return;
            }

            GetDeviceUsbInfo(device, usbInfo);
        }

        /// <summary>
        /// Sets the channel counts from the device's hardware ADC channel count, and for a PELTAVIK
        /// device also picks the adapter type.
        /// </summary>
        private static void HandleChannelCounts(PropertyDeviceConfig propDeviceConfig, CMeaDeviceNet device,
            bool isMe2100MultiInstance, DeviceID otherDeviceId, char hsIndex)
        {
            device.HWInfo.GetNumberOfHWADCChannels(out int numChannels);

            // Eight of the hardware channels are taken off first, so 264 hardware channels give
            // 256 ADC channels.
            int adcChannels = numChannels - 8;
            // In multi-instance mode an ME2100 or MEA2100 Lp with 256 ADC channels is split four
            // ways, giving 64 per instance.
            if (isMe2100MultiInstance && adcChannels == 256)
            {
                if (otherDeviceId.IsMe2100OrMea2100LpDevice())
                {
                    adcChannels /= 4;
                }
            }
            else if (otherDeviceId.IsMe2100OrMea2100LpDevice())
            {
                // Otherwise an ME2100 or MEA2100 Lp takes the count of the channel group sums for
                // this instance, HS1's sum for 'A' and HS2's for anything else.
                var (numHs1, numHs2) = GetChannelCountsMultiHeadstage(device, propDeviceConfig.InstanceIndex);
                adcChannels = hsIndex == 'A' ? numHs1 : numHs2;
            }

            // Only the headstage named by the letter gets the count; the letter 'X' leaves both at
            // 0.
            propDeviceConfig.ChannelCountHS1 = hsIndex == 'A' ? adcChannels : 0;
            propDeviceConfig.ChannelCountHS2 = hsIndex == 'B' ? adcChannels : 0;
            propDeviceConfig.ChannelCountIF = 8;
            propDeviceConfig.NumVirtualDevicesConfiguration = 0;
            propDeviceConfig.VirtualDevice = 0;
            // -1 in both indices marks a config not tied to a scanned SCU headstage.
            propDeviceConfig.ConsecutiveHeadstageIndex = -1;
            propDeviceConfig.HeadstageConnectorIndex = -1;
            // The PELTAVIK adapter type is chosen by the exact channel count on either headstage. The
            // first match wins, and an unmatched count leaves the adapter type as it was.
            if (otherDeviceId.IsPeltavikDevice())
            {
                if (propDeviceConfig.ChannelCountHS1 == 5 || propDeviceConfig.ChannelCountHS2 == 5)
                {
                    propDeviceConfig.AdapterType = DeviceID.EnAdapterType.Peltavik45ChAmpBestTime;
                    return;
                }

                if (propDeviceConfig.ChannelCountHS1 == 15 || propDeviceConfig.ChannelCountHS2 == 15)
                {
                    propDeviceConfig.AdapterType = DeviceID.EnAdapterType.Peltavik45Ch;
                    return;
                }

                if (propDeviceConfig.ChannelCountHS1 == 31 || propDeviceConfig.ChannelCountHS2 == 31)
                {
                    propDeviceConfig.AdapterType = DeviceID.EnAdapterType.Peltavik64ChAmp;
                    return;
                }

                if (propDeviceConfig.ChannelCountHS1 == 63 || propDeviceConfig.ChannelCountHS2 == 63)
                {
                    propDeviceConfig.AdapterType = DeviceID.EnAdapterType.Peltavik64Ch;
                    return;
                }

                if (propDeviceConfig.ChannelCountHS1 == 127 || propDeviceConfig.ChannelCountHS2 == 127)
                {
                    propDeviceConfig.AdapterType = DeviceID.EnAdapterType.Peltavik128Ch;
                }
            }
        }

        /// <summary>
        /// Reads eight channel group counts for the given instance; the first four are summed for
        /// HS1 and the last four for HS2.
        /// </summary>
        private static (int countHS1, int countHS2) GetChannelCountsMultiHeadstage(CMeaDeviceNet device,
            int instIndex)
        {
            var dacqGroupChannelSelection = new CSCUDacqGroupChannelSelectionNet(device);

            var numWordA = (int)
                dacqGroupChannelSelection.GetGroupNumberOfChannels(SCUDacqGroupChannelEnumNet.CHANNELS_NCK, (uint)instIndex);
            var numWordB = (int)
                dacqGroupChannelSelection.GetGroupNumberOfChannels(
                    SCUDacqGroupChannelEnumNet.CHANNELS_NICK, (uint)instIndex);
            var numWordC = (int)
                dacqGroupChannelSelection.GetGroupNumberOfChannels(
                    SCUDacqGroupChannelEnumNet.CHANNELS_NICK_A_GROUND, (uint)instIndex);
            var numWordD = (int)
                dacqGroupChannelSelection.GetGroupNumberOfChannels(
                    SCUDacqGroupChannelEnumNet.CHANNELS_NICK_D_GROUND, (uint)instIndex);
            var numWordE = (int)
                dacqGroupChannelSelection.GetGroupNumberOfChannels(
                    SCUDacqGroupChannelEnumNet.CHANNELS_NCK32R_CURRENT, (uint)instIndex);
            var numWordF = (int)
                dacqGroupChannelSelection.GetGroupNumberOfChannels(
                    SCUDacqGroupChannelEnumNet.CHANNELS_NICK32R_CURRENT_D, (uint)instIndex);
            var numWordG = (int)
                dacqGroupChannelSelection.GetGroupNumberOfChannels(
                    SCUDacqGroupChannelEnumNet.CHANNELS_NCK32R_CURRENT_IPSG, (uint)instIndex);
            var numWordH = (int)
                dacqGroupChannelSelection.GetGroupNumberOfChannels(
                    SCUDacqGroupChannelEnumNet.CHANNELS_NICK32R_CURRENT_IPS_DG, (uint)instIndex);

            return (numWordA + numWordB + numWordC + numWordD, numWordE + numWordF + numWordG + numWordH);
        }

        /// <summary>
        /// Returns 'A' or 'B' from a serial ending "-A" or "-B" and 'X' for anything else; the
        /// check is case-sensitive.
        /// </summary>
        private static char Get60HDHeadstageIndex(string serialNumber)
        {
            const char marker = 'X';
            char hsIndex = marker;
            if (serialNumber.EndsWith("-A"))
            {
                hsIndex = 'A';
            }
            else if (serialNumber.EndsWith("-B"))
            {
                hsIndex = 'B';
            }

            return hsIndex;
        }

        /// <summary>
        /// Stores the headstage ID read from the device, or UnknownHeadstageId when the read throws
        /// a USB exception.
        /// </summary>
        private static void Set60HDHeadstageSerial(PropertyDeviceConfig propDeviceConfig, CMeaDeviceNet device,
            char hsIndex)
        {
            try
            {
                const uint headstageConnectorIndex2100 = 0;
                // 'A' reads connector 0; every other letter, 'X' included, reads connector 1.
                HeadstageIdEnumNet hsId =
                    device.GetHeadstageID(hsIndex == 'A' ? headstageConnectorIndex2100 : headstageConnectorIndex2100 + 1);
                propDeviceConfig.HeadstageId = (DeviceID.EnHeadstageId)hsId;
            }
            catch (CUsbExceptionNet e)
            {
                propDeviceConfig.HeadstageId = DeviceID.EnHeadstageId.UnknownHeadstageId;
                Trace.TraceInformation("Exception calling GetHeadstageID: {0}", e.Message);
            }
        }
        /// <summary>
        /// All values are read before any is stored, so a failing read leaves usbInfo exactly as it
        /// was.
        /// </summary>
        private void GetDeviceUsbInfo(CMeaDeviceNet device, DeviceUsbInfo usbInfo)
        {
            try
            {
                var deviceSpeed = device.GetDeviceSpeed();
                int enumerationSpeed = device.GetEnumerationSpeed();
                // The root hub name is always the fixed text "N/A"; only the vendor name and enum
                // are read from the device.
                string rootHubName = "N/A";
                string rootHubVendorName = device.GetDeviceRootHubVendorName();
                var rootHubEnum = device.GetDeviceRootHubVendorEnum();
                usbInfo.DeviceSpeed = (int)deviceSpeed;
                usbInfo.EnumerationSpeed = enumerationSpeed;
                usbInfo.RootHubName = rootHubName;
                usbInfo.RootHubVendorName = rootHubVendorName;
                usbInfo.UsbVendorIdEnum = (int)rootHubEnum;
            }
            catch (CUsbExceptionNet e)
            {
                Trace.TraceInformation("Could not set USB info: " + e.Message);
            }
        }

        /// <summary>
        /// Maps the library's adapter enum onto DeviceID's; NoRecoveryH32Hs and any value without a
        /// case map to NoHeadstage.
        /// </summary>
        private static DeviceID.EnAdapterType AdapterTypeEnumFromNet(AdapterTypeEnumNet val)
        {
            switch (val)
            {
                case AdapterTypeEnumNet.NoHeadstage:
                    return DeviceID.EnAdapterType.NoHeadstage;
                case AdapterTypeEnumNet.Usb4ChMe60:
                    return DeviceID.EnAdapterType.Usb4ChMe60;
                case AdapterTypeEnumNet.Usb8ChMe128:
                    return DeviceID.EnAdapterType.Usb8ChMe128;
                case AdapterTypeEnumNet.Usb8ChMe256:
                    return DeviceID.EnAdapterType.Usb8ChMe256;
                case AdapterTypeEnumNet.W2100FsScu8x125:
                    return DeviceID.EnAdapterType.W2100FsScu8x125;
                case AdapterTypeEnumNet.W2100FsScu32x125:
                    return DeviceID.EnAdapterType.W2100FsScu32x125;
                case AdapterTypeEnumNet.W2100FsScu1x1000:
                    return DeviceID.EnAdapterType.W2100FsScu1x1000;
                case AdapterTypeEnumNet.W2100FsScu2x1000:
                    return DeviceID.EnAdapterType.W2100FsScu2x1000;
                case AdapterTypeEnumNet.W2100FsScu4x1000:
                    return DeviceID.EnAdapterType.W2100FsScu4x1000;
                case AdapterTypeEnumNet.Usb16ChMcPci:
                    return DeviceID.EnAdapterType.Usb16ChMcPci;
                case AdapterTypeEnumNet.Usb32ChMcPci:
                    return DeviceID.EnAdapterType.Usb32ChMcPci;
                case AdapterTypeEnumNet.Usb16ChMcPcie:
                    return DeviceID.EnAdapterType.Usb16ChMcPcie;
                case AdapterTypeEnumNet.EncUsbGeyser:
                    return DeviceID.EnAdapterType.EncUsbGeyser;
                case AdapterTypeEnumNet.Peltavik45ChAmpBestTime:
                    return DeviceID.EnAdapterType.Peltavik45ChAmpBestTime;
                case AdapterTypeEnumNet.Peltavik45Ch:
                    return DeviceID.EnAdapterType.Peltavik45Ch;
                case AdapterTypeEnumNet.Peltavik64ChAmp:
                    return DeviceID.EnAdapterType.Peltavik64ChAmp;
                case AdapterTypeEnumNet.Peltavik64Ch:
                    return DeviceID.EnAdapterType.Peltavik64Ch;
                case AdapterTypeEnumNet.Peltavik128Ch:
                    return DeviceID.EnAdapterType.Peltavik128Ch;
                case AdapterTypeEnumNet.Usb32ChPeltavik:
                    return DeviceID.EnAdapterType.Usb32ChPeltavik;
                case AdapterTypeEnumNet.NoRecoveryH32Hs:
                    return DeviceID.EnAdapterType.NoHeadstage;
                case AdapterTypeEnumNet.Ci4600Vdi:
                    return DeviceID.EnAdapterType.Ci4600Vdi;
                case AdapterTypeEnumNet.Unrecognized:
                    return DeviceID.EnAdapterType.Unrecognized;
                case AdapterTypeEnumNet.Unknown:
                    return DeviceID.EnAdapterType.Unknown;
                default:
                    return DeviceID.EnAdapterType.NoHeadstage;
            }
        }

        /// <summary>
        /// Never throws; every failure gives NoHeadstage together with an error text, and success
        /// gives an empty text.
        /// </summary>
        private Tuple<DeviceID.EnAdapterType, string> GetAdapterType(CMeaDeviceNet device)
        {
            try
            {
                DeviceID.EnAdapterType devAdapterType = AdapterTypeEnumFromNet(device.GetAdapterType());
                string err = string.Empty;

                return Tuple.Create(devAdapterType, err);
            }
            catch (CUsbExceptionNet e)
            {
                return Tuple.Create(DeviceID.EnAdapterType.NoHeadstage, "Error getting adapter type: " + e.Message);
            }
            catch (Exception)
            {
                return Tuple.Create(DeviceID.EnAdapterType.NoHeadstage, "no headstage found");
            }
        }
        /// <summary>
        /// Does nothing unless something subscribes; the entries are built with the fields last set
        /// by BuildDeviceList.
        /// </summary>
        private void HandleDeviceArrival(CBranelorUsbListEntryNet listEntry)
        {
            if (EvtDeviceArrival != null)
            {
                if (IsDeviceSupported(listEntry))
                {
                    var list = new List<(DeviceID devID, bool isCompatible)>();
                    ConnectToDevice(listEntry, list);
                    // A supported device can still give an empty list, for example an SCU device
                    // whose headstage scan failed, and then no event is raised.
                    if (list.Count > 0)
                    {
                        EvtDeviceArrival?.Invoke(list);
                    }
                }
            }
        }

        /// <summary>
        /// The device is opened only for reading its properties and is then closed. If Connect
        /// fails, the config keeps its defaults apart from the instance index, and the device is
        /// still listed.
        /// </summary>
        private void ConnectToDevice(CBranelorUsbListEntryNet listEntry, List<(DeviceID devID, bool isCompatible)> deviceIdList)
        {
            // One device object serves the whole call and stays closed after the property read, so
            // later helpers must reconnect it when they need it.
            var device = new CMeaDeviceNet(listEntry.DeviceId.BusType);
            var propertyDeviceConfig = new PropertyDeviceConfig();
            propertyDeviceConfig.InstanceIndex = instanceIndex;
            var usbInfo = new DeviceUsbInfo();

            // A return value of 0 means connected; on any other value the properties are not read.
            uint err = device.Connect(listEntry, 0);
            if (err == 0)
            {
                HandleDeviceProperties(propertyDeviceConfig, usbInfo, device, listEntry,
                    isMe2100OrMea2100LpMultiInstance);
                device.Disconnect();
            }

            var devID = GetOtherDeviceID(listEntry);
            if (devID != null)
            {
                // Stores a copy of the USB info read above, so later changes to usbInfo do not
                // reach this DeviceID.
                devID.DeviceUsbInfo = DeviceUsbInfo.Clone(usbInfo);
                AddDeviceListEntries(device, deviceIdList, devID, propertyDeviceConfig, usbInfo);
            }
        }
        /// <summary>
        /// Builds the DeviceID from the removed entry's data only; the device is not opened.
        /// </summary>
        private void HandleDeviceRemoval(CBranelorUsbListEntryNet listEntry)
        {
            if (EvtDeviceRemoval != null)
            {
                if (IsDeviceSupported(listEntry))
                {
                    var otherDevId = GetOtherDeviceID(listEntry);
                    if (otherDevId != null)
                    {
                        EvtDeviceRemoval?.Invoke(otherDevId);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a DeviceID only for the vendor BranelorVendorID or vendor 0x10E8 and returns null
        /// for any other vendor; the path is always "N/A".
        /// </summary>
        private DeviceID GetOtherDeviceID(CBranelorUsbListEntryNet listEntry)
        {
            DeviceID otherDevId = null;
            if ((int)listEntry.DeviceId.IdVendor == DeviceID.BranelorVendorID)
            {
                // For this vendor, product ID 0xA100 is named "Ci4600" regardless of the name in
                // the list entry.
                string deviceName = (int)listEntry.DeviceId.IdProduct == 0xA100 ? "Ci4600" : listEntry.DeviceName;
                otherDevId = new DeviceID(listEntry.Manufacturer, listEntry.Product, deviceName, listEntry.SerialNumber,
                    listEntry.HwVersion,
                    "N/A", (ushort)listEntry.DeviceId.IdVendor, (ushort)listEntry.DeviceId.IdProduct,
                    (ushort)listEntry.DeviceId.BcdDevice, (DeviceID.EnBranelorBusType)listEntry.DeviceId.BusType);
            }
            else if ((int)listEntry.DeviceId.IdVendor == 0x10E8)
            {
                otherDevId = new DeviceID(listEntry.Manufacturer, listEntry.Product, listEntry.DeviceName,
                    listEntry.SerialNumber, listEntry.HwVersion,
                    "N/A", (ushort)listEntry.DeviceId.IdVendor, (ushort)listEntry.DeviceId.IdProduct,
                    (ushort)listEntry.DeviceId.BcdDevice, (DeviceID.EnBranelorBusType)listEntry.DeviceId.BusType);
            }

            return otherDevId;
        }

        /// <summary>
        /// True when some pair matches both the vendor ID and the product ID of the entry; the
        /// first match ends the search.
        /// </summary>
        private bool IsDeviceSupported(CBranelorUsbListEntryNet listEntry)
        {
            foreach (var supDev in supportedDevices)
            {
                if (supDev.Item1 == (ushort)listEntry.DeviceId.IdVendor)
                {
                    if (supDev.Item2 == (ushort)listEntry.DeviceId.IdProduct)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Standard dispose pattern: the finalizer call is suppressed because the only resource is
        /// released through Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // for Derived
        protected virtual void Dispose(bool disposing)
        {
            // The USB list is disposed only on an explicit Dispose, not from a finalizer path.
            if (disposing)
            {
                usbList.Dispose();
            }
        }

        /// <summary>
        /// Reads the headstage ID into the entry's own config using the letter from its serial
        /// suffix, then attaches the shared settings and adds the entry to the result list.
        /// </summary>
        private static void SetMe2100SettingsAndHeadstageSerialNumber(Me2100ScuSettings scu, List<DeviceID> returnList,
            DeviceID deviceId, CMeaDeviceNet device)
        {
            char hsIndex = Get60HDHeadstageIndex(deviceId.SerialNumber);
            // The device must be usable at this point; a USB exception here only leaves the ID as
            // UnknownHeadstageId.
            Set60HDHeadstageSerial(deviceId.PropDeviceConfig, device, hsIndex);

            deviceId.Me2100Settings = scu;
            returnList.Add(deviceId);
        }
    }
}
