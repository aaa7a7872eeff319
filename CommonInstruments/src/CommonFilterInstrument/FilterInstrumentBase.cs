/*
 * Takes raw electrode samples on one input port, runs a DSP filter for each channel on a copy of
 * each chunk, can thin the result by an integer factor, and publishes it on one output port.
 * InitializeStreams must run first, because it creates both ports, the output stream settings and
 * the filter dictionary that the other methods read. When input stream settings change, the
 * SetInPort helpers and CopySettingsToOutPort mirror them into the port settings, and
 * MakeInfoFromChannelStateMap rebuilds the output channel info. SetLayout then syncs the view
 * model's electrode buttons with the channel map kept in FilterSettings. SetDspFilter and
 * SetDownSampleFactor prepare the state that GetFilteredData applies to every packet, while
 * subclasses supply the filter parameters for each array and the display layout update.
 */
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.DspFilterNet;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using static BranelorUserControls.ButtonPanelItem;
using static BranelorUserControls.ButtonPanelViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Derived classes supply the filter parameters for each array and react to display layout
    /// changes; all shared stream, filter and layout handling lives here.
    /// </summary>
    public abstract class FilterInstrumentBase : DataProcessingInstrument
    {
        #region Attributes

        /// <summary>
        /// Keyed by hardware channel ID. SetDspFilter rebuilds it, storing null for unselected
        /// channels, and GetFilteredData only outputs channels whose entry holds a filter.
        /// </summary>
        protected Dictionary<int, FilterNet> dspDataFilters;
        /// <summary>
        /// Created in InitializeStreams. Its StreamID tags every filtered packet, and its
        /// InfoStream is rebuilt by MakeInfoFromChannelStateMap.
        /// </summary>
        protected SampledDataStreamSettings filterStreamSettings;
        /// <summary>
        /// Not assigned in this class, yet SetLayout, SetDownSampleFactor,
        /// AreAnyEligibleFiltersApplicable and the name handler dereference it without a null
        /// check.
        /// </summary>
        protected FilterInstrumentViewModelBase filterInstrumentViewModel;
        /// <summary>
        /// A value of 1 means no thinning. It is used in GetFilteredData and also scales each
        /// output channel's Tick in MakeInfoFromChannelStateMap, so ticks reflect whatever factor
        /// is current when that method runs.
        /// </summary>
        protected int downSampleFactor;

        #endregion

        #region Properties

        public FilterSettings FilterSettings
        {
            get
            {
                // Direct cast, so Settings must hold a FilterSettings instance or every access
                // throws InvalidCastException.
                return (FilterSettings)Settings;
            }
            protected set
            {
                Settings = value;
            }
        }
        #endregion

        #region Abstracts
        /// <summary>
        /// Called with a channel's array index in SetDspFilter, and with the view model's
        /// SelectedArray in SetDownSampleFactor and ApplySelectedFilterToAllArrays.
        /// </summary>
        public abstract LorreNia.MineRix.FilterParameter GetFilterParameter(int arrayIndex);
        /// <summary>
        /// Receives the display layout that SetSelectedElectrodeArray derives from the input
        /// stream's MeaLayout.
        /// </summary>
        protected abstract void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout);
        #endregion

        #region Public and Protected Methods
        protected FilterInstrumentBase()
        {
            // Starting at 1 makes down-sampling and Tick scaling identity operations until
            // SetDownSampleFactor runs.
            downSampleFactor = 1;
        }

        protected void InitializeStreams()
        {
            StreamSettings infoStreamSettings = new StreamSettings(
                EnStreamType.Electrode,
                EnStreamSpecificType.eAnalog,
                "Raw Data")
            {
                InfoStream = new InfoStreamAnalog()
            };
            // The input accepts raw analog electrode data; GetInPortStreamSettings later reads
            // whatever settings the upstream connection places on this port.
            AddDataInPort(infoStreamSettings);
            filterStreamSettings = new SampledDataStreamSettings(
                EnStreamType.Electrode,
                EnStreamSpecificType.eFilteredAnalog,
                "Filter Data")
            {
                InfoStream = new InfoStreamAnalog()
            };
            AddDataOutPort(filterStreamSettings);
            // Progress stays off until MakeInfoFromChannelStateMap finds at least one selected
            // input channel.
            filterStreamSettings.DoesNotSendProgress = true;

            // Created here, so SetDspFilter and GetFilteredData throw on a null dictionary if
            // InitializeStreams has not run.
            dspDataFilters = new Dictionary<int, FilterNet>();
        }

        /// <summary>
        /// Gets a data in ports stream setting
        /// </summary>
        /// <returns></returns>
        protected StreamSettings GetInPortStreamSettings()
        {
            DataInPort dataInPort = Ports.GetDataInPort(EnStreamType.Electrode);
            // Returns only the first settings on the electrode input port, or null when nothing is
            // connected. SetLayout and MakeInfoFromChannelStateMap check for null; the other
            // callers cast and dereference directly.
            return dataInPort.InPortStreamSettings.Count > 0 ? dataInPort.InPortStreamSettings[0] : null;
        }

        protected void SetLayout(bool isFromDeserialize)
        {
            // With no input settings, or no layout on them, the whole method does nothing.
            if (GetInPortStreamSettings() is StreamSettings inPortSettings)
            {
                MeaLayout inPortLayout = GetInPortStreamSettings().MeaLayout;

                if (inPortLayout != null)
                {
                    SampledDataStreamSettings sampledDataStreamSettings = (SampledDataStreamSettings)GetInPortStreamSettings();
                    // Updates the display layout through the subclass before the settings and
                    // buttons are changed.
                    SetSelectedElectrodeArray(sampledDataStreamSettings.SelectedArrayIndex);

                    // Both flags must be computed before the next line overwrites MeaID; otherwise
                    // the MEA would always appear unchanged.
                    bool isTheMeaNotChanged = FilterSettings.MultiwellLayoutSettings.MeaID == inPortLayout.MeaID;
                    bool doesInPortStreamSettingsChannelStateMapMatchesEarlierOne = DoesInPortStreamSettingsChannelStateMapMatchesEarlierOne(isTheMeaNotChanged, sampledDataStreamSettings);

                    FilterSettings.MultiwellLayoutSettings.MeaID = inPortLayout.MeaID;
                    // Row and column are reset to 0 while the array index is taken from the input
                    // stream.
                    FilterSettings.MultiwellLayoutSettings.SelecteArrayColumn = 0;
                    FilterSettings.MultiwellLayoutSettings.SelecteArrayRow = 0;
                    FilterSettings.MultiwellLayoutSettings.SelectedArrayIndex = sampledDataStreamSettings.SelectedArrayIndex;

                    // Single-array MEA. On a fresh connection, buttons start unselected and the
                    // input's channel map is adopted. After deserializing, the saved map is kept
                    // and pushed to the input stream if it still matches; otherwise the input's
                    // map replaces it.
                    if (inPortLayout.GetNumberOfArrays() == 1)
                    {
                        if (isFromDeserialize == false)
                        {
                            FilterSettings.MultiwellLayoutSettings.InitButtonStates(inPortLayout, null, EnMeaButtonState.NotSelected);
                            // The first argument of InitializeLayout is false on this path and
                            // true on the deserialize path only when the maps differ.
                            filterInstrumentViewModel.MultiwellLayoutViewModel.InitializeLayout(false, inPortLayout, FilterSettings.MultiwellLayoutSettings, EnButtonPanelType.Single, EnMeaButtonState.NotSelected);
                            // A null input map leaves all buttons in the NotSelected state they
                            // were just initialized to.
                            if (sampledDataStreamSettings.ChannelStateMap != null)
                            {
                                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channel in sampledDataStreamSettings.ChannelStateMap.ChannelIDs)
                                {
                                    filterInstrumentViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, channel.Key, channel.Value);
                                }
                            }

                            FilterSettings.ChannelStateMap = sampledDataStreamSettings.ChannelStateMap;
                        }
                        else
                        {
                            // Restores the layout from the deserialized MultiwellLayoutSettings,
                            // passing true only when the stored channel map no longer matches the
                            // input.
                            filterInstrumentViewModel.MultiwellLayoutViewModel.InitializeLayout(!doesInPortStreamSettingsChannelStateMapMatchesEarlierOne, inPortLayout, FilterSettings.MultiwellLayoutSettings, EnButtonPanelType.Single, EnMeaButtonState.NotSelected);

                            if (doesInPortStreamSettingsChannelStateMapMatchesEarlierOne && FilterSettings.ChannelStateMap != null)
                            {
                                // The saved selection wins and is written back into the input
                                // stream, so both objects then share one map.
                                sampledDataStreamSettings.ChannelStateMap = FilterSettings.ChannelStateMap;
                            }
                            else
                            {
                                FilterSettings.ChannelStateMap = sampledDataStreamSettings.ChannelStateMap;
                            }

                            // Both references point at the same map after the branch above, so the
                            // buttons reflect the state now held by both.
                            foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channel in FilterSettings.ChannelStateMap.ChannelIDs)
                            {
                                filterInstrumentViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, channel.Key, channel.Value);
                            }
                        }
                    }
                    else if (sampledDataStreamSettings.ChannelStateMap != null)
                    {
                        // Builds a sub-layout for the selected array, so buttons are addressed
                        // with array index 0 inside it.
                        MeaLayout arrayLayout = MeaLayout.GetMeaLayoutForArray(sampledDataStreamSettings.SelectedArrayIndex, inPortLayout);

                        if (isFromDeserialize == false)
                        {
                            FilterSettings.MultiwellLayoutSettings.InitButtonStates(arrayLayout, null, EnMeaButtonState.NotSelected);
                            filterInstrumentViewModel.MultiwellLayoutViewModel.InitializeLayout(false, arrayLayout, FilterSettings.MultiwellLayoutSettings, EnButtonPanelType.Single, EnMeaButtonState.NotSelected);
                            // Any hardware ID of the array that is missing from the input map is
                            // shown as Selected.
                            foreach (int channel in arrayLayout.GetHardwareIDsForArray(0))
                            {
                                if (sampledDataStreamSettings.ChannelStateMap != null && sampledDataStreamSettings.ChannelStateMap.ChannelIDs.ContainsKey(channel))
                                {
                                    filterInstrumentViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, channel, sampledDataStreamSettings.ChannelStateMap.ChannelIDs[channel]);
                                }
                                else
                                {
                                    filterInstrumentViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, channel, EnMeaButtonState.Selected);
                                }
                            }

                            FilterSettings.ChannelStateMap = sampledDataStreamSettings.ChannelStateMap;
                        }
                        else
                        {
                            filterInstrumentViewModel.MultiwellLayoutViewModel.InitializeLayout(!doesInPortStreamSettingsChannelStateMapMatchesEarlierOne, arrayLayout, FilterSettings.MultiwellLayoutSettings, EnButtonPanelType.Single, EnMeaButtonState.NotSelected);

                            // Same choice as the single-array case: keep the saved map when it
                            // matches, otherwise adopt the input's.
                            if (doesInPortStreamSettingsChannelStateMapMatchesEarlierOne && FilterSettings.ChannelStateMap != null)
                            {
                                sampledDataStreamSettings.ChannelStateMap = FilterSettings.ChannelStateMap;
                            }
                            else
                            {
                                FilterSettings.ChannelStateMap = sampledDataStreamSettings.ChannelStateMap;
                            }

                            foreach (int hardwareID in arrayLayout.GetHardwareIDsForArray(0))
                            {
                                if (sampledDataStreamSettings.ChannelStateMap != null && sampledDataStreamSettings.ChannelStateMap.ChannelIDs.ContainsKey(hardwareID))
                                {
                                    // Reading from FilterSettings is equivalent here, because the
                                    // branch above left FilterSettings and the input stream
                                    // sharing one map.
                                    filterInstrumentViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hardwareID, FilterSettings.ChannelStateMap.ChannelIDs[hardwareID]);
                                }
                                else
                                {
                                    filterInstrumentViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hardwareID, EnMeaButtonState.Selected);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the MEA is unchanged and either map is null, or when both maps have equal
        /// channel counts and CompareSelectedHwIDs reports no unmatched IDs on either side. A
        /// changed MEA always gives false.
        /// </summary>
        private bool DoesInPortStreamSettingsChannelStateMapMatchesEarlierOne(bool isTheMeaNotChanged, SampledDataStreamSettings sampledDataStreamSettings)
        {
            if (isTheMeaNotChanged == true)
            {
                if (sampledDataStreamSettings.ChannelStateMap != null && FilterSettings.ChannelStateMap != null)
                {
                    // The count check is a cheap early exit before the ID comparison. For example,
                    // 60 channels against 120 channels returns false at once.
                    if (sampledDataStreamSettings.ChannelStateMap.GetNumberOfChannels() != FilterSettings.ChannelStateMap.GetNumberOfChannels())
                    {
                        return false;
                    }

                    (List<int> UnmatchedHwids, List<int> UnmatchedStateMapIds) = sampledDataStreamSettings.ChannelStateMap.CompareSelectedHwIDs(FilterSettings.ChannelStateMap);

                    if (UnmatchedHwids.Count != 0 || UnmatchedStateMapIds.Count != 0)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hands the subclass the display layout for the given array index. The input settings are
        /// cast directly, so a missing or unsampled input stream throws here.
        /// </summary>
        public void SetSelectedElectrodeArray(int arrayIndex)
        {
            SampledDataStreamSettings sampledDataStreamSettings = (SampledDataStreamSettings)GetInPortStreamSettings();
            if (sampledDataStreamSettings.MeaLayout.GetNumberOfArrays() > 1)
            {
                string name = sampledDataStreamSettings.MeaLayout.MeaName + " " + sampledDataStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(sampledDataStreamSettings.SelectedArrayIndex);
            }
            else
            {
                string name = sampledDataStreamSettings.MeaLayout.MeaName;
            }
            UpdateDisplayLayoutTo(sampledDataStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
        }

        /// <summary>
        /// Filters copies of each channel's chunk and wraps them in a packet for the output stream.
        /// Channels without a dictionary entry, or with a null entry, are left out of the output
        /// packet entirely.
        /// </summary>
        protected DataPacketEventArgs GetFilteredData(RawDataPacket<int> rawDataPacket)
        {
            Dictionary<int, DataChunk<int>> filteredDataChunk = new Dictionary<int, DataChunk<int>>();

            foreach (int channelId in rawDataPacket.Data.Keys)
            {
                if (dspDataFilters.ContainsKey(channelId))
                {
                    FilterNet filter = dspDataFilters[channelId];
                    if (filter != null)
                    {
                        //don't modify the original data;
                        int[] filteredData = new int[rawDataPacket.Data[channelId].Data.Length];
                        // Filtering works in place on the array it is given, so the copy keeps the
                        // incoming packet unchanged for any other reader of it.
                        Array.Copy(rawDataPacket.Data[channelId].Data, filteredData, rawDataPacket.Data[channelId].Data.Length);
                        dspDataFilters[channelId].Process(filteredData);
                        // The new chunk keeps the source's ID, TimeStamp and Last flag; only the
                        // samples change.
                        DataChunk<int> chunk = new DataChunk<int>(rawDataPacket.Data[channelId].ID, rawDataPacket.Data[channelId].TimeStamp, rawDataPacket.Data[channelId].Last, filteredData);
                        filteredDataChunk[channelId] = chunk;
                    }
                }
            }

            RawDataPacket<int> filteredPacket;

            // Thinning runs after filtering, so each filter always sees every input sample.
            if (FilterSettings.DownSamplingEnabled)
            {
                Dictionary<int, DataChunk<int>> downSampledDataChunk = ApplyDownSampling(filteredDataChunk, downSampleFactor);
                // From and To are copied unchanged from the raw packet, even when the chunks are
                // shortened.
                filteredPacket = new RawDataPacket<int>(rawDataPacket.From, rawDataPacket.To, downSampledDataChunk);
            }
            else
            {
                filteredPacket = new RawDataPacket<int>(rawDataPacket.From, rawDataPacket.To, filteredDataChunk);
            }

            // The packet is tagged with the output stream's ID so receivers can link it to
            // filterStreamSettings.
            return new DataPacketEventArgs(filterStreamSettings.StreamID, filteredPacket);
        }

        /// <summary>
        /// When no eligible filter exists, DownSamplingEnabled is switched off in the settings
        /// themselves, so it stays off after this call. The factor then falls back to 1.
        /// </summary>
        protected void SetDownSampleFactor(decimal inputSampleRate)
        {
            if (!AreAnyEligibleFiltersApplicable())
            {
                FilterSettings.DownSamplingEnabled = false;
            }

            if (FilterSettings.DownSamplingEnabled)
            {
                // Twice the cut-off of the selected array's filter, truncated to int: 300.7 Hz
                // gives 600.
                int outputSampleRate = (int)GetFilterParameter(filterInstrumentViewModel.SelectedArray).Frequency * 2;
                // The 1000 Hz floor skips the divisor search. A 20000 Hz input then gives a factor
                // of 20, while an input below 1000 Hz gives a factor of 1.
                if (outputSampleRate < 1000) //downsampling output is not displayed if the instrument called displayer's line cache length is less than 10 seconds
                {
                    outputSampleRate = 1000;
                }
                else
                {
                    // Searches upward for the first rate that divides the input rate evenly. It
                    // ends early at an exact divisor or once it exceeds the input rate.
                    while ((decimal)outputSampleRate <= inputSampleRate)
                    {
                        if (inputSampleRate % outputSampleRate == 0)
                        {
                            break;
                        }
                        outputSampleRate++;
                    }
                }

                // Integer division truncates. With a 20000 Hz input and a high-pass at 300 Hz, the
                // search starts at 600 and stops at 625, the first rate that divides 20000 evenly,
                // so the factor is 32. When the search runs past the input rate, the factor
                // is held at 1.
                downSampleFactor = Math.Max(1, (int)inputSampleRate / outputSampleRate);
                return;
            }

            downSampleFactor = 1;
        }

        /// <summary>
        /// True only when there is exactly one filter parameter entry, it is high-pass, and its
        /// family appears among the view model's available types with IsDownSamplingApplicable set.
        /// Zero entries, several entries or any other pass type all give false.
        /// </summary>
        private bool AreAnyEligibleFiltersApplicable()
        {
            if (FilterSettings.FilterParameters.Count == 1)
            {
                var highFilter = FilterSettings.FilterParameters.First();
                LorreNia.MineRix.FilterParameter highPass = highFilter.Value;

                if (highPass.FilterPassType == FilterType.High_Pass)
                {
                    FamilyType type = highPass.FilterFamilyType;
                    foreach (FilterFamilyTypeVM availableType in filterInstrumentViewModel.AvailableFilterFamilyTypes)
                    {
                        if (type == availableType.Type && availableType.IsDownSamplingApplicable)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Static and works only on its arguments. A factor of 1 keeps every sample, and a factor
        /// of 0 would throw DivideByZeroException; SetDownSampleFactor never produces a value below
        /// 1.
        /// </summary>
        private static Dictionary<int, DataChunk<int>> ApplyDownSampling(Dictionary<int, DataChunk<int>> rawDataPacket, int downSampleFactor)
        {
            Dictionary<int, DataChunk<int>> downSampledDataChunk = new Dictionary<int, DataChunk<int>>();

            foreach (KeyValuePair<int, DataChunk<int>> dataPair in rawDataPacket)
            {
                List<int> downSampledDataList = new List<int>();
                for (int i = 0; i < dataPair.Value.Data.Length; i++)
                {
                    // Keeps samples 0, f, 2f and so on within each chunk, starting fresh at index
                    // 0 in every chunk. With f = 4, a 10-sample chunk keeps indices 0, 4 and 8, so
                    // 3 samples.
                    int remainder = i % downSampleFactor;

                    if (remainder == 0)
                    {
                        downSampledDataList.Add(dataPair.Value.Data[i]);
                    }
                }

                // ID, TimeStamp and Last carry over unchanged, so only the sample count shrinks.
                DataChunk<int> dataChunk = new DataChunk<int>(dataPair.Value.ID, dataPair.Value.TimeStamp, dataPair.Value.Last, downSampledDataList.ToArray());
                downSampledDataChunk.Add(dataPair.Key, dataChunk);
            }

            return downSampledDataChunk;
        }

        /// <summary>
        /// Applies a changed upstream channel map to the input settings whose stream GUID matches
        /// the event. At least one match is expected, because element 0 is used directly.
        /// </summary>
        protected void SetInPortChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            DataInPort infoDataInPort = Ports.GetDataInPort(EnStreamType.Electrode);
            var inPortStreamSettings = infoDataInPort.InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            if (args.StreamSettings.ChannelStateMap != null)
            {
                if (inPortStreamSettings[0].ChannelStateMap == null)
                {
                    // When no local map exists yet, a copy is made first, so the merge below
                    // always has a target and does not touch the sender's object.
                    inPortStreamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                }
                // Merges the incoming selection into the existing local map.
                inPortStreamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
            }
            else
            {
                // A null incoming map clears the local one as well.
                inPortStreamSettings[0].ChannelStateMap = null;
            }

            // The output channel info is rebuilt after every map change so it reflects the new
            // selection.
            MakeInfoFromChannelStateMap();
        }

        /// <summary>
        /// Runs only when the input settings are sampled. Otherwise the output info stays
        /// unchanged.
        /// </summary>
        protected void MakeInfoFromChannelStateMap()
        {
            if (GetInPortStreamSettings() is SampledDataStreamSettings inStream)
            {
                StreamItems<InfoChannel> filterInfos = ((InfoStreamAnalog)filterStreamSettings.InfoStream).Entities;
                // Clearing first keeps repeated calls from adding duplicate channels.
                filterInfos.Clear();
                {
                    filterStreamSettings.InfoStream.Stream = filterStreamSettings.StreamID.Guid;
                    filterStreamSettings.InfoStream.SourceStream = inStream.StreamID.Guid;
                    filterStreamSettings.InfoStream.StreamType = enStreamType.Analog;
                    ((InfoStreamAnalog)filterStreamSettings.InfoStream).DataSubType = enAnalogSubType.eGeneral;

                    // Progress is sent only when at least one input channel is selected.
                    if (inStream.ChannelStateMap != null && inStream.ChannelStateMap.GetNumberOfSelectedChannels() > 0)
                    {
                        filterStreamSettings.DoesNotSendProgress = false;
                    }
                    else
                    {
                        filterStreamSettings.DoesNotSendProgress = true;
                    }

                    SetInfoStreamLabel(filterStreamSettings);
                }

                // Channel entries are added only when the input has both a channel map and a
                // layout. The header fields above are still refreshed without them.
                if (inStream.ChannelStateMap != null)
                {
                    if (inStream.MeaLayout != null)
                    {
                        foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channel in inStream.ChannelStateMap.ChannelIDs)
                        {
                            if (channel.Value == ChannelStateMap.EnChannelState.Selected)
                            {
                                // One output entry per selected channel, copied from the input
                                // info for that hardware ID.
                                InfoChannel infoCH = new InfoChannel();
                                infoCH.Copy(
                                    ((InfoStreamAnalog)inStream.InfoStream).Entities.GetItem(channel.Key));
                                // The output tick is the input tick times the current factor. For
                                // example, a Tick of 50 with factor 20 becomes 1000.
                                infoCH.Tick = ((InfoStreamAnalog)inStream.InfoStream).Entities.GetItem(channel.Key).Tick * downSampleFactor;
                                ((InfoStreamAnalog)filterStreamSettings.InfoStream).Entities.Add(infoCH);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the unit handler reference, the selected array index and a copy of the info
        /// stream from the event into the matching input settings. Both sides must be sampled
        /// settings or the casts throw.
        /// </summary>
        protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
        {
            DataInPort infoDataInPort = Ports.GetDataInPort(EnStreamType.Electrode);
            var inPortStreamSettings = infoDataInPort.InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            ((SampledDataStreamSettings)inPortStreamSettings[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            inPortStreamSettings[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            ((SampledDataStreamSettings)inPortStreamSettings[0]).InfoStream = args.StreamSettings.InfoStream.Copy();
        }

        /// <summary>
        /// The layout is assigned by reference, so the input settings share the sender's MeaLayout
        /// object.
        /// </summary>
        protected void SetInPortMeaLayout(StreamSettingsChangedEventArgs args)
        {
            DataInPort dataInPort = Ports.GetDataInPort(EnStreamType.Electrode);
            var inPortStreamSettings = dataInPort.InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            inPortStreamSettings[0].MeaLayout = args.StreamSettings.MeaLayout;
        }

        /// <summary>
        /// Mirrors the changed input settings onto the output port: a copy of the channel map, the
        /// layout reference, a copy of the unit handler, the array index and the offset correction.
        /// The event's settings must be sampled, because the as cast yields null otherwise.
        /// </summary>
        protected void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Electrode);

            dataOutPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
            dataOutPort.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;
            SampledDataStreamSettings sampledStreamInPortSettings = args.StreamSettings as SampledDataStreamSettings;
            ((SampledDataStreamSettings)dataOutPort.OutPortStreamSettings).PhysicalUnitInfoHandler = sampledStreamInPortSettings.PhysicalUnitInfoHandler != null ? PhysicalUnitInfoHandler.Copy(sampledStreamInPortSettings.PhysicalUnitInfoHandler) : null;
            ((SampledDataStreamSettings)dataOutPort.OutPortStreamSettings).SelectedArrayIndex = sampledStreamInPortSettings.SelectedArrayIndex;
            ((SampledDataStreamSettings)dataOutPort.OutPortStreamSettings).Ge2100OffsetCorrection = sampledStreamInPortSettings.Ge2100OffsetCorrection;
        }

        /// <summary>
        /// Toggles one channel in the input map, where deselected becomes eUnused. The input map
        /// must exist. The output info and output map are then refreshed, and a settings-only
        /// change event tells downstream receivers.
        /// </summary>
        public void UpdateChannelSelected(int hwid, bool selected)
        {
            StreamSettings inPortSettings = GetInPortStreamSettings();
            inPortSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.eUnused;

            MakeInfoFromChannelStateMap();

            DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Electrode);
            // A copy goes to the output, so later local toggles do not change what receivers
            // already hold.
            dataOutPort.OutPortStreamSettings.ChannelStateMap = inPortSettings.ChannelStateMap?.Copy();

            StreamSettingsChangedEventArgs settingsChangeArgs = new StreamSettingsChangedEventArgs(
                dataOutPort.OutPortStreamSettings,
                dataOutPort,
                EnStreamSettingsChangedAction.eStreamSettingsOnly);

            settingsChangeArgs.SourcePort.SendEvtStreamSettingsChanged(settingsChangeArgs);
        }

        /// <summary>
        /// Rebuilds every filter from the input channel map, which must be non-null. On the first
        /// ArgumentException it returns a fail result, and filters built for earlier channels stay
        /// in the dictionary.
        /// </summary>
        protected ResultTuple SetDspFilter()
        {
            dspDataFilters.Clear();
            SampledDataStreamSettings inPortStreamSettings = (SampledDataStreamSettings)GetInPortStreamSettings();
            foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelState in inPortStreamSettings.ChannelStateMap.ChannelIDs)
            {
                if (channelState.Value == ChannelStateMap.EnChannelState.Selected)
                {
                    // The array index selects which subclass parameters apply to this channel.
                    int arrayIndex = inPortStreamSettings.MeaLayout.GetArrayFromHardwareID(channelState.Key);
                    // Each array can have its own filter parameters, and the sample rate comes
                    // from the input stream's unit handler. Unselected channels are stored as
                    // null, and GetFilteredData skips them.
                    // A cut-off at or above half the sample rate, or order 0, makes no filter: the
                    // start fails with the reason.
                    try
                    {
                        dspDataFilters[channelState.Key] = FilterSetup(inPortStreamSettings.PhysicalUnitInfoHandler.GetSampleRate(), GetFilterParameter(arrayIndex));
                    }
                    catch (ArgumentException e)
                    {
                        return ResultTuple.CreateFailTuple(e.Message);
                    }
                }
                else
                {
                    dspDataFilters[channelState.Key] = null;
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Always sets the sample rate, then only the fields the chosen family and pass type use,
        /// before asking the factory for the filter.
        /// </summary>
        private FilterNet FilterSetup(decimal samplingRate, LorreNia.MineRix.FilterParameter filterSettings)
        {
            ParamsNet args = new ParamsNet { SampleRate = samplingRate };
            // A notch takes only its resonance frequency. Order, ripple and bandwidth are set
            // only for the other families, and ripple applies only to Chebyshev type I.
            if (filterSettings.FilterFamilyType == FamilyType.Notch)
            {
                args.Frequency = filterSettings.ResonanceFrequency;
            }
            else
            {
                args.Frequency = filterSettings.Frequency;
                if (filterSettings.FilterFamilyType == FamilyType.ChebyshevTypeI)
                {
                    args.RippleDb = filterSettings.RippleDb;
                }

                args.Order = filterSettings.Order;
                // Bandwidth is passed only for band-pass filters; other pass types rely on
                // Frequency alone.
                if (filterSettings.FilterPassType == FilterType.Band_Pass)
                {
                    args.BandwidthHz = filterSettings.Bandwidth;
                }
            }

            return FilterFactoryNet.CreateFilter(filterSettings.FilterFamilyType, filterSettings.FilterPassType, args);
        }

        /// <summary>
        /// Pushes the new name to the view model, relabels the output info stream, and raises a
        /// name-change event on the output port when one exists.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            filterInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;

            SampledDataStreamSettings streamSettings = filterStreamSettings;
            SetInfoStreamLabel(streamSettings);
            DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Electrode);

            if (dataOutPort != null)
            {
                StreamSettingsChangedEventArgs settingsChangeArgs = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, EnStreamSettingsChangedAction.eName);
                dataOutPort.SendEvtStreamSettingsChanged(settingsChangeArgs);
            }
        }

        /// <summary>
        /// Empty by default; derived classes can override it to redraw with current filters.
        /// </summary>
        virtual public void RecalculateAndDrawFilteredData()
        {

        }

        /// <summary>
        /// Copies the selected array's parameters onto every entry, including the selected array's
        /// own entry.
        /// </summary>
        public void ApplySelectedFilterToAllArrays()
        {
            foreach (var item in FilterSettings.FilterParameters)
            {
                var highPass = item.Value;

                highPass.SetAllParametersTo(GetFilterParameter(filterInstrumentViewModel.SelectedArray));
            }
        }
        #endregion
    }
}
