/*
 * Applies per-array cross-channel operations to incoming electrode data packets, forwards the
 * merged result on the electrode out port, and feeds input and output plots. Stream-settings
 * notifications drive everything. HandleInPortStreamSettingsChanged calls
 * SyncCrossChannelInstrumentSettingsWithMeaLayoutSettings, which rebuilds the persisted per-array
 * settings keyed by serial number, records headstage offsets and then recreates the runtime
 * operations in crossChannelOperationsPerArray. DoContinuousWork reads those operations under
 * eventSyncLock, the same lock that the layout, channel-map and selected-array handlers hold while
 * they rebuild them. Array index and serial number are mapped both ways from the current in-port
 * layout in three cases: multi-linear layout, several arrays, or one array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using CommonInstruments.CommonCrossChannelInstrument;
using BranelorDisplayControls.DataDisplay;
using WelraTra;
using WelraTra.Helper;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;

namespace LorreNia.SelraNor
{
    [BranelorExtensionMetadata(
        UniqueName        = "CrossChannelInstrument",
        Description       = "Instrument to execute cross-channel operations on electrode raw data",
        DisplayName       = "Cross-Channel",
        DeviceCategory    = "None",
        PaletteCategory   = "General",
        Guid              = "92EBA94C-9644-406F-B160-908768816281",
        OperationMode     = "Experimenter",
        VersionMajor      = 1,
        VersionMinor      = 0,
        VersionPatchLevel = 0,
        VersionBuild      = "0",
        ReleaseTag        = "Public",
        StatusTag         = "Standard",
        Cardinality       = "Multiple",
        BundleName        = "LorreNia",
        Author            = "Example Instruments Ltd",
        Copyright         = "(c) 2015 - 2018 Example Instruments Ltd. All rights reserved.",
        Url               = "http://www.vendor.example",
        IconImagePath     = "Resources/CrossChannelInstrumentIcon.png"
    )]
    public partial class CrossChannelInstrument : CrossChannelInstrumentBase
    {
        #region Constructor

        /// <summary>
        /// The view model is built with a reference to this instrument, and the lock that guards
        /// the per-array operations is created last.
        /// </summary>
        public CrossChannelInstrument()
        { 
            InitializeStreams();
            Settings         = new CrossChannelInstrumentSettings();
            crossChannelInstrumentViewModel = new CrossChannelInstrumentViewModel(this);
            eventSyncLock    = new object();
        }

        #endregion

        #region Overrides

        #region Settings

        /// <summary>
        /// Maps an array index to its runtime operation. With a multi-linear layout of more than
        /// one array, the index becomes a multi-well array name, and a name that fails the
        /// headstage serial-number check yields null instead of a lookup. With several arrays but
        /// no multi-linear info, the plain array name is the key. Otherwise the first operation is
        /// returned, so a single-array layout ignores arrayIndex. The indexer requires the name to
        /// be a key, and those keys are added by RecreateCrossChannelOperations.
        /// </summary>
        protected override CrossChannelOperationType GetCrossChannelOperationSettings(int arrayIndex)
        {
            var dataInPort = GetInPortStreamSettings();
            // This branch is tested before the plain multi-array one, so a multi-linear layout
            // with several arrays uses multi-well array names rather than plain array names.
            if (dataInPort?.MeaLayout?.MultiWellInfo.MultiLinearLayoutInfo != null && GetInPortStreamSettings().MeaLayout.GetNumberOfArrays() > 1)
            {
                var arrayName = GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
                if (!Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(arrayName))
                {
                    return null;
                }
                return crossChannelOperationsPerArray[arrayName];
            }
            if (dataInPort?.MeaLayout?.GetNumberOfArrays() > 1)
            {
                var arrayName = GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                return crossChannelOperationsPerArray[arrayName];
            }

            return crossChannelOperationsPerArray.Values.First();
        }

        /// <summary>
        /// Uses the same three-way split as GetCrossChannelOperationSettings but returns the key
        /// itself. In the single-array case the key comes from the persisted settings rather than
        /// the runtime dictionary. With no persisted entries the result is null. No serial-number
        /// check is made here; RecreateCrossChannelOperations applies it to the result.
        /// </summary>
        protected override string GetSerialNumber(int arrayIndex)
        {
            var dataInPort = GetInPortStreamSettings();
            if (dataInPort?.MeaLayout?.MultiWellInfo.MultiLinearLayoutInfo != null && GetInPortStreamSettings().MeaLayout.GetNumberOfArrays() > 1)
            {
                return GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
            }
            if (dataInPort?.MeaLayout?.GetNumberOfArrays() > 1)
            {
                return GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
            }
            // After a single-array sync the persisted dictionary holds exactly one entry, keyed by
            // the layout's MeaID, so this first key is that MeaID.
            if (CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Count > 0)
            {
                return CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Keys.First();
            }

            return null;
        }

        /// <summary>
        /// Inverts GetSerialNumber by linear search: each index is turned into its serial number
        /// and compared. A multi-linear layout searches as many indices as it has MultiLinear
        /// entries, and a multi-array layout searches GetNumberOfArrays indices. Both return -1
        /// when nothing matches. A single array, or missing in-port settings, always yields 0
        /// whatever serial number is passed. Example: with "A" at index 0 and "B" at index 1,
        /// GetArrayIndex("B") fails at 0 and returns 1.
        /// </summary>
        protected override int GetArrayIndex(string serialNumber)
        {
            var dataInPort = GetInPortStreamSettings();
            if (dataInPort?.MeaLayout?.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                // Each pass calls GetSerialNumber, which reads the in-port settings again, so a
                // lookup costs one index-to-name conversion per array until a match is found.
                for (int i = 0; i < GetInPortStreamSettings().MeaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Count; i++)
                {
                    if (GetSerialNumber(i) == serialNumber)
                    {
                        return i;
                    }
                }
                return -1;
            }
            if (GetInPortStreamSettings()?.MeaLayout?.GetNumberOfArrays() > 1)
            {
                for (int i = 0; i < GetInPortStreamSettings().MeaLayout.GetNumberOfArrays(); i++)
                {
                    if (GetSerialNumber(i) == serialNumber)
                    {
                        return i;
                    }
                }
                return -1;
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Brings the persisted per-array settings in line with a new layout, then rebuilds the
        /// headstage offsets and the runtime operations from them. A null device ID or null layout
        /// leaves everything unchanged. Otherwise one of four branches decides which stored entries
        /// survive: multi-linear, multi-array, single array with one stored entry, or any other
        /// single-array case.
        /// </summary>
        private void SyncCrossChannelInstrumentSettingsWithMeaLayoutSettings(DeviceID deviceID, MeaLayout newMeaLayout)
        {
            if (deviceID == null)
            {
                return;
            }

            if (newMeaLayout == null)
            {
                return;
            }

            // For a device with variant headstages, a layout without multi-linear info returns
            // here, skipping the flag updates and rebuilds at the end as well.
            bool hasVariantHeadstages = deviceID.HasVariantHeadstages();
            if (hasVariantHeadstages)
            {
                if (newMeaLayout.MultiWellInfo.MultiLinearLayoutInfo == null)
                {
                    return;
                }
            }

            var multiLinearLayoutInfo = newMeaLayout.MultiWellInfo.MultiLinearLayoutInfo;
            if (multiLinearLayoutInfo != null)
            {
                // IsMultiLinearLayout still describes the previous layout here, because it is
                // overwritten only after the branches. If the previous layout was also
                // multi-linear, the stored entries are kept and only adjusted by offset. On a
                // switch into multi-linear, every entry is replaced with defaults.
                var wasMultiLinearLayout = CrossChannelInstrumentSettings.IsMultiLinearLayout;
                if (wasMultiLinearLayout)
                {
                    AdaptHeadstageOffsetDictionary(newMeaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear);
                }
                else
                {
                    AdaptCrossChannelOperationSettingsPerArray(newMeaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.ToList());
                }
            }
            else if (newMeaLayout.GetNumberOfArrays() > 1)
            {
                // When the previous layout was also multi-well, the stored and new serial numbers
                // are compared as sorted sequences. For example, stored {B, A} and new {A, B}
                // compare equal, so the settings are kept unless the reference check below asks
                // for a rebuild. Coming from a single-array layout, every array gets fresh default
                // settings.
                if (CrossChannelInstrumentSettings.IsMultiWellLayout)
                {
                    var previousSerialNumbers = CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Keys.ToList();
                    var newSerialNumbers = newMeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(eAI => eAI.ArrayName).ToList();
                    // Sorting both sides makes array order irrelevant. A repeated name still
                    // changes the result, because SequenceEqual compares element by element.
                    var needsAdaptation = !previousSerialNumbers.OrderBy(s => s).SequenceEqual(newSerialNumbers.OrderBy(s => s));
                    if (needsAdaptation)
                    {
                        AdaptCrossChannelOperationSettingsPerArray(newSerialNumbers);
                    }
                    else
                    {
                        // Walks the arrays and stops at the first one for which
                        // ReferenceChannelExists returns true. That single result rebuilds the
                        // entries of every array, not just that one.
                        for (int i = 0; i < newMeaLayout.GetNumberOfArrays(); i++)
                        {
                            var serialNumber   = newMeaLayout.GetArrayNameFromArrayIndex(i);
                            var hardwareIDs    = newMeaLayout.GetHardwareIDsForArray(i);
                            var oldSetting     = CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[serialNumber];
                            // needsAdaptation is false on entry to this loop, so the break fires
                            // at the first true result from ReferenceChannelExists.
                            needsAdaptation |= ReferenceChannelExists(newMeaLayout, oldSetting, hardwareIDs);
                            if (needsAdaptation)
                            {
                                break;
                            }
                        }

                        if (needsAdaptation)
                        {
                            AdaptCrossChannelOperationSettingsPerArray(newSerialNumbers);
                        }
                    }
                }
                else
                {
                    var serialNumbers = newMeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(s => s.ArrayName).ToList();
                    AdaptCrossChannelOperationSettingsPerArray(serialNumbers);
                }
            }
            else if (CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Count == 1)
            {
                var availableHardwareIDs = newMeaLayout.GetAvailableElectrodeHardwareIDs();
                var oldSettings          = CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Values.First();
                if (ReferenceChannelExists(newMeaLayout, oldSettings, availableHardwareIDs))
                {
                    CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray                      = new Dictionary<string, CrossChannelOperationSettings>
                    {
                        { newMeaLayout.MeaID, new SimpleReferenceSettings() }
                    };
                }
                else
                {
                    // The right-hand side is evaluated before the assignment, so First() still
                    // reads the old dictionary.
                    CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>
                    {
                        { newMeaLayout.MeaID, CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Values.First() }
                    };
                }
            }
            else
            {
                // Single array with zero or several stored entries: start over with one default
                // entry keyed by MeaID.
                CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>
                {
                    { newMeaLayout.MeaID, new SimpleReferenceSettings() }
                };
            }

            // These flags are written only after the branches, so the branch selection above sees
            // the previous layout's kind and the next call sees this one.
            CrossChannelInstrumentSettings.IsMultiLinearLayout                       = newMeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;
            CrossChannelInstrumentSettings.IsMultiWellLayout                         = newMeaLayout.GetNumberOfArrays() > 1;

            // Offsets are recorded only after AdaptHeadstageOffsetDictionary has compared against
            // the old ones. Operations are recreated last because they are built from the settings
            // entries fixed above.
            CopyHardwareIDToElectrodeArrayMapping(newMeaLayout);
            RecreateCrossChannelOperations(newMeaLayout);
        }

        /// <summary>
        /// Rebuilds the headstage-offset map from scratch. Each multi-linear entry that passes the
        /// serial-number check maps to the Offset of its first channel, or to -1 if it has no
        /// channels. A non-multi-linear layout leaves the map empty. Example: an entry whose
        /// channels have offsets 32 and 33 stores 32. AdaptHeadstageOffsetDictionary compares
        /// against these values on the next multi-linear layout change.
        /// </summary>
        private void CopyHardwareIDToElectrodeArrayMapping(MeaLayout newMeaLayout)
        {
            Dictionary<string, int> headstageOffsetDictionary = CrossChannelInstrumentSettings.HeadstageOffsetDictionary;
            headstageOffsetDictionary.Clear();
            if (newMeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                foreach (KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> multiLinear in newMeaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear)
                {
                    if (!Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(multiLinear.Key))
                    {
                        continue;
                    }
                    if (multiLinear.Value.Any())
                    {
                        CrossChannelInstrumentSettings.HeadstageOffsetDictionary.Add(multiLinear.Key, multiLinear.Value.First().Offset);
                    }
                    else
                    {
                        CrossChannelInstrumentSettings.HeadstageOffsetDictionary.Add(multiLinear.Key, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Discards all runtime operations and builds one per array index from the persisted
        /// settings through CrossChannelOperationTypeFactory. Indices whose serial number fails the
        /// check are skipped. The persisted dictionary must hold an entry for every serial number
        /// that passes the check, or the indexer throws; the sync branches above create these
        /// entries.
        /// </summary>
        private void RecreateCrossChannelOperations(MeaLayout newMeaLayout)
        {
            Dictionary<string, CrossChannelOperationType> dictionary = crossChannelOperationsPerArray;
            dictionary.Clear();
            // The outer list is indexed by array index, and allChannelsFromLayout[i] is handed to
            // the default reference below, so its order must follow the array index used in the
            // loop.
            List<List<ChannelIdentifier>> allChannelsFromLayout = CrossChannelInstrumentBase.GetAllChannelsFromLayout(newMeaLayout);
            for (int i = 0; i < newMeaLayout.GetNumberOfArrays(); i++)
            {
                // GetSerialNumber reads the layout from the in-port stream settings, not from
                // newMeaLayout, so the key depends on what the in-port settings hold at this
                // moment.
                string serialNumber = GetSerialNumber(i);
                if (!Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(serialNumber))
                {
                    continue;
                }
                crossChannelOperationsPerArray.Add(serialNumber, CrossChannelOperationTypeFactory.GetCrossChannelOperationType(CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[serialNumber]));
                // A simple reference without a reference channel gets a default reference:
                // the electrode whose ID is 0. If several match, the last one in hardware-ID order
                // wins. If none match, the settings stay without a reference.
                if (crossChannelOperationsPerArray[serialNumber].Type == CrossChannelOperationTypeEnum.SimpleReference && ((SimpleReferenceSettings)crossChannelOperationsPerArray[serialNumber].Settings).ReferenceChannel == null)
                {
                    MeaElectrode meaElectrode = null;
                    List<int> hardwareIDsForArray = newMeaLayout.GetHardwareIDsForArray(i);
                    foreach (int num in hardwareIDsForArray)
                    {
                        MeaElectrode electrodeFromHardwareID = newMeaLayout.GetElectrodeFromHardwareID(num);
                        if (electrodeFromHardwareID.ID == 0)
                        {
                            meaElectrode = electrodeFromHardwareID;
                        }
                    }
                    if (meaElectrode != null)
                    {
                        // The new settings carry the chosen electrode's hardware ID and name plus
                        // the array's full channel list, and they replace the operation's settings
                        // in place.
                        crossChannelOperationsPerArray[serialNumber].Settings = new SimpleReferenceSettings(meaElectrode.HardwareID, meaElectrode.Name, allChannelsFromLayout[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Used only when both the previous and the new layout are multi-linear. Known headstages
        /// keep their entries unless their offset changed. Headstages new to the layout get default
        /// settings. Names failing the serial-number check are skipped. Entries for headstages
        /// absent from the new layout are not removed here.
        /// </summary>
        private void AdaptHeadstageOffsetDictionary(Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> multiLinear)
        {
            foreach (KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> keyValue in multiLinear)
            {
                if (!Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(keyValue.Key))
                {
                    continue;
                }

                if (CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.ContainsKey(keyValue.Key))
                {
                    // A stored offset that differs from the new one means the headstage moved, so
                    // its settings are reset. A headstage with no stored offset, or with no
                    // channels, keeps its settings.
                    if (CrossChannelInstrumentSettings.HeadstageOffsetDictionary.ContainsKey(keyValue.Key) && keyValue.Value.Any()
                        && CrossChannelInstrumentSettings.HeadstageOffsetDictionary[keyValue.Key] != keyValue.Value.First().Offset)
                    {
                        CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[keyValue.Key] = new SimpleReferenceSettings();
                    }
                }
                else
                {
                    CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Add(keyValue.Key, new SimpleReferenceSettings());
                }
            }
        }

        /// <summary>
        /// Replaces the whole persisted dictionary, so every earlier per-array choice is dropped.
        /// Each name that passes the serial-number check gets a default SimpleReferenceSettings. A
        /// name listed twice would make Dictionary.Add throw ArgumentException.
        /// </summary>
        private void AdaptCrossChannelOperationSettingsPerArray(List<string> serialNumbers)
        {
            CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>();
            foreach (string serialNumber in serialNumbers)
            {
                if (!Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(serialNumber))
                {
                    continue;
                }
                CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Add(serialNumber, new SimpleReferenceSettings());
            }
        }

        /// <summary>
        /// Parses the XML and hands the root element's first child to
        /// CrossChannelInstrumentSettings.FromXmlString. The loaded settings and user-defined name
        /// are adopted whatever result that returns, and the result is passed back to the caller.
        /// If the view model exists, the loaded input and output display settings and the name are
        /// pushed into it.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            CrossChannelInstrumentSettings loadedSettings;
            // XElement.Parse throws on malformed XML. The settings are read from FirstNode, one
            // level below the root element.
            var result = CrossChannelInstrumentSettings.FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out loadedSettings);
            CrossChannelInstrumentSettings = loadedSettings;
            UserDefinedInstrumentName = CrossChannelInstrumentSettings.UserDefinedName;

            if (crossChannelInstrumentViewModel != null)
            {
                //Set DataDisplaySettings in ViewModels
                ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).OutputDataDisplayVM.SetDataDisplaySettings(loadedSettings.OutputDataDisplaySettings);
                ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).InputDataDisplayVM.SetDataDisplaySettings(loadedSettings.InputDataDisplaySettings);
                crossChannelInstrumentViewModel.UserDefinedInstrumentName = CrossChannelInstrumentSettings.UserDefinedName;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Creates the view and binds it to the shared view model. Each data display gets its own
        /// display view model as DataContext, and each display view model is handed its view back,
        /// so the two are linked in both directions.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            CrossChannelInstrumentUI UI = new CrossChannelInstrumentUI();
            UI.DataContext              = null;
            UI.DataContext              = crossChannelInstrumentViewModel;
            UI.InputDataDisplay.DataContext = ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).InputDataDisplayVM;
            UI.OutputDataDisplay.DataContext = ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).OutputDataDisplayVM;

            ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).InputDataDisplayVM.DataDisplayView = UI.InputDataDisplay;
            ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).OutputDataDisplayVM.DataDisplayView = UI.OutputDataDisplay;

            return UI;
        }

        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            crossChannelInstrumentViewModel.ThemeChanged(oldTheme, newTheme);
        }

        /// <summary>
        /// Without an in-port stream nothing happens. Otherwise the view model is marked as
        /// acquiring, and DoResumeDataProcessing is reused to clear both plots. The result is
        /// always OK.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            StreamSettings dataInPort = GetInPortStreamSettings();
            if (dataInPort == null)
                return ResultTuple.CreateOkTuple();

            ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).IsDataAcquisitionRunning = true;

            DoResumeDataProcessing(0);

            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            if (GetInPortStreamSettings() == null)
                return ResultTuple.CreateOkTuple();

            // A stop caused by a finished recording leaves the view model's running flag set; only
            // other stops clear it.
            if (!fromRecordingFinished)
            {
                ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).IsDataAcquisitionRunning = false;
            }

            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// When the instrument window is open, clears the input and output displays and turns off
        /// offline zoom for both, through UIAction.Invoke. Without an in-port stream nothing is
        /// done. The result is always OK.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            StreamSettings dataInPort = GetInPortStreamSettings();
            if (dataInPort == null)
                return ResultTuple.CreateOkTuple();

            if (Settings.IsInstrumentWindowOpen)
            {
                UIAction.Invoke(() =>
                {
                    DataDisplayViewModel dataDisplayViewModel = ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).InputDataDisplayVM;
                    dataDisplayViewModel.Clear();
                    dataDisplayViewModel.ZoomOffline = false;
                    ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).OutputDataDisplayVM.Clear();
                    ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).OutputDataDisplayVM.ZoomOffline = false;
                });
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// For each packet, every array's operation processes the whole packet and returns chunks
        /// keyed by channel. These are merged into one packet that keeps the input's From and To,
        /// is tagged with the cross-channel stream ID, plotted, and forwarded. First-data and
        /// new-data events go out only for a non-empty result. A progress event is sent for every
        /// packet, including empty ones.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            StreamSettings dataInPort = GetInPortStreamSettings();

            if (dataInPort == null)
                return;

            if (IsDataAcquisitionCanceled)
                return;

            var dataPacketEventArgs = (DataPacketEventArgs)dataArgs;

            var transformedData = new Dictionary<int, Branelor.DataStream.DataChunk<int>>();
            // Rebuilds of crossChannelOperationsPerArray in the layout, channel-map and
            // selected-array handlers take this same lock. Clearing the dictionary while this
            // foreach runs would throw InvalidOperationException.
            lock (eventSyncLock)
            {
                foreach (var crossChannelOperationType in crossChannelOperationsPerArray.Values)
                {
                    foreach (var atDataChunk in crossChannelOperationType.Process(dataPacketEventArgs.DataPacket, crossChannelStreamSettings.StreamID))
                    {
                        // Indexer assignment rather than Add: if two operations return the same
                        // channel key, the later one wins and no exception is raised.
                        transformedData[atDataChunk.Key] = atDataChunk.Value;
                    }
                }
            }

            var modifiedPacket = new DataPacketEventArgs(crossChannelStreamSettings.StreamID,
                new Branelor.DataStream.RawDataPacket<int>(dataPacketEventArgs.DataPacket.From, dataPacketEventArgs.DataPacket.To, transformedData));

            // PlotMeaData only queues work for the UI thread, so plotting does not hold up
            // forwarding the packet below.
            PlotMeaData(dataPacketEventArgs.DataPacket, modifiedPacket.DataPacket);

            if (modifiedPacket.DataPacket.Data.Count > 0)
            {
                Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtFirstData(new ProgressEventArgs(modifiedPacket.DataPacket.To, modifiedPacket.StreamID));
                Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtNewData(modifiedPacket);
            }
            Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtProgress(new ProgressEventArgs(modifiedPacket.DataPacket.To, modifiedPacket.StreamID));
        }

        /// <summary>
        /// Does nothing unless the instrument window is open. Otherwise it captures the view on the
        /// calling thread and queues an asynchronous UI action through BeginInvoke. That action
        /// adds the original packet to the input plot and, if it holds data, the processed packet
        /// to the output plot.
        /// </summary>
        private void PlotMeaData(
            Branelor.DataStream.RawDataPacket<int> originalDataPacket,
            Branelor.DataStream.RawDataPacket<int> modifiedDataPacket)
        {
            if (Settings.IsInstrumentWindowOpen)
            {
                var xCrossChannelView = UI as CrossChannelInstrumentUI;
                UIAction.BeginInvoke(() =>
                {
                    var xDataDisplayVM       = (CrossChannelInstrumentViewModel)xCrossChannelView.DataContext;
                    var dataDisplayViewModel = xDataDisplayVM.InputDataDisplayVM;
                    //add input data
                    dataDisplayViewModel.AddElectrodeData(originalDataPacket);
                    //add output data
                    if (modifiedDataPacket.Data.Count > 0)
                        xDataDisplayVM.OutputDataDisplayVM.AddElectrodeData(modifiedDataPacket);
                });
            }
        }

        /// <summary>
        /// Dispatches on the kind of stream-settings change. enableSyncVm is false while a case
        /// runs and true afterwards, and notifyOutPort is always true. The final SyncVm call is
        /// skipped for RemoveStream, LayoutChanged and SetSelectedArray; the last two already call
        /// SyncVm inside the lock.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            enableSyncVm = false;
            switch (changedAction)
            {
                // A new stream syncs the settings, selected array and sample rate, fills the
                // channel map, copies settings to the out port, and registers progress tracking,
                // all outside the lock. The sample rate is read only when the layout is present
                // and the stream carries a unit handler.
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.AddStream:
                    SyncCrossChannelInstrumentSettingsWithMeaLayoutSettings(deviceID, args.StreamSettings.MeaLayout);
                    crossChannelInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                    var addedSampledStreamSettings = args.StreamSettings as SampledDataStreamSettings;
                    if (args.StreamSettings.MeaLayout != null && addedSampledStreamSettings.PhysicalUnitInfoHandler != null)
                    {
                        crossChannelInstrumentViewModel.SignalSampleFrequency = addedSampledStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    }
                    SetInPortChannelStateMap(args);
                    CopySettingsToOutPort(args);
                    // Passes true to SetLayout except when the stream arrives through
                    // deserialization.
                    SetLayout(!isFromDeserialize);
                    progressHandler.AddStream(args.StreamSettings);
                    break;
                // The whole layout update runs under the lock, so DoContinuousWork cannot process
                // a packet with half-rebuilt operations.
                case EnStreamSettingsChangedAction.LayoutChanged:
                    lock (eventSyncLock)
                    {
                        SyncCrossChannelInstrumentSettingsWithMeaLayoutSettings(deviceID, args.StreamSettings.MeaLayout);
                        crossChannelInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                        SetInPortChannelStateMap(args);
                        SetInPortMeaLayout(args);
                        SetInPortSampledStreamSettings(args);
                        CopySettingsToOutPort(args);
                        // Without a unit handler, the sample frequency falls back to the constant
                        // 2e4m.
                        crossChannelInstrumentViewModel.SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler == null ? 2e4m : ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                        //Set layout new
                        SetLayout(false);
                        //Notify UI to repaint
                        enableSyncVm = true;
                        SyncVm();
                    }
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;
                case EnStreamSettingsChangedAction.ConnectionRemoved:
                case EnStreamSettingsChangedAction.RemoveStream:
                    // On removal the out port's channel map and layout are cleared and the stream
                    // is marked as not sending progress. ConnectionRemoved still reaches the final
                    // SyncVm below; RemoveStream does not.
                    var outPort                     = Ports.GetDataOutPort(EnStreamType.Electrode);
                    outPort.OutPortStreamSettings.ChannelStateMap = null;
                    outPort.OutPortStreamSettings.MeaLayout       = null;
                    crossChannelStreamSettings.DoesNotSendProgress = true;
                    //Reset Model
                    Reset();
                    //Reset layout
                    ResetLayout();
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;
                case EnStreamSettingsChangedAction.SetChannelStateMap:
                    //Set inPort channelStateMap
                    Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0].ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
                    Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
                    lock (eventSyncLock)
                    {
                        //Update ElectrodeDataStream
                        MakeInfoFromChannelStateMap();
                        //Set layout new
                        SetLayout(false);
                    }
                    break;
                case EnStreamSettingsChangedAction.SetSampleRate:
                    //Set SamplingFrequency
                    SetInPortSampledStreamSettings(args);
                    CopySettingsToOutPort(args);
                    var cSampledStreamSettings   = (SampledDataStreamSettings)args.StreamSettings;
                    crossChannelInstrumentViewModel.SignalSampleFrequency = cSampledStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();

                    var cvm = (CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel;
                    // The input display's ADC step factor is the stream's conversion factor
                    // divided by 1000000.
                    cvm.InputDataDisplayVM.ElectrodeSampleRate = cSampledStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    cvm.InputDataDisplayVM.ElectrodeAdcStepFactor = cSampledStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;

                    // The output display's rate, step factor and the gain values are set only
                    // while the output display has no series yet.
                    if (!cvm.OutputDataDisplayVM.RenderableSeriesViewModels.Any())
                    {
                        cvm.OutputDataDisplayVM.ElectrodeSampleRate = cSampledStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                        cvm.OutputDataDisplayVM.ElectrodeAdcStepFactor = cSampledStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                        CrossChannelInstrumentViewModel.SetGainValues(cvm.InputDataDisplayVM, cSampledStreamSettings);
                    }

                    //Update ElectrodeDataStream
                    MakeInfoFromChannelStateMap();
                    break;
                case EnStreamSettingsChangedAction.SetMeaLayout:
                    lock (eventSyncLock)
                    {
                        SyncCrossChannelInstrumentSettingsWithMeaLayoutSettings(deviceID, args.StreamSettings.MeaLayout);
                        crossChannelInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                    }
                    // The matching in-port stream receives either null or a copy of the new map
                    // regenerated with the sender's selection. MakeInfoFromChannelStateMap then
                    // rebuilds from that map, which here runs outside the lock.
                    var matchingInStreams = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        matchingInStreams[0].ChannelStateMap = null;
                    }
                    else
                    {
                        matchingInStreams[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        matchingInStreams[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }
                    MakeInfoFromChannelStateMap();
                    SetInPortMeaLayout(args);
                    SetInPortSampledStreamSettings(args);
                    CopySettingsToOutPort(args);
                    SetLayout(true);
                    break;
                case EnStreamSettingsChangedAction.SetSelectedArray:
                    lock(eventSyncLock)
                    {
                        // The same index is written to the matching in-port stream and to the out
                        // port. SetSelectedElectrodeArray is told whether acquisition is running.
                        Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0].SelectedArrayIndex = ((SampledDataStreamSettings)args.StreamSettings).SelectedArrayIndex;
                        Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings.SelectedArrayIndex                                                                                                                                                         = ((SampledDataStreamSettings)args.StreamSettings).SelectedArrayIndex;
                        SetSelectedElectrodeArray(((SampledDataStreamSettings)args.StreamSettings).SelectedArrayIndex, ((CrossChannelInstrumentViewModel)crossChannelInstrumentViewModel).IsDataAcquisitionRunning);
                        enableSyncVm = true;
                        SyncVm();
                    }
                    break;
                default:
                    break;
            }

            notifyOutPort = true;
            enableSyncVm  = true;
            // LayoutChanged and SetSelectedArray already called SyncVm inside the lock, so they
            // are excluded here along with RemoveStream.
            if (changedAction != EnStreamSettingsChangedAction.RemoveStream
                && changedAction != EnStreamSettingsChangedAction.LayoutChanged
                && changedAction != EnStreamSettingsChangedAction.SetSelectedArray)
            {
                SyncVm();
            }
        }

        #region Private Members

        /// <summary>
        /// Held by DoContinuousWork while it iterates crossChannelOperationsPerArray, and by the
        /// handler cases that rebuild the operations or the channel layout.
        /// </summary>
        private readonly object eventSyncLock;

        #endregion
    }
}
