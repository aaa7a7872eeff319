/*
 * Builds a map from 1-based stimulus IDs (the keys) to lists of zero-based stimulator outputs for
 * the device held in a DeviceID, then answers queries about that map and about electrode counts
 * and offsets. The constructor only stores the device and two SCU flags. PrepareMe2100 must run
 * before any query, directly or through CalculateFunctionNetStimulusIDMap or OnNewDeviceID,
 * because it creates the dictionary and sets electrodeCount, electrodeIdOffset and hs2X60MeaB. On
 * SCU and 256 devices, SetAvailableStimulators must also run first, since those query paths filter
 * against the availability lists it fills. The expression-bodied members near the end are
 * alternate names that forward to the query methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DeviceTools;

namespace JaldeVia
{
    internal class StimulusToStimulatorID
    {
        /// <summary>
        /// Number of electrode channels on one MEA2100 headstage.
        /// </summary>
        private const int NumberOfMe2100HeadstageElectrodeChannels = 32;
        /// <summary>
        /// Number of electrode channels on one MEA2100-Lp headstage.
        /// </summary>
        private const int NumberOfMea2100_MiniHeadstageElectrodeChannels = 64;

        private int[] NumberOfMea2100_64_MiniHeadstageElectrodeChannels = { 64 };
        private int[] NumberOfMea2100_120_MiniHeadstageElectrodeChannels = { 60, 120 };
       
        /// <summary>
        /// Number of electrode channels on the MEA2100 SCU (2 Headstages)
        /// </summary>
        private const int NumberOfTotalMe2100ScuChannels = 256;


        /// <summary>
        /// Every query reads the current device. Replacing it through SetDeviceID does not rebuild
        /// the map, so PrepareMe2100 has to run again afterwards; OnNewDeviceID does both steps.
        /// </summary>
        private DeviceID deviceID;
        /// <summary>
        /// When true on an SCU device, PrepareMe2100 maps stimulus IDs 9 to 12 and gives no
        /// electrode count, and IsStimulatorIdOfHeadstageSerialNumber skips its headstage
        /// comparison.
        /// </summary>
        private readonly bool isScuStimulator;
        private readonly bool isScuStimulatorMultiInstance;

        /// <summary>
        /// Key contains the headstage, List has all Stimulator IDs of that headstage
        /// </summary>
        private Dictionary<int, List<int>> stimulatorIDsOnHeadstage;

        /// <summary>
        /// Stimulation output pin for TDE
        /// </summary>
        private const int MaxNumberOfMea2100_256Stimulators = 18;
        /// <summary>
        /// Stimulation output pin for ME100
        /// </summary>
        private const int NumberOfMe2100Stimulators = 8;
        /// <summary>
        /// In case of a MEA2100 SCU they have 0 .. 3
        /// </summary>
        private const int NumberOfMe2100ScuStimulators = 4;

        /// <summary>
        /// Pin for data transfer per one ME2100 headstage.
        /// </summary>
        private const int NumberOfMe2100StimulatorsPerHeadstage = 2;
        /// <summary>
        /// Pins for data transfer per Well (Headstage)
        /// </summary>
        private const int NumberOfMea2100_256StimulatorsPerWell = 2;

        /// <summary>
        /// Set to -1 for the SCU stimulator instance. PrepareMe2100 does not reset this field, so a
        /// branch that assigns nothing leaves the value from the previous call, or 0 on the first
        /// call.
        /// </summary>
        private int electrodeCount;

        /// <summary>
        /// Holds the Item1 values from SetAvailableStimulators. These are compared with the map's
        /// values (outputs) on SCU devices.
        /// </summary>
        private List<int> availableStimulators;
        /// <summary>
        /// Holds the Item2 values from SetAvailableStimulators. These are compared with the map's
        /// keys (stimulus IDs) on SCU and 256 devices.
        /// </summary>
        private List<int> availableStimulusIDs;

        /// <summary>
        /// Set to 60 only for the B side of the 2x60MEA headstage, so its electrodes are numbered
        /// after the 60 of side A; otherwise 0.
        /// </summary>
        private int electrodeIdOffset;

        public int ElectrodeCount
        {
            get { return electrodeCount; }
        }

        public int ElectrodeIdOffset
        {
            get { return electrodeIdOffset; }
        }

        public bool Hs2X60MeaB
        {
            get { return hs2X60MeaB; }
        }

        /// <summary>
        /// Stores the device and the flags only. The map stays null until PrepareMe2100 runs.
        /// </summary>
        public StimulusToStimulatorID(DeviceID id, bool isScuStimulatorFirstInstance, bool SCUStimulatorMultiInstance)
        {
            deviceID = id;
            isScuStimulator = isScuStimulatorFirstInstance;
            isScuStimulatorMultiInstance = SCUStimulatorMultiInstance;
        }

        private bool hs2X60MeaB = false;
        /// <summary>
        /// Prepare mapping for one ME100 and MEA2100 512 ME+Minis (ME2100)
        /// </summary>
        public void PrepareMe2100()
        {
            // Offset, B flag and map are reset before the switch, so calling again rebuilds the
            // map from scratch instead of adding duplicate keys, which Dictionary.Add would
            // reject.
            electrodeIdOffset = 0;
            hs2X60MeaB = false;
            stimulatorIDsOnHeadstage = new Dictionary<int, List<int>>();
            switch (deviceID.PropDeviceConfig.AdapterType)
            {
                // Stimulus IDs 1..3 map to outputs 0..2, so each key is one more than its output.
                case DeviceID.EnAdapterType.MEACardType:    // MEA 1
                    electrodeCount = 60;
                    stimulatorIDsOnHeadstage.Add(1, new List<int>() { 0 });
                    stimulatorIDsOnHeadstage.Add(2, new List<int>() { 1 });
                    stimulatorIDsOnHeadstage.Add(3, new List<int>() { 2 });
                    break;
                case DeviceID.EnAdapterType.MultiChannelHS2X60MEA: // BRANELOR Multichannel Headstage 2x60MEA
                    // The virtual device number picks the half. Side A keeps outputs 0..2. Side B
                    // uses outputs 3..5, e.g. key 1 -> output 3.
                    if (deviceID.GetDeviceConfigVirtualDevice() == 0) // 2x60MEA A
                    {                        
                        electrodeCount = 60;
                        stimulatorIDsOnHeadstage.Add(1, new List<int>() { 0 });
                        stimulatorIDsOnHeadstage.Add(2, new List<int>() { 1 });
                        stimulatorIDsOnHeadstage.Add(3, new List<int>() { 2 });
                        break;
                    }
                    else if (deviceID.GetDeviceConfigVirtualDevice() == 1) // 2x60MEA B
                    {
                        electrodeCount = 60;
                        electrodeIdOffset = 60;
                        hs2X60MeaB = true;
                        stimulatorIDsOnHeadstage.Add(1, new List<int>() { 3 });
                        stimulatorIDsOnHeadstage.Add(2, new List<int>() { 4 });
                        stimulatorIDsOnHeadstage.Add(3, new List<int>() { 5 });
                        break;
                    }
                    // Reached only when the virtual device is neither 0 nor 1. The map stays empty
                    // and electrodeCount keeps its earlier value.
                    break;
                // Each key drives two outputs, one per headstage, e.g. key 2 -> {1, 4}. The
                // electrode count covers both headstages.
                case DeviceID.EnAdapterType.MEACardTypeTh: // DualHeadstage System
                    electrodeCount = 120;
                    stimulatorIDsOnHeadstage.Add(1, new List<int>() { 0, 3 });
                    stimulatorIDsOnHeadstage.Add(2, new List<int>() { 1, 4 });
                    stimulatorIDsOnHeadstage.Add(3, new List<int>() { 2, 5 });
                    break;

                case DeviceID.EnAdapterType.MEA2100_256_TDE: // MEA2100 256, TDE
                    electrodeCount = 252;

                    // Builds 18 keys, each mapped to the output one below it: key 1 -> 0, up to
                    // key 18 -> 17.
                    for (var i = 0; i < MaxNumberOfMea2100_256Stimulators; i++)
                    {
                        stimulatorIDsOnHeadstage.Add(i+1, new List<int>() { i });
                    }
                    break;

                // Uses the same 18-entry map as TDE, but with 256 electrodes instead of 252.
                case DeviceID.EnAdapterType.MEA2100_64_LP: //Fall into the same case as DeviceID.EnAdapterType.MEA2100_120_LP
                case DeviceID.EnAdapterType.MEA2100_120_LP: // MEA2100-64Lp, MEA2100-120Lp

                    electrodeCount = NumberOfTotalMe2100ScuChannels;

                    for (var i = 0; i < MaxNumberOfMea2100_256Stimulators; i++)
                    {
                        stimulatorIDsOnHeadstage.Add(i + 1, new List<int>() { i });
                    }
                    break;

                case DeviceID.EnAdapterType.MEA2100: // 256 ME
                // Plain MEA2100 and every adapter type not listed above share this branch.
                default:
                    if (deviceID.IsMea21_256Device() == true)
                    {
                        // The map is filled only when the adapter type is exactly MEA2100. A 256
                        // device that arrives here through default gets an empty map.
                        if (deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.MEA2100)
                        {
                            electrodeCount = NumberOfTotalMe2100ScuChannels;

                            // MEA21 256 direct
                            for (var i = 0; i < MaxNumberOfMea2100_256Stimulators; i++)
                            {
                                stimulatorIDsOnHeadstage.Add(i + 1, new List<int>() { i });
                            }
                        }
                    }
                    else if (deviceID.IsScuDevice() == true)
                    {
                        if (isScuStimulator == true)
                        {
                            electrodeCount = -1; // no electrode data
                            // The loop bound is 2 * 2 + 8 = 12, so i runs from 8 to 11. This gives
                            // keys 9..12 mapped to outputs 8..11, the range after the 8 headstage
                            // outputs.
                            for (var i = 8; i < (NumberOfMe2100StimulatorsPerHeadstage * NumberOfMe2100StimulatorsPerHeadstage) + 8; i++)
                            {
                                stimulatorIDsOnHeadstage.Add(i + 1, new List<int>() { i });
                            }
                            break;
                        }
                        else // SCU device, not SCU stimulator
                        {
                            // The serial number suffix tells which headstage this instance opens:
                            // "-A" reads the HS1 channel count, "-B" reads HS2, and anything else
                            // means both headstages.
                            if (deviceID.SerialNumber.EndsWith("-A"))
                            {
                                // With multiple instances, a fixed per-headstage size is used (32
                                // for ME2100, 64 for MEA2100-Lp). If neither device kind matches,
                                // electrodeCount is left unchanged.
                                if (deviceID.IsMe2100OrMea2100LpMultiInstance() == true)
                                {
                                    // SCU with ME+Minis and only one headstage open
                                    // -> all 32 (ME2100) or 64 (MEA2100-Lp) 
                                    if (deviceID.IsMe2100Device() == true)
                                    {
                                        electrodeCount = NumberOfMe2100HeadstageElectrodeChannels;
                                    }
                                    else if (deviceID.IsMea2100LpDevice() == true)
                                    {
                                        electrodeCount = NumberOfMea2100_MiniHeadstageElectrodeChannels;
                                    }
                                }
                                else
                                {
                                    electrodeCount = (int)deviceID.PropDeviceConfig.ChannelCountHS1;
                                }
                            }
                            else if (deviceID.SerialNumber.EndsWith("-B"))
                            {
                                if (deviceID.IsMe2100OrMea2100LpMultiInstance() == true)
                                {
                                    if (deviceID.IsMe2100Device() == true)
                                    {
                                        electrodeCount = NumberOfMe2100HeadstageElectrodeChannels;
                                    }
                                    else if (deviceID.IsMea2100LpDevice() == true)
                                    {
                                        electrodeCount = NumberOfMea2100_MiniHeadstageElectrodeChannels;
                                    }
                                }
                                else
                                {
                                    electrodeCount = (int)deviceID.PropDeviceConfig.ChannelCountHS2;
                                }
                            }
                            else // SCU with both headstages open -> 256 ME2100
                            {
                                electrodeCount = NumberOfTotalMe2100ScuChannels;
                            }

                            // Every non-stimulator SCU instance gets keys 1..8 mapped to outputs
                            // 0..7, whichever headstage is open. Narrowing to the usable outputs
                            // happens later, through the availability filters.
                            for (var i = 0; i < NumberOfMe2100Stimulators; i++) // headstage
                            {
                                stimulatorIDsOnHeadstage.Add(i + 1, new List<int>() { i });
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true at the first headstage setting with more than 64 electrode channels.
        /// Returns false when the settings are empty. Me2100Settings must not be null.
        /// </summary>
        internal bool IsAnyHsWith512Electrodes()
        {
            bool b512Active = false;
            foreach (var hsInfo in deviceID.Me2100Settings.HeadstageSettings)
            {
                if (hsInfo.Value.NumberOfElectrodeChannels > NumberOfMea2100_MiniHeadstageElectrodeChannels)
                {
                    b512Active = true;
                    break;
                }
            }

            return b512Active;
        }

        /// <summary>
        /// Returns the first StimulusID in the map
        ///
        /// Used e.g. for documentation of RECORDER
        /// </summary>
        /// <returns></returns>
        public int GetFirstStimulusId()
        {
            var meaSettings = deviceID.Me2100Settings;
            if (meaSettings != null && deviceID.Me2100Settings.IsMe2100MultiInstanceMode == true)
            {
                return GetAllStimulusOutputs().First() -1;
            }
            else
            {
                return stimulatorIDsOnHeadstage.Values.First()[0];
            }
        }

        /// <summary>
        /// get all stimulators, do not consider connected Hs
        /// </summary>
        /// <returns></returns>
        private List<int> PrepareMe2100ScuMapping()
        {
            var tempStimulators = new List<int>();
            foreach (var headstageConnectorIndex in stimulatorIDsOnHeadstage.Keys)
            {
                foreach (var stimulatorgId in stimulatorIDsOnHeadstage[headstageConnectorIndex])
                {
                    tempStimulators.Add(stimulatorgId);
                }
            }

            return tempStimulators;                 
        }

        /// <summary>
        /// get indexes on SCU (same for TDE)
        /// </summary>
        /// <returns></returns>
        public List<int> GetAllStimulusOutputs()
        {
            var tempStimulators = new List<int>();

            if (deviceID.IsScuDevice() == true)
            {
                tempStimulators.AddRange(stimulatorIDsOnHeadstage.Keys.Where(id => availableStimulusIDs.Contains(id)));
            }
            else if (deviceID.IsMea21_256Device() == true) // directly connected
            {
                tempStimulators.AddRange(stimulatorIDsOnHeadstage.Keys.Where(id => availableStimulusIDs.Contains(id)));
            }
            else // directly connected
            {
                tempStimulators = stimulatorIDsOnHeadstage.Keys.ToList();
            }
            return tempStimulators.Select(id => id).ToList();
        }

        /// <summary>
        /// For ME+Mini connected SCU
        /// </summary>
        /// <returns></returns>
        private List<int> PrepareMe2100ScuMultiinstanceMapping()
        {
            var tempStimulators = new List<int>();
            foreach (var headstageConnectorIndex in stimulatorIDsOnHeadstage.Keys)
            {
                {
                    tempStimulators.AddRange(stimulatorIDsOnHeadstage[headstageConnectorIndex]);
                }
            }
            return FilterAvailableStimulators(tempStimulators).Select(id => id).ToList();
        }

        /// <summary>
        /// used by adapter
        /// </summary>
        /// <param name="connectorIndex"></param>
        /// <returns></returns>
        public List<int> GetStimulatorIdOfHeadstage(int connectorIndex)
        {
            var tempStimulators = new List<int>();
            tempStimulators.AddRange(stimulatorIDsOnHeadstage[connectorIndex]);
            return FilterAvailableStimulators(tempStimulators).Select(id => id).ToList();
        }

        /// <summary>
        /// used by adapter
        /// </summary>
        /// <param name="connectorIndexes"></param>
        /// <returns></returns>
        public List<int> GetStimulatorIdOfHeadstage(List<int> connectorIndexes)
        {
            var tempStimulators = new List<int>();

            // In multi-instance mode, the concatenation is returned as it is, with no availability
            // filter.
            if (deviceID.Me2100Settings != null && deviceID.Me2100Settings.IsMe2100MultiInstanceMode == true)
            {
                foreach (var headstageConnectorIndex in connectorIndexes)
                {
                    tempStimulators.AddRange(stimulatorIDsOnHeadstage[headstageConnectorIndex]);
                }
                return tempStimulators;
            }
            else
            {
                foreach (var headstageConnectorIndex in connectorIndexes)
                {
                    tempStimulators.AddRange(stimulatorIDsOnHeadstage[headstageConnectorIndex]);
                }
                // 256 programming done in SCU firmware
            }

            return FilterAvailableStimulators(tempStimulators).Select(id => id).ToList();
        }

        /// <summary>
        /// On SCU devices only the available stimulators are kept
        /// </summary>
        /// <param name="stimulators"></param>
        /// <returns></returns>
        private List<int> FilterAvailableStimulators(List<int> stimulators)
        {
            var tempStimulators = new List<int>();

            if (deviceID.IsScuDevice() == true)
            {
                tempStimulators.AddRange(stimulators.Where(id => availableStimulators.Contains(id)));
            }
            else
            {
                tempStimulators = stimulators;
            }

            return tempStimulators.Select(id => id).ToList();
        }

        /// <summary>
        /// Used in MCRack (Stimulus Generators Full View) 
        /// </summary>
        /// <param name="headstageId"></param>
        /// <returns></returns>
        public List<int> GetStimulatorsIDsOfHeadstage(int headstageId)
        {
            var tempStimulators = stimulatorIDsOnHeadstage[headstageId].Select(id => id).ToList();

            return tempStimulators;
        }

        /// <summary>
        /// Sets the available stimulus outputs and stimulus IDs
        /// </summary>
        /// <param name="availableStimulusOutputsAndIds"></param>
        public void SetAvailableStimulators(List<(int, int)> availableStimulusOutputsAndIds)
        {
            availableStimulators = availableStimulusOutputsAndIds.Select(a => a.Item1).ToList();
            availableStimulusIDs = availableStimulusOutputsAndIds.Select(a => a.Item2).ToList();
        }

        /// <summary>
        /// Lists outputs, not keys. The MEA card cases return fixed lists equal to the outputs
        /// PrepareMe2100 assigns to them. Other types flatten the map, with or without availability
        /// filtering depending on multi-instance mode.
        /// </summary>
        public List<int> GetStimulatorIdsOfHeadstage()
        {
            var tempStimulators = new List<int>();
            var adapterType = deviceID.PropDeviceConfig.AdapterType;

            switch (adapterType)
            {
                case DeviceID.EnAdapterType.MEA2100_256_TDE:
                case DeviceID.EnAdapterType.MEA2100_64_LP:
                case DeviceID.EnAdapterType.MEA2100_120_LP:
                    tempStimulators = PrepareMe2100ScuMapping();
                    break;
                case DeviceID.EnAdapterType.MEA2100:
                    if (deviceID.IsMea21_256Device() == true)
                    {
                        tempStimulators = PrepareMe2100ScuMapping();
                    }
                    else if (deviceID.IsMe2100OrMea2100LpDevice() == true)
                    {
                        // Me2100Settings is read here without a null check, unlike in
                        // GetFirstStimulusId.
                        if (deviceID.Me2100Settings.IsMe2100MultiInstanceMode == true)
                        {
                            tempStimulators = PrepareMe2100ScuMultiinstanceMapping();
                        }
                        else
                        {
                            tempStimulators = PrepareMe2100ScuMapping();
                        }
                    }
                    break;
                case DeviceID.EnAdapterType.MEACardType: // MEA1 // always headstageIndex = 1
                    tempStimulators.AddRange(new List<int>() {0, 1, 2});
                    break;
                case DeviceID.EnAdapterType.MultiChannelHS2X60MEA:
                    // A virtual device other than 0 or 1 gives an empty list.
                    var headstageIndex = deviceID.GetDeviceConfigVirtualDevice(); // 0 or 1
                    if (headstageIndex == 0)
                    {
                        tempStimulators.AddRange(new List<int>() { 0, 1, 2});
                    }
                    else if (headstageIndex == 1)
                    {
                         tempStimulators.AddRange(new List<int>() { 3, 4, 5 });
                    }
                    break;
                case DeviceID.EnAdapterType.MEACardTypeTh:
                    tempStimulators.AddRange(new List<int>() { 0, 1, 2, 3, 4, 5 });
                    break;
                // A non-SCU device arriving here returns an empty list.
                default:
                    if (deviceID.IsScuDevice() == true)
                    {
                        if (deviceID.Me2100Settings.IsMe2100MultiInstanceMode == true)
                        {
                            tempStimulators = PrepareMe2100ScuMultiinstanceMapping();
                        }
                        else
                        {
                            tempStimulators = PrepareMe2100ScuMapping();
                        }
                    }
                    break;
            }

            return tempStimulators;
        }

        /// <summary>
        /// Number of supported stimulators based on given device type
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfSupportedStimulators()
        {
            return GetStimulatorIdsOfHeadstage().Count;
        }

        /// <summary>
        /// Reverse lookup that returns the first key whose list contains the given output, or -1 if
        /// none does; e.g. output 4 on the dual headstage gives key 2. The loop variable is a map
        /// entry, not the availability field with the same name.
        /// </summary>
        public int GetHeadstageConnectorIndexFromStimulus(int stimulusChannelPing)
        {
            foreach (var availableStimulators in stimulatorIDsOnHeadstage)
            {
                if (availableStimulators.Value.Contains(stimulusChannelPing))
                {
                    return availableStimulators.Key; // headstage index
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Get number of electrode channels configured for given stimulator output
        /// </summary>
        /// <param name="selectedElectrode"></param>
        /// <param name="headstageConnectorIndex"> SCU connector 1_1 or 1_2 or </param>
        /// <returns></returns>
        public int GetNumElectrodeChannelsFromStimulusChannel(int selectedElectrode, int headstageConnectorIndex)
        {
            var electrodeSelection = 0;

            if (deviceID.IsMe2100Device() == true)
            {
                electrodeSelection = NumberOfMe2100HeadstageElectrodeChannels;
            }
            else if (deviceID.IsMea2100LpDevice() == true)
            {
                electrodeSelection = NumberOfMea2100_MiniHeadstageElectrodeChannels;

                if (deviceID.Me2100Settings.IsMe2100MultiInstanceMode == true)
                {
                    foreach (var hsSerialNo in deviceID.Me2100Settings.HeadstageSettings)
                    {
                        if (hsSerialNo.Value.SerialNumber == deviceID.Me2100Settings.SelectedMultiInstanceSerialNumber)
                        {
                            electrodeSelection = hsSerialNo.Value.NumberOfElectrodeChannels;
                            break;
                        }
                    }
                }
                else
                {
                    // header stage connector index = [1, 2] indicates the hs1_1 or 1_2
                    foreach (var hsSerialNo in deviceID.Me2100Settings.HeadstageSettings)
                    {
                        if (hsSerialNo.Value.HeadstageConnectorIndex == headstageConnectorIndex)
                        {
                            electrodeSelection = hsSerialNo.Value.NumberOfElectrodeChannels;
                            break;
                        }
                    }
                }
            }

            return electrodeSelection;
        }

        /// <summary>
        /// Calculates offset for headstage to know where the first electrode channel must start
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="headstageConnectorIndex"></param>
        /// <returns></returns>
        private int GetNumElectrodeChannelOffsetFromHeadstageSettings(Dictionary<string, Me2100HeadstageSetting> settings, int headstageConnectorIndex)
        {
            var hsList = new List<Me2100HeadstageSetting>();
            foreach (var setting in settings.Values.ToList().OrderBy(a => a.HeadstageConnectorIndex))
            {
                if (setting.NumberOfElectrodeChannels <= 0)
                {
                    continue;
                }

                hsList.Add(setting);
            }

            var ping = 0;
            foreach (var hsSetting in hsList)
            {
                if (hsSetting.HeadstageConnectorIndex < headstageConnectorIndex)
                {
                    ping += hsSetting.NumberOfElectrodeChannels;
                }
            }

            return ping;
        }

        /// <summary>
        /// Works only from the device's headstage settings and the connector index, so
        /// Me2100Settings must not be null.
        /// </summary>
        public int GetNumElectrodeChannelOffset(int stimulatorId, int headstageConnectorIndex)
        {
            return GetNumElectrodeChannelOffsetFromHeadstageSettings(deviceID.Me2100Settings.HeadstageSettings, headstageConnectorIndex);
        }

        /// <summary>
        /// Position of a 1-based stimulus ID within its pair: 1 -&gt; 1, 2 -&gt; 2, 3 -&gt; 1, 4
        /// -&gt; 2.
        /// </summary>
        public int GetStimulatorIndex(int stimulatorId)
        {
            return (stimulatorId - 1) % NumberOfMe2100StimulatorsPerHeadstage + 1;
        }

        /// <summary>
        /// Zero-based pair index: IDs 1 and 2 give 0, IDs 3 and 4 give 1. Both divisors equal 2, so
        /// SCU and 256 devices get the same result. Other devices get 0.
        /// </summary>
        public int GetHeadstageIndex(int stimulatorId)
        {
            if (deviceID.IsScuDevice() == true)
            {
                return (stimulatorId - 1) / NumberOfMe2100StimulatorsPerHeadstage;
            }
            else if (deviceID.IsMea21_256Device() == true)
            {
                return (stimulatorId - 1) / NumberOfMea2100_256StimulatorsPerWell;
            }

            return 0;
        }

        /// <summary>
        /// Inverse of GetHeadstageIndex: index 1 gives IDs {3, 4}.
        /// </summary>
        private List<int> GetStimulatorIdsFromHardwareHeadstageIndex(int headstageIndex)
        {
            return new List<int>() { headstageIndex * NumberOfMe2100StimulatorsPerHeadstage + 1, headstageIndex * NumberOfMe2100StimulatorsPerHeadstage + 2 };
        }

        /// <summary>
        /// In MultiInstanceNode two StimulusOutput the headstage properties will be set for,
        /// returns true if given StimulusOutput belongs to multiInstance sub node
        /// </summary>
        /// <param name="stimulatorId"></param>
        /// <param name="headstageConnectorIndex"></param>
        /// <returns></returns>
        public bool IsStimulatorIdOfHeadstageSerialNumber(int stimulatorId, int headstageConnectorIndex)
        {
            if (deviceID.IsScuDevice() == true || deviceID.IsMea21_256Device() == true)
            {
                if (isScuStimulator == false)
                {
                    return GetHeadstageIndex(stimulatorId) == headstageConnectorIndex;
                }

                if (deviceID.IsScuMultiInstance() == true && isScuStimulatorMultiInstance == true)
                {
                    var id = deviceID.GetScuMultiInstanceHeadstageConnectorIndex();
                    return true;
                }

                return true;
            }
            return true;
        }

        public void SetDeviceID(DeviceID deviceId)
        {
            this.deviceID = deviceId;
        }

        // The stimulator uses the mapping under the following names: stimulus IDs are the keys of
        // the map, stimulators (and triggers) its zero-based outputs.
        public void CalculateFunctionNetStimulusIDMap() => PrepareMe2100();

        /// <summary>
        /// Replaces the device and rebuilds the map in the order the other queries need.
        /// </summary>
        public void OnNewDeviceID(DeviceID deviceId)
        {
            SetDeviceID(deviceId);
            PrepareMe2100();
        }

        public void SetAvailableStimulatorIdsAndStimulusIds(List<(int, int)> availableStimulusOutputsAndIds) =>
            SetAvailableStimulators(availableStimulusOutputsAndIds);

        public List<int> GetStimulusIDs() => GetAllStimulusOutputs();

        public List<int> GetStimulatorIDs() => GetStimulatorIdsOfHeadstage();

        public List<int> GetStimulatorIDs(int stimulusID) => GetStimulatorIdOfHeadstage(stimulusID);

        public List<int> GetStimulatorIDs(List<int> stimulusIDs) => GetStimulatorIdOfHeadstage(stimulusIDs);

        public List<int> GetFunctionNetStimulatorIDs(int stimulusID) => GetStimulatorIdOfHeadstage(stimulusID);

        public int GetStimulatorIDsCount() => GetNumberOfSupportedStimulators();

        /// <summary>
        /// Goes through GetNumberOfStimulators, which in SCU multi-instance mode counts available
        /// stimulus IDs instead of outputs.
        /// </summary>
        public int GetFunctionNetStimulusIDCount() => GetNumberOfStimulators();

        /// <summary>
        /// Treats the trigger index as a zero-based output and returns the key that owns it, or -1.
        /// </summary>
        public int GetStimulusIDForTriggerIndex(int triggerIndex) => GetHeadstageConnectorIndexFromStimulus(triggerIndex);

        public bool IsStimulatorFromHeadstage(int stimulusID, int headstageConnectorIndex) =>
            IsStimulatorIdOfHeadstageSerialNumber(stimulusID, headstageConnectorIndex);

        /// <summary>
        /// The allElectrodes argument becomes the isScuStimulator1 parameter of
        /// GetAssumedStimulators.
        /// </summary>
        public (int elAmp, int elCon, int elOff) GetElectrodeValues(bool allElectrodes, int headstageConnectorIndex) =>
            GetAssumedStimulators(allElectrodes, headstageConnectorIndex);

        public int GetMeaStimulatorIndexFromScuStimulatorIndex(int stimulusID) => GetStimulatorIndex(stimulusID);

        public int CalculateAmountOfElectrodesForOneStimulusAmplifier(int stimulusID, int headstageConnectorIndex) =>
            GetNumElectrodeChannelsFromStimulusChannel(stimulusID, headstageConnectorIndex);

        public int CalculateElectrodeIndexForStimulusAmplifierElectrode(int stimulusID, int headstageConnectorIndex) =>
            GetNumElectrodeChannelOffset(stimulusID, headstageConnectorIndex);

        /// <summary>
        /// SCU multi-instance counts available stimulus IDs (keys). Every other device counts
        /// outputs.
        /// </summary>
        public int GetNumberOfStimulators()
        {
            if (deviceID.IsScuMultiInstance() == true)
            {
                return GetAllStimulusOutputs().Count;
            }
            return GetNumberOfSupportedStimulators();
        }

        /// <summary>
        /// Starts from ElectrodeIdOffset and ElectrodeCount, so a non-SCU 2x60MEA B side returns
        /// (60, 60, 60). SCU devices override these from the headstage settings. The second element
        /// is the send offset plus any headstage offset.
        /// </summary>
        public (int numberOfElectrodes, int numberOfReturnValues, int stimSendOffset) GetAssumedStimulators(bool isScuStimulator1, int headstageConnectorIndex)
        {
            var stimSendOffset = ElectrodeIdOffset; // hs60B is always filled up with 0

            var electrodeSelection = ElectrodeCount;

            var headstageOffset = 0;

            // Computed for every device. The SCU branches below read its first element, so they
            // need at least one available stimulus ID.
            var stimulatorIds = GetAllStimulusOutputs();

            if (deviceID.IsScuDevice() == true)
            {
                if (deviceID.IsScuMultiInstance() == true)
                {
                    // In multi-instance mode, the send offset becomes the channel total of lower
                    // connectors; e.g. a 64-channel headstage on connector 1 gives 64 for
                    // connector 2.
                    stimSendOffset = GetNumElectrodeChannelOffset(stimulatorIds[0], headstageConnectorIndex);
                }

                // In single-instance mode with the flag false, the offset is added through
                // headstageOffset instead, so it appears only in the second element. For connector
                // 2 behind 64 channels, the tuple is (count, 64, 0).
                if (deviceID.IsScuMultiInstance() == false && isScuStimulator1 == false)
                {
                    headstageOffset = GetNumElectrodeChannelOffset(GetStimulatorIdsFromHardwareHeadstageIndex(headstageConnectorIndex)[0], headstageConnectorIndex);
                }

                // With the flag false, the device-wide count is replaced by the per-headstage
                // count, e.g. 32 on ME2100.
                if (isScuStimulator1 == false)
                {
                    electrodeSelection = GetNumElectrodeChannelsFromStimulusChannel(stimulatorIds[0], headstageConnectorIndex);
                }
            }

            return (electrodeSelection, stimSendOffset + headstageOffset, stimSendOffset);
        }

    }
}
