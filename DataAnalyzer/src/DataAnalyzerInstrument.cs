/*
 * Receives raw electrode samples on one input port and reduces each channel into fixed-length bins
 * of minimum and maximum, plus an average of those extremes taken over at least one second of
 * samples, then hands the results to the display view model. DoStartDataProcessing calls
 * InitializeAnalysisData, which derives sample counts from the stream's sample rate and the chosen
 * binning time and builds per-channel state. DoContinuousWork then feeds every packet's channels
 * through CalculateVoltageData, which keeps that state across packets. Samples of the channel
 * shown in the zoom view are also buffered per bin and passed on as complex samples with the
 * sample rate. Stream-settings notifications copy channel maps, layouts and sample-rate info onto
 * the in-port and refresh the electrode layout.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows;
using System.Xml.Linq;
using ExampleUserControls.Utilities;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using TellaNo;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using ChannelData = System.Collections.Generic.KeyValuePair<int, Branelor.DataStream.DataChunk<int>>;


namespace DataAnalyzer
{
    /// <summary>
    /// Displays raw and analyzed data.
    /// </summary>
    [BranelorExtensionMetadata(
        UniqueName = PluginUniqueName,
        DisplayName = PluginDisplayName,
        DeviceCategory = PluginDeviceCategory,
        PaletteCategory = PluginPaletteCategory,
        Guid = "21BADB4D-22C7-4679-BEA6-A2122788E1C9",
        OperationMode = "Experimenter",
        VersionMajor = 1,
        VersionMinor = 6,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "TestMode",
        Cardinality = "Multiple",
        BundleName = "BranelorExamplePlugins",
        Author = "Example Vendor",
        Copyright = "(c) 2016 Example Vendor. All rights reserved.",
        Url = "http://www.vendor.example",
        IconImagePath = "Resources/BranelorDataAnalyzerIcon.png")]
    public class DataAnalyzerInstrument : DataProcessingInstrument
    {
        private DataAnalyzerViewModel dataAnalyzerViewModel;

        /// <summary>
        /// Samples per bin, derived at start from the binning time and the sample period.
        /// </summary>
        private int binSampleCount;
        /// <summary>
        /// Samples already counted into the open bin; carried across packets so a bin can span
        /// several packets.
        /// </summary>
        private int currentSampleCount;
        /// <summary>
        /// Factor from the stream used by ConvertToMicroVolt; set once at start.
        /// </summary>
        private decimal conversionFactor;
        private int samplePeriodInMicroSeconds;
        /// <summary>
        /// Extremes of the open bin per channel ID, reset to int.MaxValue and int.MinValue so the
        /// first sample replaces them.
        /// </summary>
        private Dictionary<int, int> minValues;
        private Dictionary<int, int> maxValues;
        /// <summary>
        /// Sums of closed-bin extremes per channel since the last average was emitted; long holds
        /// the sum of many int-range values.
        /// </summary>
        private Dictionary<int, long> sumMinValues;
        private Dictionary<int, long> sumMaxValues;
        /// <summary>
        /// Samples counted since the last average was emitted.
        /// </summary>
        private int averageRunningCount;
        /// <summary>
        /// Samples that must pass before an average is emitted: one second's worth for bins under
        /// 1000 ms, otherwise one bin.
        /// </summary>
        private int averageSampleCount;
        /// <summary>
        /// Per-channel buffer of converted samples for the open bin; only the zoomed channel's list
        /// is filled.
        /// </summary>
        private Dictionary<int, List<double>> dataForFft;
        /// <summary>
        /// Holds the last complete bin of the zoomed channel and the sample rate, both read by
        /// DoContinuousWork for the display.
        /// </summary>
        private FftData fftData;

        /// <summary>
        /// Typed view of the base Settings object; the getter casts, so base Settings must hold a
        /// DataAnalyzerSettings.
        /// </summary>
        public DataAnalyzerSettings DataAnalyzerSettings
        {
            get
            {
                return (DataAnalyzerSettings)base.Settings;
            }
            set
            {
                base.Settings = value;
            }
        }

        private const string PluginUniqueName = "DataAnalyzer";
        private const string PluginDisplayName = "Data Analyzer";
        private const string PluginPaletteCategory = "General";
        private const string PluginDeviceCategory = "None";

        public DataAnalyzerInstrument()
        {
            // Assigned before the view model is built, because the view model is given
            // DataAnalyzerSettings, which casts base.Settings.
            Settings = new DataAnalyzerSettings();

            // Declares the single input, a raw electrode sampled stream with an analog info
            // stream; GetInPortStreamSettings later reads the first settings attached to this
            // port.
            SampledDataStreamSettings sampledDataStreamSettings = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Raw Data", true)
                { 
                    InfoStream = new InfoStreamAnalog()
                };
            AddDataInPort(sampledDataStreamSettings);

            this.dataAnalyzerViewModel = new DataAnalyzerViewModel(this.DataAnalyzerSettings, this);
            // Settings stay editable until a run starts.
            dataAnalyzerViewModel.IsUserSettingGuiEnabled = true;

        }

        /// <summary>
        /// Rebuilds settings from stored XML: the first child node of the root is taken as the
        /// settings subtree, parsed into a fresh DataAnalyzerSettings, installed as Settings and
        /// pushed to the view model together with the stored user-defined name.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlString, string pathToConfigFiles, string pathToUserConfig)
        {
            // since the pre workbench 1.2 version config file xml string holds the whole meta data with setting subtree instead
            // of only settings subtree
            var settingsSubTree = XElement.Parse(xmlString).FirstNode.ToString();

            DataAnalyzerSettings dataAnalyzerSettings = new DataAnalyzerSettings();
            dataAnalyzerSettings.FromXmlString(settingsSubTree);
            this.DataAnalyzerSettings = dataAnalyzerSettings;
            dataAnalyzerViewModel.UserDefinedInstrumentName = DataAnalyzerSettings.UserDefinedName;
            if (dataAnalyzerViewModel != null)
            {
                this.dataAnalyzerViewModel.SetDataAnalyzerSettings(dataAnalyzerSettings, DataAnalyzerSettings.UserDefinedName);
            }

            return Branelor.Tools.ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Mirrors the base class's name into the view model so bound labels update.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            dataAnalyzerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Builds the view: the control binds to the view model, and its embedded display binds to
        /// the display view model.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            DataAnalyzerUI dataAnalyzerUI = new DataAnalyzerUI
            {
                DataContext = dataAnalyzerViewModel
            };

            dataAnalyzerUI.DataAnalyzerDisplay.DataContext = dataAnalyzerViewModel.DisplayViewModel;

            return dataAnalyzerUI;
        }

        /// <summary>
        /// Clears old display data first. Then, only when an input stream is connected, it locks
        /// the settings GUI and initializes analysis state from the current settings before
        /// applying the display settings. With no input stream it returns OK without initializing.
        /// </summary>
        protected override Branelor.Tools.ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            dataAnalyzerViewModel.DisplayViewModel.ClearAllData();

            if (GetInPortStreamSettings() == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            dataAnalyzerViewModel.DisplayViewModel.IsDataAcquisitionRunning = true;

            // Locking the settings keeps BinningTime fixed while binSampleCount, derived from it
            // below, is in use.
            dataAnalyzerViewModel.IsUserSettingGuiEnabled = false;

            InitializeAnalysisData();

            dataAnalyzerViewModel.DisplayViewModel.SetDisplaySettings(DataAnalyzerSettings.DisplaySettings);
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Unlocks the settings and marks acquisition stopped; analysis state stays until the next
        /// start rebuilds it.
        /// </summary>
        protected override Branelor.Tools.ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            dataAnalyzerViewModel.IsUserSettingGuiEnabled = true;

            dataAnalyzerViewModel.DisplayViewModel.IsDataAcquisitionRunning = false;
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Suspend and resume keep no state of their own and both report success.
        /// </summary>
        protected override Branelor.Tools.ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override Branelor.Tools.ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Runs for each incoming packet. Every channel in the packet is reduced into the shared
        /// VoltageData and AverageVoltageData containers. When the instrument window is open and at
        /// least one bin closed, the bins, the zoomed channel's last full bin and the sample rate
        /// are posted to the display through UIAction.BeginInvoke, followed by the averages when
        /// any were produced.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            DataPacketEventArgs dataPacketEventArgs = dataArgs as DataPacketEventArgs;

            // CalculateVoltageData reads the counter fields but only advances local copies, so
            // each channel starts from the same bin position; the counters returned for the last
            // channel become the new field values.
            int startingCurrentSampleCount = currentSampleCount;
            var current = new Tuple<int, int>(0, 0);
            var voltageData = new VoltageData();
            AverageVoltageData averageVoltageData = new AverageVoltageData();

            foreach (ChannelData channelData in dataPacketEventArgs.DataPacket.Data)
            {
                currentSampleCount = startingCurrentSampleCount;
                current = CalculateVoltageData(dataPacketEventArgs.DataPacket.From, channelData, voltageData, averageVoltageData);
            }

            currentSampleCount = current.Item1;
            averageRunningCount = current.Item2;

            if (DataAnalyzerSettings.IsInstrumentWindowOpen && !voltageData.IsEmpty())
            {
                int zoomId = GetZoomHardwareId();
                Complex[] rawData = null;
                // -1 means no channel is selected for zoom, so no raw data is sent.
                if (zoomId != -1)
                {
                    rawData = CreateRawData(fftData.RawData[zoomId]);
                }
                UIAction.BeginInvoke(() => dataAnalyzerViewModel.DisplayViewModel.AddAnalyzerData(voltageData, rawData, fftData.SampleRate));

                if (!averageVoltageData.IsEmpty())
                {
                    UIAction.BeginInvoke(() => dataAnalyzerViewModel.DisplayViewModel.AddAnalyzerAverageData(averageVoltageData));
                }
            }
        }


        /// <summary>
        /// Turns real samples into complex values with a zero imaginary part, one per sample and in
        /// the same order; an empty list gives an empty array.
        /// </summary>
        private Complex[] CreateRawData(List<double> list)
        {
            Complex[] rawData = new Complex[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                rawData[i] = new Complex(list[i], 0);
            }

            return rawData;
        }


        /// <summary>
        /// Updates one channel's running min and max and emits a binned point each time
        /// binSampleCount samples have been seen; the first bin to close once at least
        /// averageSampleCount samples have been seen since the last average also emits the
        /// average of the bin extremes. Returns the updated bin and average counters.
        /// </summary>
        private Tuple<int, int> CalculateVoltageData(long tsFrom, ChannelData channelData, VoltageData voltageData, AverageVoltageData averageVoltageData)
        {
            // Starting zoom ID; refreshed for each sample below when a zoom display is set.
            int zoomDisplayId = GetZoomHardwareId();
            int currentSampleCount = this.currentSampleCount;
            int averageRunningCount = this.averageRunningCount;

            // Each sample updates the channel's extremes before the counters advance, so the
            // sample that fills a bin is included in that bin.
            for (int i = 0; i < channelData.Value.Data.Length; i++)
            {
                if (channelData.Value.Data[i] < minValues[channelData.Key])
                {
                    minValues[channelData.Key] = channelData.Value.Data[i];
                }
                if (channelData.Value.Data[i] > maxValues[channelData.Key])
                {
                    maxValues[channelData.Key] = channelData.Value.Data[i];
                }

                // Only the zoomed channel's samples are buffered, converted with
                // ConvertToMicroVolt, for the spectral view.
                if (dataAnalyzerViewModel.DisplayViewModel.ZoomDisplayViewModel.DisplayIdent != null)
                {
                    zoomDisplayId = dataAnalyzerViewModel.DisplayViewModel.ZoomDisplayViewModel.DisplayIdent.HardwareID;
                    if (channelData.Key == zoomDisplayId)
                    {
                        dataForFft[zoomDisplayId].Add(ConvertToMicroVolt(channelData.Value.Data[i]));
                    }
                }

                ++currentSampleCount;
                ++averageRunningCount;

                // A bin closes when the count reaches binSampleCount exactly; e.g. with 2000
                // samples per bin and 1500 already counted, a 1000-sample packet closes a bin at
                // index 499 and leaves 500 in the next bin.
                if (currentSampleCount == binSampleCount)
                {
                    // Timestamp of the closing sample, the packet start plus i sample periods in
                    // microseconds; e.g. start 1000000, i 3 and period 50 give 1000150.
                    long ts = tsFrom + i * samplePeriodInMicroSeconds;

                    AddVoltageData(channelData.Key, ts, minValues[channelData.Key], maxValues[channelData.Key], voltageData);

                    // For the zoomed channel, the finished bin's samples replace fftData's copy,
                    // then every channel's buffer is emptied for the next bin.
                    if (zoomDisplayId != -1 && zoomDisplayId == channelData.Key)
                    {
                        fftData.RawData[zoomDisplayId].Clear();
                        fftData.RawData[zoomDisplayId].AddRange(dataForFft[channelData.Key]);
                        foreach (KeyValuePair<int, List<double>> rawData in dataForFft)
                        {
                            rawData.Value.Clear();
                        }
                    }

                    currentSampleCount = 0;

                    // The closed bin's extremes are added to the average sums before being reset.
                    sumMinValues[channelData.Key] += minValues[channelData.Key];
                    sumMaxValues[channelData.Key] += maxValues[channelData.Key];


                    minValues[channelData.Key] = int.MaxValue;
                    maxValues[channelData.Key] = int.MinValue;

                    // Averaging is checked only when a bin closes. For bins of 1000 ms or more it
                    // happens on every bin; for shorter bins it happens on the first bin close
                    // after a second's worth of samples.
                    if (averageRunningCount >= averageSampleCount)
                    {
                        // Divides by the number of bins summed in this average window, e.g. 20000 / 2000 = 10
                        // bins for a 100 ms bin at 50 µs; when the bin is at least 1000 ms this is
                        // 1.
                        int averageMin = (int)(sumMinValues[channelData.Key] / (averageRunningCount / binSampleCount));
                        int averageMax = (int)(sumMaxValues[channelData.Key] / (averageRunningCount / binSampleCount));
                        // Emits average min, average max and their difference, each converted; the
                        // difference is taken before conversion.
                        averageVoltageData.Add(channelData.Key, ts, ConvertToMicroVolt(averageMin), ConvertToMicroVolt(averageMax), ConvertToMicroVolt(averageMax - averageMin));

                        // Resetting the counter and sums starts the next average window.
                        averageRunningCount = 0;
                        sumMinValues[channelData.Key] = 0L;
                        sumMaxValues[channelData.Key] = 0L;
                    }
                }
            }


            // Returned so DoContinuousWork can store the counters; this method does not write
            // those fields itself.
            return Tuple.Create(currentSampleCount, averageRunningCount);
        }

        /// <summary>
        /// Hardware ID of the channel in the zoom display, or -1 when none is selected.
        /// </summary>
        private int GetZoomHardwareId()
        {
            int zoomDisplayId = -1;

            if (dataAnalyzerViewModel.DisplayViewModel.ZoomDisplayViewModel.DisplayIdent != null)
            {
                zoomDisplayId = dataAnalyzerViewModel.DisplayViewModel.ZoomDisplayViewModel.DisplayIdent.HardwareID;
            }

            return zoomDisplayId;
        }



        /// <summary>
        /// Adds one binned point with both extremes converted.
        /// </summary>
        private void AddVoltageData(int key, long timestamp, int minValue, int maxValue, VoltageData voltageData)
        {
            voltageData.Add(key, timestamp, ConvertToMicroVolt(minValue), ConvertToMicroVolt(maxValue));
        }

        /// <summary>
        /// Scales a raw value by conversionFactor and divides by one million in decimal arithmetic,
        /// truncating toward zero; e.g. 2000 with a factor of 500 gives 1, and 1999 gives 0.
        /// </summary>
        private int ConvertToMicroVolt(int value)
        {
            return (int)((value * conversionFactor) / 1000000);
        }

        /// <summary>
        /// Must run before the first packet. It derives the counts from the sample rate and
        /// BinningTime and creates every per-channel dictionary entry, keyed by the channel IDs of
        /// the stream's channel-state map; a packet channel without an entry cannot be indexed.
        /// </summary>
        private void InitializeAnalysisData()
        {

            SampledDataStreamSettings sampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
            // Sample period in whole microseconds, truncated; e.g. 20000 Hz gives 50 and 30000 Hz
            // gives 33.
            samplePeriodInMicroSeconds = (int)(1000000M / sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate());

            // BinningTime is in milliseconds; e.g. 100 ms at 50 µs gives 100000 / 50 = 2000
            // samples per bin.
            binSampleCount = (DataAnalyzerSettings.BinningTime * 1000) / samplePeriodInMicroSeconds;

            int minAverageTime = 1000;
            // Bins shorter than one second are averaged over one second of samples, e.g. 1000000 /
            // 50 = 20000; longer bins average over a single bin.
            if (DataAnalyzerSettings.BinningTime < minAverageTime)
            {
                averageSampleCount = ((minAverageTime * 1000) / samplePeriodInMicroSeconds);
            }
            else
            {
                averageSampleCount = binSampleCount;
            }

            currentSampleCount = 0;
            minValues = new Dictionary<int, int>();
            maxValues = new Dictionary<int, int>();
            sumMinValues = new Dictionary<int, long>();
            sumMaxValues = new Dictionary<int, long>();
            dataForFft = new Dictionary<int, List<double>>();
            fftData = new FftData();
            fftData.SampleRate = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();

            // Every channel in the map gets fresh state, with extremes set to the opposite limits
            // so the first sample replaces them.
            foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> pair in sampledDataStreamSettings.ChannelStateMap.ChannelIDs)
            {
                minValues[pair.Key] = int.MaxValue;
                maxValues[pair.Key] = int.MinValue;
                sumMinValues[pair.Key] = 0L;
                sumMaxValues[pair.Key] = 0L;
                dataForFft[pair.Key] = new List<double>();
                fftData.RawData[pair.Key] = new List<double>();

            }

            averageRunningCount = 0;

            SampledDataStreamSettings settings = (SampledDataStreamSettings)GetInPortStreamSettings();

            // The conversion factor is captured once per run; later stream changes take effect on
            // the next start.
            conversionFactor = settings.PhysicalUnitInfoHandler.GetConversionFactor();
        }



        /// <summary>
        /// Applies a change from the connected stream onto this instrument's copy of the in-port
        /// settings; nothing is forwarded to an out-port.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize,
                                                               Branelor.DeviceTools.DeviceID deviceID)
        {
            notifyOutPort = false;

            switch (changedAction)
            {
                // A channel-map change also refreshes the electrode layout and reapplies the
                // display settings.
                case EnStreamSettingsChangedAction.ChannelStateMapChanged:
                    SetInPortChannelStateMap(args);
                    SetLayout();

                    dataAnalyzerViewModel.DisplayViewModel.SetDisplaySettings(DataAnalyzerSettings.DisplaySettings);

                    break;
                case EnStreamSettingsChangedAction.StreamAdded:
                    SetInPortChannelStateMap(args);
                    break;
                case EnStreamSettingsChangedAction.SampleRateChanged:
                    SetInPortSampledStreamSettings(args);
                    break;
                // These actions need no handling.
                case EnStreamSettingsChangedAction.InfoStreamChanged:
                case EnStreamSettingsChangedAction.LayoutChanged:
                case EnStreamSettingsChangedAction.UserDataChanged:
                    break;
                // On a new connection or a full update, the local channel map is always replaced
                // by a fresh copy before the selection is applied, unlike
                // SetInPortChannelStateMap, which keeps an existing map. Layout, sample-rate info
                // and display layout follow in that order, so SetLayout sees the new layout and
                // selected array index.
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.All:
                    // FindAll returns the in-port entries with the same stream Guid; only the
                    // first is updated.
                    List<StreamSettings> streamSettingsList = base.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll((StreamSettings p) => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        streamSettingsList[0].ChannelStateMap = null;
                    }
                    else
                    {
                        streamSettingsList[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        streamSettingsList[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }

                    SetInPortMeaLayout(args);
                    SetInPortSampledStreamSettings(args);
                    SetLayout();

                    break;
            }
        }


        /// <summary>
        /// Copies the layout reference from the incoming stream onto the matching in-port entry.
        /// </summary>
        protected void SetInPortMeaLayout(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> streamSettingsList = base.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll((StreamSettings p) => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            streamSettingsList[0].MeaLayout = args.StreamSettings.MeaLayout;

        }

        /// <summary>
        /// Takes the physical-unit handler, which later supplies the sample rate and conversion
        /// factor, along with the selected array index and a copy of the info stream from the
        /// incoming settings.
        /// </summary>
        protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> streamSettingsList = base.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll((StreamSettings p) => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            ((SampledDataStreamSettings)streamSettingsList[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            streamSettingsList[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            streamSettingsList[0].InfoStream = args.StreamSettings.InfoStream.Copy();
        }

        /// <summary>
        /// Does nothing until an input stream with a layout is present; otherwise it shows the
        /// stream's selected array.
        /// </summary>
        private void SetLayout()
        {
            if (GetInPortStreamSettings() != null && GetInPortStreamSettings().MeaLayout != null)
            {
                SampledDataStreamSettings settings = (SampledDataStreamSettings)GetInPortStreamSettings();
                SetSelectedElectrodeArray(settings.SelectedArrayIndex);
            }
        }


        /// <summary>
        /// Builds a suffix from the MEA name, adding the array name only when the layout has more
        /// than one array, then applies the layout for arrayIndex. SetLayout passes the stream's
        /// selected index, so both refer to the same array.
        /// </summary>
        private void SetSelectedElectrodeArray(int arrayIndex)
        {
            SampledDataStreamSettings settings = (SampledDataStreamSettings)GetInPortStreamSettings();

            string suffix;
            if (settings.MeaLayout.GetNumberOfArrays() > 1)
            {
                suffix = settings.MeaLayout.MeaName + " " + settings.MeaLayout.GetArrayNameFromArrayIndex(settings.SelectedArrayIndex);
            }
            else
            {
                suffix = settings.MeaLayout.MeaName;
            }

            UpdateDisplayLayoutTo(settings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), suffix);
        }

        /// <summary>
        /// Passes the layout to the view model's overview display, then clears all displayed data.
        /// </summary>
        private void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout, string arrayName)
        {
            dataAnalyzerViewModel.SetLayout(displayLayout);
            dataAnalyzerViewModel.DisplayViewModel.ClearAllData();
        }


        /// <summary>
        /// Clears the local map when the incoming one is null. Otherwise it creates a copy only
        /// when none exists yet, then applies the incoming selection onto the local map.
        /// </summary>
        private void SetInPortChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> streamSettingsList = base.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll((StreamSettings p) => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            if (args.StreamSettings.ChannelStateMap == null)
            {
                streamSettingsList[0].ChannelStateMap = null;
                return;
            }

            if (streamSettingsList[0].ChannelStateMap == null)
            {
                streamSettingsList[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
            }

            streamSettingsList[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);

        }

        /// <summary>
        /// Returns the first settings attached to the electrode in-port, or null when nothing is
        /// connected.
        /// </summary>
        private StreamSettings GetInPortStreamSettings()
        {
            DataInPort dataInPort = base.Ports.GetDataInPort(EnStreamType.Electrode);

            StreamSettings streamSettings;
            if (dataInPort.InPortStreamSettings.Count > 0)
            {
                streamSettings = dataInPort.InPortStreamSettings[0];
            }
            else
            {
                streamSettings = null;
            }
            return streamSettings;
        }


    }
}
