/*
 * Filters electrode sample data from the electrode in port and forwards it on the electrode out
 * port, and keeps a per-array set of filter parameters in step with the incoming stream layout.
 * Each data packet goes through the base class's GetFilteredData. When the window is open, the raw
 * and filtered packets are drawn together, and the filtered packet is then sent downstream with
 * first-data, new-data and progress events. Stream-setting notifications from the in port go to
 * HandleInPortStreamSettingsChanged. It rebuilds the FilterParameters dictionary through
 * UpdateFilterSettings, copies settings to the out port, refreshes the display layout and rates,
 * and calls UpdateOutPortSettings. That method derives the downsampled output rate and channel
 * ticks and announces them to the next instrument. FilterSettings, the view model and
 * downSampleFactor are shared by all these paths, and a start runs through the resume path so the
 * DSP filter exists before data arrives.
 */
using CommonInstruments.CommonFilterInstrument;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorDisplayControls.FilterDisplay;
using Branelor.DataStream;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace LorreNia.MineRix
{
    /// <summary>
    /// Derived from FilterInstrumentBase, which is a template for filter instruments
    /// </summary>
    [BranelorExtensionMetadataAttribute(// --- General ---
     UniqueName = "FilterInstrument",
     Description = "Filter for electrode raw data",
     DisplayName = "Filter",
     DeviceCategory = "None",
     PaletteCategory = "General",
     Guid = "57AB493D-70CF-4076-ABB9-97A544212457",

     // --- Operation mode ---
     OperationMode = "Experimenter",

     // --- Version ---
     VersionMajor = 1,
     VersionMinor = 0,
     VersionPatchLevel = 0,
     VersionBuild = "0",

     // --- Status ---
     ReleaseTag = "Public",
     StatusTag = "Standard",

     // --- Download and upload info for extension management ---
     Cardinality = "Multiple",

     // --- Bundling ---
     BundleName = "LorreNia",

     // --- Copyright and Author ---
     Author = "Example Labs",
     Copyright = "(c) 2014 - 2018 Example Labs. All rights reserved.",
     Url = "http://www.examplelabs.example",

     // --- Icon ---
     IconImagePath = "Resources/FilterIcon.png")]
    public class FilterInstrument : FilterInstrumentBase
    {
        // member variables
        private bool settingChanged;
        /// <summary>
        /// These flags and settingChanged are handed unchanged to the display view model's
        /// SetChannelLayout each time UpdateChannelLayout runs.
        /// </summary>
        private bool usePhysicalUnits;
        private bool useAnalogUnits;

        #region Overridden public methods
        /// <summary>
        /// Picks the FilterParameter for one array index in one of three ways. Multi-linear layouts
        /// look it up by MEA ID. Layouts with more than one array look it up by array name.
        /// Anything else uses the single stored entry.
        /// </summary>
        public override FilterParameter GetFilterParameter(int arrayIndex)
        {
            // The null-conditional chain lets a missing in port setting or layout fall through to
            // the later checks instead of throwing here.
            if (GetInPortStreamSettings()?.MeaLayout?.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                // get the MEA ID
                var meaID = GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);

                // IDs that fail the headstage serial check get null. AddMeaNamesFromLayout and
                // SetMeaNamesFromLayout skip the same IDs, so such IDs are never keys in
                // FilterParameters.
                if (!Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(meaID))
                {
                    return null;
                }

                // A valid ID without an entry gets a fresh default FilterParameter, and that
                // object is not stored in the dictionary, so changes to it are not kept.
                return FilterSettings.FilterParameters.ContainsKey(meaID) ? FilterSettings.FilterParameters[meaID] : new FilterParameter();
            }

            // With null settings or layout, the lifted comparison null > 1 is false, so control
            // falls through to the single-array case.
            if (GetInPortStreamSettings()?.MeaLayout?.GetNumberOfArrays() > 1)
            {
                // The indexer expects the array name to be a key already, as placed by the
                // multiwell branch of UpdateFilterSettings.
                return FilterSettings.FilterParameters[GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex)];
            }

            // Single-array case, which needs at least one entry. The single-array branch of
            // UpdateFilterSettings leaves exactly one, keyed by the layout's MEA ID.
            return FilterSettings.FilterParameters.First().Value;
        }
        #endregion

        #region Construction/Initialization
        /// <summary>
        /// Construction in order to initialize member variables
        /// </summary>
        public FilterInstrument()
        {
            // The view model is created last, so the streams and Settings already exist when it
            // receives this instrument.
            InitializeStreams();

            Settings = new FilterSettings();

            filterInstrumentViewModel = new FilterInstrumentViewModel(this);
        }

        /// <summary>
        /// Sets member variables according to Xml string
        /// </summary>
        /// <param name="xmlString">
        /// The input string loaded from Xml file
        /// </param>
        public override ResultTuple SetSettingsFromXmlString(string xmlString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // set data values
            FilterSettings settings;
            // The settings XML is the first child node of the root element, turned back into a
            // string for FilterSettings.FromXmlString. The parsed settings replace FilterSettings
            // whatever the result holds, and the result itself is handed back to the caller.
            ResultTuple result = FilterSettings.FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out settings);
            FilterSettings = settings;
            UserDefinedInstrumentName = FilterSettings.UserDefinedName;
            // The view model may not exist yet. When it does, its display settings and
            // user-defined name are brought in line with the loaded settings.
            if (filterInstrumentViewModel != null)
            {
                ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.SetFilterDisplaySettings(settings.FilterDisplaySettings);
                filterInstrumentViewModel.UserDefinedInstrumentName = FilterSettings.UserDefinedName;
            }
            return result;
        }
        #endregion

        #region UI
        /// <summary>
        /// Returns the GUI
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            var filterInstrumentUI = new FilterInstrumentUI {DataContext = null};
            // Wires the data contexts: the whole UI to the instrument view model, the Display to
            // the filter display view model, and the multiwell panel to its layout view model. The
            // display view model also keeps a reference to the Display view.
            filterInstrumentUI.DataContext = filterInstrumentViewModel;
            filterInstrumentUI.Display.DataContext = ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel;
            ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.FilterDisplayView = filterInstrumentUI.Display;

            filterInstrumentUI.MultiwellLayoutPanel.DataContext = filterInstrumentViewModel.MultiwellLayoutViewModel;
            ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ResetFocusedChannel();
            return filterInstrumentUI;
        }
        #endregion

        #region Theme Changed
        /// <summary>
        /// This is called when the theme of the application changed.
        /// </summary>
        /// <param name="oldTheme"></param>
        /// <param name="newTheme"></param>
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            // Theme changes need no work in the instrument itself, so they are only forwarded to
            // the view model.
            filterInstrumentViewModel.ThemeChanged(oldTheme, newTheme);
        }
        #endregion

        /// <summary>
        /// Sets the channel layout
        /// </summary>
        private void UpdateChannelLayout(WelraTra.Helper.IChannelLayoutDescription channelLayout)
        {
            ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.SetChannelLayout(
                channelLayout, settingChanged, usePhysicalUnits, useAnalogUnits);

            var inport = Ports.GetDataInPorts();

            // Only the first data in port and its first stream settings are read. Calibration, the
            // ADC step and the filtered rate are refreshed only when that stream carries physical
            // unit info.
            if (inport[0].InPortStreamSettings.Count > 0)
            {
                // update the calibration data according to the settings
                var s = (SampledDataStreamSettings)inport[0].InPortStreamSettings[0];
                if (s.PhysicalUnitInfoHandler != null)
                {
                    // The step factor is the conversion factor divided by 1,000,000, so a factor
                    // of 195000 gives 0.195. Per-channel calibration in
                    // UpdateTheDisplayConversionFactors uses the same scaling.
                    UpdateTheDisplayConversionFactors(((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel, s);

                    ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ElectrodeAdcStepFactor =
                        s.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;

                    // The filtered display rate is the input rate divided by downSampleFactor, so
                    // 20000 with a factor of 2 shows as 10000.
                    var sampleRate = GetInputSampleRate();
                    ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.FilteredElectrodeSampleRate = (sampleRate / downSampleFactor);
                }
            }
        }

        /// <summary>
        /// Updates the conversion factors (physical units to drawing) according to the settings
        /// </summary>
        private static void UpdateTheDisplayConversionFactors(FilterDisplayViewModel filterDisplayViewModel, SampledDataStreamSettings s)
        {
            // Only analog info streams carry per-channel conversion factors and offsets. For any
            // other info stream, GainValues is left as it was.
            var info = s.InfoStream as InfoStreamAnalog;
            if (info != null)
            {
                if (s.ChannelStateMap != null)
                {
                    // GainValues is replaced with a fresh set on each call, so channels that are
                    // no longer selected drop out of the calibration data.
                    filterDisplayViewModel.GainValues = new GalteLio.ElectrodeGains();
                    foreach (var channel in s.ChannelStateMap.ChannelIDs)
                    {
                        // Only selected channels get calibration. Each uses its own info entity's
                        // conversion factor, scaled by 1/1,000,000, and that entity's offset.
                        if (channel.Value == ChannelStateMap.EnChannelState.Selected)
                        {
                            filterDisplayViewModel.GainValues.CalibrationData[channel.Key] = new
                                GalteLio.ChannelCalibrationData(info.Entities[channel.Key].ConversionFactor / 1000000, info.Entities[channel.Key].Offset);
                        }
                    }
                }
                // The offset-correction flag is copied even when there is no channel state map,
                // and it goes onto whatever GainValues currently holds.
                filterDisplayViewModel.GainValues.Ge2100OffsetCorrection = s.Ge2100OffsetCorrection;
            }
        }

        /// <summary>
        /// Standard interface method.
        /// This gets called before data processing begins.
        /// Like if the user presses Run and before any data of the current run gets sent to the instrument.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Without in port stream settings there is nothing to filter, so the start reports
            // success without marking acquisition as running.
            if (GetInPortStreamSettings() == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            ((FilterInstrumentViewModel)filterInstrumentViewModel).IsDataAcquisitionRunning = true;

            // Start reuses the resume path so the DSP filter is set and the display is cleared
            // before the first packet arrives; a filter that cannot be made fails the start.
            return DoResumeDataProcessing(0);
        }

        /// <summary>
        /// Standard interface method.
        /// This gets called after data processing ended.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            if (GetInPortStreamSettings() == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            // A stop caused by a finished recording leaves the running flag set. Only other stops
            // clear it in the view model.
            if (!fromRecordingFinished)
            {
                ((FilterInstrumentViewModel)filterInstrumentViewModel).IsDataAcquisitionRunning = false;
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Standard interface method.
        /// This gets called when the user presses pause button to pause the whole experiment.
        /// </summary>
        protected override ResultTuple DoSuspendDataProcessing()
        {
            // Pausing needs no work here, because resume rebuilds the DSP filter and clears the
            // display anyway.
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Standard interface method.
        /// This gets called when the user presses pause button to end the pause of the experiment.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            if (GetInPortStreamSettings() == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            // The DSP filter is rebuilt on every start and resume. A failing result is returned
            // before the display is touched.
            ResultTuple filterResult = SetDspFilter();
            if (!filterResult.IsOK())
            {
                return filterResult;
            }

            // Only an open window is cleared and taken out of offline zoom. This runs through
            // UIAction.Invoke, while drawing in DrawData uses BeginInvoke.
            if (Settings.IsInstrumentWindowOpen)
            {
                WelraTra.Helper.UIAction.Invoke(() =>
                                                     {
                                                        ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.Clear();
                                                        ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ZoomOffline = false;
                                                     });
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Standard interface method.
        /// This gets called whenever I receive frame packet in one of my inports while data processing is running.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs args)
        {
            // Packets are dropped without being forwarded when no in port settings exist or the
            // acquisition was canceled.
            if (GetInPortStreamSettings() == null)
            {
                return;
            }

            if (IsDataAcquisitionCanceled)
            {
                return;
            }

            // The cast expects every event reaching this method to be a DataPacketEventArgs.
            var dataPacket = (DataPacketEventArgs)args;

            // GetFilteredData returns event args that carry the filtered packet and the stream ID
            // used for the out port events below.
            var processedDataAsArgs = GetFilteredData(dataPacket.DataPacket);

            // The raw and filtered packets go to the display together, so the view can show both
            // for the same span.
            DrawData(dataPacket.DataPacket, processedDataAsArgs.DataPacket);

            // Out port events go in the order first data, new data, progress. Each progress event
            // uses the filtered packet's end time To and its stream ID.
            Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtFirstData(new ProgressEventArgs(processedDataAsArgs.DataPacket.To, processedDataAsArgs.StreamID));
            // this lets the other instruments receive the data that we maybe have changed
            Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtNewData(processedDataAsArgs);

            Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtProgress(new ProgressEventArgs(processedDataAsArgs.DataPacket.To, processedDataAsArgs.StreamID));
        }

        private void DrawData(RawDataPacket<int> rawData, RawDataPacket<int> processedData)
        {
            if (Settings.IsInstrumentWindowOpen)
            {
                // UI is read on the calling thread. The view model is reached through the UI's
                // DataContext inside the action queued with BeginInvoke.
                var ui = UI as FilterInstrumentUI;
                WelraTra.Helper.UIAction.BeginInvoke(() =>
                {
                    ((FilterInstrumentViewModel)ui.DataContext).FilterDisplayViewModel.AddElectrodeData(rawData, processedData);
                });
            }
        }

        /// <summary>
        /// This method is the interface to get notifications from the InPorts
        /// </summary>
        /// <param name="args">Args that contain stream settings for the OutPort</param>
        /// <param name="changedAction">Indicator that tells the reason of the call</param>
        /// <param name="notifyOutPort">If the OutPort has to be notified</param>
        /// <param name="isFromDeserialize">If the layout is from XML</param>
        /// <param name="deviceID">The ID of the device</param>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            // Settings without a device ID are ignored, but the out port is still told to notify.
            if (args.StreamSettings.DeviceID == null)
            {
                notifyOutPort = true;
                return;
            }

            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.AddStream:
                    {
                        // UpdateFilterSettings runs first, so FilterSettings.Count reflects the
                        // new layout before MultiArrayLayout and the group mode are derived from
                        // it.
                        UpdateFilterSettings(deviceID, args.StreamSettings.MeaLayout);
                        filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                        var sampled = args.StreamSettings as SampledDataStreamSettings;
                        filterInstrumentViewModel.MultiArrayLayout = FilterSettings.Count > 1;
                        if (sampled.PhysicalUnitInfoHandler != null)
                        {
                            filterInstrumentViewModel.SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                        }
                        SetInPortChannelStateMap(args);
                        CopySettingsToOutPort(args);
                        if (GlobalEnvironment.GrapheneOffsetCorrection)
                        {
                            FilterSettings.FilterDisplaySettings.OverviewDisplayTimeResolutionInterval.MaxSecondsLimit = 600;
                        }
                        // Devices with variant headstages always get SetLayout(false), whatever
                        // isFromDeserialize says.
                        if (deviceID != null && deviceID.HasVariantHeadstages())
                        {
                            SetLayout(false);
                        }
                        else
                        {
                            SetLayout(isFromDeserialize);
                        }
                        // The display rate and out port settings are refreshed only when physical
                        // unit info is present.
                        if (((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler != null)
                        {
                            ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ElectrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                            UpdateOutPortSettings();
                        }
                        UpdateFilterViewModelSetupFilterTypes(sampled);
                        // Adding a stream registers it with the progress handler. The removal case
                        // unregisters it by stream ID.
                        progressHandler.AddStream(args.StreamSettings);
                        filterInstrumentViewModel.RefreshGui();
                    }
                    break;

                case EnStreamSettingsChangedAction.Setup:
                    {
                        // fill file with data
                        UpdateFilterSettings(deviceID, args.StreamSettings.MeaLayout);
                        filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                        // Setup refreshes the in port's channel map, layout and sampled settings
                        // first. The info is then rebuilt from the channel map before everything
                        // is copied to the out port.
                        SetInPortChannelStateMap(args);
                        SetInPortMeaLayout(args);
                        SetInPortSampledStreamSettings(args);
                        MakeInfoFromChannelStateMap();

                        CopySettingsToOutPort(args);
                        filterInstrumentViewModel.MultiArrayLayout = FilterSettings.Count > 1;
                        // Without physical unit info, the view model's signal frequency falls back
                        // to 20000, while the display's electrode rate below becomes 0.
                        filterInstrumentViewModel.SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler == null
                                                                               ? 20000
                                                                               : ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                        filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                        SetLayout(isFromDeserialize);
                        ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ElectrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler != null
                                         ? ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate()
                                         : 0.0m;
                        // Unlike AddStream, Setup calls UpdateOutPortSettings unconditionally.
                        // That method changes nothing when the input sample rate is 0.
                        UpdateOutPortSettings();
                        if (args.StreamSettings is SampledDataStreamSettings s)
                        {
                            UpdateFilterViewModelSetupFilterTypes(s);
                        }

                        // Setup only refreshes the progress flag of a stream already known to the
                        // handler and does not add it again.
                        progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                        filterInstrumentViewModel.RefreshGui();
                    }
                    break;

                case EnStreamSettingsChangedAction.ConnectionRemoved:
                case EnStreamSettingsChangedAction.RemoveStream:
                    // Removal clears the out port's channel map and layout, marks the filter
                    // stream as not sending progress, and unregisters the stream from the progress
                    // handler.
                    DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Electrode);
                    outPort.OutPortStreamSettings.ChannelStateMap = null;
                    outPort.OutPortStreamSettings.MeaLayout = null;
                    filterStreamSettings.DoesNotSendProgress = true;
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;

                case EnStreamSettingsChangedAction.ChangedChannelStateMap:
                {
                    SetInPortChannelStateMap(args);
                    // The out port gets its own copy of the map, or null when the input has none.
                    Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
                    SetLayout(isFromDeserialize);
                    ((FilterInstrumentViewModel) filterInstrumentViewModel).FilterDisplayViewModel.ElectrodeSampleRate =
                        ((SampledDataStreamSettings) args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    UpdateOutPortSettings();
                    break;
                }
                case EnStreamSettingsChangedAction.ChangedSampledSettings:
                {
                    var sampledSettings = (SampledDataStreamSettings) args.StreamSettings;
                    var displayViewModel = ((FilterInstrumentViewModel) filterInstrumentViewModel).FilterDisplayViewModel;
                    // The in port settings are updated and copied out before the rates and
                    // calibration are read back from the new sampled settings.
                    SetInPortSampledStreamSettings(args);
                    CopySettingsToOutPort(args);
                    filterInstrumentViewModel.SignalSampleFrequency = sampledSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    displayViewModel.ElectrodeSampleRate = sampledSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    // The filtered rate is first set to the raw input rate. UpdateOutPortSettings
                    // below replaces it with the downsampled rate when the input rate is positive.
                    displayViewModel.FilteredElectrodeSampleRate = sampledSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    UpdateTheDisplayConversionFactors(displayViewModel, sampledSettings);
                    // Same 1/1,000,000 scaling of the conversion factor as in UpdateChannelLayout.
                    displayViewModel.ElectrodeAdcStepFactor = sampledSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                    MakeInfoFromChannelStateMap();
                    UpdateOutPortSettings();
                }
                    break;
                case EnStreamSettingsChangedAction.Ge2100OffsetCorrection:
                {
                        // This case copies the offset-correction flag to the in port and out port
                        // settings. It then rebuilds calibration and channel info from the
                        // incoming settings.
                        var settings = (SampledDataStreamSettings) args.StreamSettings;
                        ((SampledDataStreamSettings)GetInPortStreamSettings()).Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
                        ((SampledDataStreamSettings)Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings).Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
                        UpdateTheDisplayConversionFactors(((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel, (SampledDataStreamSettings)args.StreamSettings);
                        MakeInfoFromChannelStateMap();
                        break;
                }
                case EnStreamSettingsChangedAction.Ge2100OffsetCorrectionSetting:
                {
                    // Copies the flag to the same places as the case above. It only updates the
                    // flag on the existing GainValues, without rebuilding calibration or info.
                    var settings = (SampledDataStreamSettings)args.StreamSettings;
                    ((SampledDataStreamSettings)GetInPortStreamSettings()).Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
                    ((SampledDataStreamSettings)Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings).Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
                    ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.GainValues.Ge2100OffsetCorrection = settings.Ge2100OffsetCorrection;
                    break;
                }
                case EnStreamSettingsChangedAction.ChangedSelectedElectrodeArray:
                {
                    ((SampledDataStreamSettings)Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid)).ToArray()[0])
                        .SelectedArrayIndex = ((SampledDataStreamSettings) args.StreamSettings).SelectedArrayIndex;
                    ((SampledDataStreamSettings) Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings)
                        .SelectedArrayIndex = ((SampledDataStreamSettings) args.StreamSettings).SelectedArrayIndex;
                    // The new array index has already been written to the first in port stream
                    // with the same stream GUID and to the out port. The selection, layout and
                    // view are then refreshed from it.
                    SetSelectedElectrodeArray(((SampledDataStreamSettings) args.StreamSettings).SelectedArrayIndex);
                    filterInstrumentViewModel.SelectedArray =
                        ((SampledDataStreamSettings) args.StreamSettings).SelectedArrayIndex;
                    SetLayout(isFromDeserialize);
                    filterInstrumentViewModel.RefreshGui();
                    ((FilterInstrumentViewModel) filterInstrumentViewModel).FilterDisplayViewModel.ElectrodeSampleRate =
                        ((SampledDataStreamSettings) args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    break;
                }
                case EnStreamSettingsChangedAction.ChangedLayout:
                {
                    UpdateFilterSettings(deviceID, args.StreamSettings.MeaLayout);
                    filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                    filterInstrumentViewModel.MultiArrayLayout = FilterSettings.Count > 1;
                    // In port streams are matched by stream GUID, and only the first match gets
                    // the new channel map.
                    var inStreams = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        inStreams[0].ChannelStateMap = null;
                    }
                    else
                    {
                        // The map is copied and its selection applied again from the incoming map,
                        // so the in port copy is separate from the sender's map.
                        inStreams[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        inStreams[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }
                    // Info is rebuilt from the updated map before the layout and sampled settings
                    // are stored and copied to the out port.
                    MakeInfoFromChannelStateMap();
                    SetInPortMeaLayout(args);
                    SetInPortSampledStreamSettings(args);
                    CopySettingsToOutPort(args);
                    SetLayout(isFromDeserialize);
                    SetSelectedElectrodeArray(args.StreamSettings.SelectedArrayIndex);
                    ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ElectrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    UpdateOutPortSettings();
                    filterInstrumentViewModel.RefreshGui();
                    break;
                }
            }

            // Every path sets notifyOutPort to true, including actions that no case matches.
            notifyOutPort = true;
        }

        /// <summary>
        /// Chooses the channel grouping. SCU, W2100 and wireless devices group by single headstage.
        /// Other devices group by MEA when more than one parameter set exists, otherwise by array.
        /// No device ID leaves the mode unchanged.
        /// </summary>
        private void UpdateFilterViewModelSetupFilterTypes(SampledDataStreamSettings s)
        {
            var deviceId = s.DeviceID;
            if (deviceId == null)
            {
                return;
            }

            if (s.DeviceID.IsScuDevice() || s.DeviceID.IsW2100Device() || s.DeviceID.IsWirelessDevice())
            {
                filterInstrumentViewModel.MultiChannelGroupMode = FilterInstrumentViewModelBase.EnMultiChannelGroupMode.SingleHeadstage;
                return;
            }

            if (FilterSettings.Count > 1)
            {
                filterInstrumentViewModel.MultiChannelGroupMode = FilterInstrumentViewModelBase.EnMultiChannelGroupMode.MultiMEA;
            }
            else
            {
                filterInstrumentViewModel.MultiChannelGroupMode = FilterInstrumentViewModelBase.EnMultiChannelGroupMode.MultiArray;
            }
        }

        /// <summary>
        /// Recalculates and redraws the filtered data
        /// </summary>
        public override void RecalculateAndDrawFilteredData()
        {
            // Only the out port settings are recomputed and announced again here.
            UpdateOutPortSettings();
        }

        /// <summary>
        /// Updates the OutPort settings.
        /// </summary>
        private void UpdateOutPortSettings()
        {
            // A zero input rate means no sampled settings or no physical unit info. In that case
            // the out port and view keep their current values.
            var inputSampleRate = GetInputSampleRate();
            if (inputSampleRate > 0)
            {
                // SetDownSampleFactor gets the input rate, and the output rate is the input
                // divided by downSampleFactor, so 20000 with a factor of 4 gives 5000.
                SetDownSampleFactor(inputSampleRate);
                var outputSampleRate = inputSampleRate / downSampleFactor;
                ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.FilteredElectrodeSampleRate = outputSampleRate;

                var outPort = Ports.GetDataOutPort(EnStreamType.Electrode);
                var outSettings = (SampledDataStreamSettings)outPort.OutPortStreamSettings;
                outSettings.PhysicalUnitInfoHandler.SampleRate = outputSampleRate;

                var inChannels = ((InfoStreamAnalog)GetInPortStreamSettings().InfoStream).Entities.GetItems();
                // Each out port channel that also exists in the input gets the input tick times
                // the factor, so a tick of 50 with a factor of 4 becomes 200. Channels missing
                // from the input keep their tick.
                foreach (var channel in ((InfoStreamAnalog)outSettings.InfoStream).Entities.GetItems())
                {
                    if (inChannels.ContainsKey(channel.Value.ID))
                    {
                        ((InfoBaseAnalog)channel.Value).Tick = ((InfoBaseAnalog)inChannels[channel.Value.ID]).Tick * downSampleFactor;
                    }
                }

                FilterSettings.OutputSampleRate = outputSampleRate;
                filterInstrumentViewModel.RefreshGui();

                // The change is announced as BeginUpdate, Setup, EndUpdate. Downstream instruments
                // receive the new settings inside one update bracket.
                outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.BeginUpdate));
                outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outSettings, outPort, EnStreamSettingsChangedAction.Setup));
                outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.EndUpdate));
            }
        }

        /// <summary>
        /// Returns the sample rate of the InPort
        /// </summary>
        public decimal GetInputSampleRate()
        {
            // The rate is cast to int before decimal, so a fractional rate such as 20000.5 becomes
            // 20000. Non-sampled or missing settings give 0.
            return GetInPortStreamSettings() switch {
                { } s when s is SampledDataStreamSettings settings &&
                           settings.PhysicalUnitInfoHandler != null => (decimal)(int)settings.PhysicalUnitInfoHandler.SampleRate,
                _ => 0
            };
        }

        /// <summary>
        /// Redraws the data (this is normally called when the layout changed)
        /// </summary>
        protected override void UpdateDisplayLayoutTo(Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayLayout)
        {
            // Layouts the factory cannot describe leave the channel layout unchanged and only
            // reset the focus.
            WelraTra.Helper.IChannelLayoutDescription channelLayout = BranelorDisplayControls.Common.ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayLayout);
            if (channelLayout != null)
            {
                // The focused channel is mapped from its slot in the current layout description to
                // the new layout before UpdateChannelLayout replaces that description.
                var oldChannel = ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.FocusedChannel != null ?
                                                                                BranelorDisplayControls.OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ChannelLayoutDescription,
                                                                                                                                                                    ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.FocusedChannel.Value,
                                                                                                                                                                    channelLayout) : null;

                UpdateChannelLayout(channelLayout);

                // When no channel could be mapped, the focus is reset instead of pointing at a
                // channel from the old layout.
                if (oldChannel != null)
                {
                    ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.FocusedChannel = oldChannel;
                }
                else
                {
                    ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ResetFocusedChannel();
                }
            }
            else
            {
                ((FilterInstrumentViewModel)filterInstrumentViewModel).FilterDisplayViewModel.ResetFocusedChannel();
            }
        }

        /// <summary>
        /// Updates the filter and selected tab to match the specified layout
        /// </summary>
        private void UpdateFilterSettings(Branelor.DeviceTools.DeviceID deviceID, Branelor.MeaConfigurations.MeaLayout layout)
        {
            // A missing device ID or layout leaves FilterSettings untouched, including its layout
            // flags.
            if (deviceID == null)
            {
                return;
            }

            if (layout == null)
            {
                return;
            }

            var variantHs = deviceID.HasVariantHeadstages();
            if (variantHs)
            {
                // Devices with variant headstages only update for multi-linear layouts. Any other
                // layout returns without touching the parameters or flags.
                if (layout.MultiWellInfo.MultiLinearLayoutInfo == null)
                {
                    return;
                }
            }

            var multiLinear = layout.MultiWellInfo.MultiLinearLayoutInfo;
            if (multiLinear != null)
            {
                // If the previous layout was already multi-linear, new valid MEA IDs are added and
                // existing parameters kept. Otherwise the dictionary is rebuilt with default
                // parameters.
                if (FilterSettings.IsMultiLinearLayout)
                {
                    AddMeaNamesFromLayout(multiLinear.MultiLinear.Keys.ToList());
                }
                else
                {
                    var activeLinear = multiLinear.MultiLinear.Keys.ToList(); ;
                    SetMeaNamesFromLayout(activeLinear);
                }
            }
            else if (layout.GetNumberOfArrays() > 1)
            {
                if (FilterSettings.IsMultiWellLayout)
                {
                    var inputTags = FilterSettings.FilterParameters.Keys.ToList();
                    var portTags = layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(a => a.ArrayName).ToList();

                    // Multiwell parameters are rebuilt only when the sorted keys differ from the
                    // sorted array names. For example, keys {A1, A2} against names {A2, A1} match
                    // and are kept.
                    if (!inputTags.OrderBy(tag => tag).SequenceEqual(portTags.OrderBy(tag => tag)))
                    {
                        SetMeaNamesFromLayout(portTags);
                    }
                }
                else
                {
                    var activeMultiWells = layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(a => a.ArrayName).ToList();
                    SetMeaNamesFromLayout(activeMultiWells);
                }
            }
            else
            {
                // Single array: one entry keyed by the layout's MEA ID. It carries over the
                // previous parameter when there was exactly one, otherwise it starts from a
                // default.
                FilterSettings.FilterParameters = new Dictionary<string, FilterParameter> { { layout.MeaID, FilterSettings.FilterParameters.Count == 1 ? FilterSettings.FilterParameters.First().Value : new FilterParameter() } };
            }

            // The layout flags are set last, so the branches above compare against the previous
            // layout's type.
            FilterSettings.IsMultiLinearLayout = layout.MultiWellInfo.MultiLinearLayoutInfo != null;
            FilterSettings.IsMultiWellLayout = layout.GetNumberOfArrays() > 1;
        }

        private void AddMeaNamesFromLayout(List<string> activeLinear)
        {
            foreach (var meaId in activeLinear)
            {
                // Only IDs that pass the headstage serial check are added. Keys already present
                // keep their parameters, so duplicates in the list are harmless.
                if (!Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(meaId))
                {
                    continue;
                }

                if (FilterSettings.FilterParameters.ContainsKey(meaId))
                {
                    continue;
                }

                FilterSettings.FilterParameters.Add(meaId, new FilterParameter());
            }
        }

        private void SetMeaNamesFromLayout(List<string> activeTags)
        {
            // The dictionary is replaced, so all previous parameters are discarded. IDs that fail
            // the serial check are skipped, which can leave the dictionary empty.
            FilterSettings.FilterParameters = new Dictionary<string, FilterParameter>();
            foreach (var meaId in activeTags)
            {
                if (!Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(meaId))
                {
                    continue;
                }

                FilterSettings.FilterParameters.Add(meaId, new FilterParameter());
            }
        }
    }
}
