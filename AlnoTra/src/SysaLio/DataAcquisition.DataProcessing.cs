/*
 * Routes the data packets that DataAcquisition receives to output ports, display view models,
 * event detectors and signal-quality counters. Parent data events come in through the handlers at
 * the top, which pass them to Handle_EvtAcquisition tagged with a stream's ID and unit handler.
 * DoStartDataProcessing starts both event detectors, replaces the counter dictionaries and re-arms
 * the threshold statistics window, then sets m_firstDataReceived so that DoContinuousWork begins
 * handling packets. DoContinuousWork sends each packet to its port, gathers electrode statistics,
 * feeds the displays per stream, counts zero-valued quality samples toward ratios, and converts
 * sideband and feedback data to uint for the detectors. DoStopDataProcessing clears the gate and
 * switches the SCU headstage power depending on how the run ended.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AlnoTra.SysaLio.DaqConfiguration;
using BranelorDisplayControls;
using WelraTra;
using WelraTra.Helper;
using GalteLio.InstrumentManagement;
using GalteLio.Numerics;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.Tools;
using Branelor.DataStream;
using NorneMex.Core.Streams;
using BranelorWpfTools;
using Microsoft.Win32;
using System.Diagnostics;
using NorneMex.Core.Instruments;
using Tuple = System.Tuple;
using BranelorWpfSignalStrength;
using AlnoTra.SysaLio.RealtimeFeedback;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition,
        ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        /// <summary>
        /// Each of these handlers hands a parent data event to Handle_EvtAcquisition with one
        /// stream's ID and physical unit handler, so the handler a source is wired to decides which
        /// stream its data is reported as.
        /// </summary>
        private void ParentOnDataAcquired(object sender, DataSource.DataIEventArgs arg)
        {
            Handle_EvtAcquisition(scuSidebandDataStreamSettings.StreamID, scuSidebandDataStreamSettings.PhysicalUnitInfoHandler, arg);
        }

        /// <summary>
        /// For sources that are not W2100, continuous data is dropped here and never reaches
        /// Handle_EvtAcquisition.
        /// </summary>
        private void ParentOnContinuousData(object sender, DataSource.DataIEventArgs arg)
        {
            if (IsW2100DataSource())
            {
                Handle_EvtAcquisition(qualitySidebandDataStreamSettings.StreamID, qualitySidebandDataStreamSettings.PhysicalUnitInfoHandler, arg);
            }
        }

        /// <summary>
        /// Trigger, trigger-out, analog trigger and analog data are reported as the accelero, gyro,
        /// peltavik quality and optical current streams, in that order below.
        /// </summary>
        private void ParentOnTriggerData(object arg1, DataSource.DataIEventArgs arg2)
        {
            Handle_EvtAcquisition(acceleroDataStreamSettings.StreamID, acceleroDataStreamSettings.PhysicalUnitInfoHandler, arg2);
        }

        private void ParentOnTriggerOutData(object arg1, DataSource.DataIEventArgs arg2)
        {
            Handle_EvtAcquisition(gyroDataStreamSettings.StreamID, gyroDataStreamSettings.PhysicalUnitInfoHandler, arg2);
        }

        private void ParentOnAnalogTriggerData(object arg1, DataSource.DataIEventArgs arg2)
        {
            Handle_EvtAcquisition(peltavikQualityDataStreamSettings.StreamID, peltavikQualityDataStreamSettings.PhysicalUnitInfoHandler, arg2);
        }

        private void ParentOnAnalogData(object arg1, DataSource.DataIEventArgs arg2)
        {
            Handle_EvtAcquisition(opticalCurrentDataStreamSettings.StreamID, opticalCurrentDataStreamSettings.PhysicalUnitInfoHandler, arg2);
        }

        /// <summary>
        /// Computes one ratio per stream ID as valid count divided by total count, in ascending key
        /// order of the SortedDictionary, so list index follows stream ID order. A total of zero or
        /// less gives NaN. For example, 19400 valid of 20000 total gives 0.97. The keys are copied
        /// with ToList because, when the m_vidiom fields are passed in as in DoContinuousWork, the
        /// loop writes into the same dictionary it is walking, which a live SortedDictionary key
        /// enumeration would not allow.
        /// </summary>
        private void CalculateRatio(SortedDictionary<int, long> countValidSamplePoints,
            SortedDictionary<int, long> countTotalSamplePoints, bool finalRatio)
        {
            List<double> ratios = new List<double>();
            foreach (int streamId in countValidSamplePoints.Keys.ToList())
            {
                if (countTotalSamplePoints[streamId] <= 0)
                {
                    ratios.Add(double.NaN);
                }
                else
                {
                    ratios.Add((double)countValidSamplePoints[streamId] / countTotalSamplePoints[streamId]);
                }

                // Resetting the interval counters of each key here starts the next one-second
                // interval; the Electrophy running totals are left alone.
                m_vidiomWarningTimestampsExtendedAnalog[streamId] = 0;
                m_vidiomErrorTimestampsExtendedAnalog[streamId] = 0;
            }

            // With the instrument window closed, the ratios are computed and the counters reset,
            // but nothing is shown.
            if (Settings.IsInstrumentWindowOpen)
            {
                StaHelper.CalculateInNewThread(new StaMethod(UpdateSubthreshRatio), ratios, finalRatio);
            }
        }

        /// <summary>
        /// Runs on the thread StaHelper creates and only posts PaintButtonPanelLabel to the UI
        /// dispatcher. ratios may be null, as when called from DoResumeDataProcessing, and is
        /// passed on unchanged.
        /// </summary>
        private void UpdateSubthreshRatio(List<double> ratios, bool finalRatio)
        {
            W2100ConfigCtrlViewModel viewModel = m_DataAcquisitionViewModel.DaqViewModel as W2100ConfigCtrlViewModel;
            UI.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                viewModel.PaintButtonPanelLabel(ratios, finalRatio);
            }));
        }

        /// <summary>
        /// Looks up the port by both stream type and specific type; if no port exists, the packet
        /// is not forwarded. For each packet it sends first-data, the data itself and progress, in
        /// that order, with the packet's To timestamp in both progress arguments.
        /// </summary>
        private void SendDataAvailableToOutputPort(DataPacketEventArgs args)
        {
            DataOutPort continuousPort = Ports.GetDataOutPort(args.StreamID.StreamType, args.StreamID.SpecificType);
            if (continuousPort != null)
            {
                continuousPort.SendEvtFirstData(new ProgressEventArgs(args.DataPacket.To, args.StreamID));
                continuousPort.SendEvtNewData(args);
                continuousPort.SendEvtProgress(new ProgressEventArgs(args.DataPacket.To, args.StreamID));
            }
        }

        /// <summary>
        /// Bus types other than USB and TCP leave DeviceDataSourceBus as it was.
        /// </summary>
        private void SetDataSource()
        {
            m_DataSource.Property.DeviceDataSource = EnDataSource.DataOutputHandler;

            if (m_DataSource.DeviceID.BusType == DeviceID.EnBranelorBusType.BranelorUsbBus)
            {
                m_DataSource.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceUSBCallbackMultiSequential;
            }
            else if (m_DataSource.DeviceID.BusType == DeviceID.EnBranelorBusType.BranelorTcpBus)
            {
                m_DataSource.Property.DeviceDataSourceBus = EnDataSourceBus.DataSourceTCPCallbackMultiSequential;
            }
        }

        /// <summary>
        /// Order matters: detectors and fresh counters first, then display reset and resume logic
        /// with timestamp 0, and only then m_firstDataReceived, which opens DoContinuousWork to
        /// packets.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            stgSidebandEventDetector.Start();

            feedbackEventDetector.Start();

            // New dictionaries rather than Clear; keys are added lazily by DoContinuousWork the
            // first time a quality channel appears.
            m_vidiomWarningTimestampsExtendedAnalog = new SortedDictionary<int, long>();
            m_vidiomErrorTimestampsExtendedAnalog = new SortedDictionary<int, long>();
            m_vidiomWarningTimestampsElectrophy = new SortedDictionary<int, long>();
            m_vidiomErrorTimestampsElectrophy = new SortedDictionary<int, long>();
            ResetDisplay();

            DoResumeDataProcessing(0);
            // Until this is true, DoContinuousWork ignores every packet; DoStopDataProcessing
            // clears it again.
            m_firstDataReceived = true;
            m_nextDataToConsume = 0;
            m_lastBlockCounter = 0;
            m_lastDigitalSample = null;

            // The threshold window is re-armed only when no statistics remain. A null
            // m_firstBlockCounter makes DoContinuousWork take the next electrode packet's From as
            // the reference time. If statistics exist from an earlier run, they are kept and
            // thresholds are not measured again.
            if (electrodeStatistics.Count == 0)
            {
                m_firstBeatCheckAfterAcquisitionStart = true;
                m_firstBlockCounter = null;
                DacqRtFeedback.RemeasureStatisticalValuesforAllArrays = true;
            }

            return Branelor.Tools.ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Clearing m_firstDataReceived first makes DoContinuousWork drop any packet that still
        /// arrives. auxOffsetAverages is cleared on both stop paths.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            m_firstDataReceived = false;

            // On a manual stop, the SCU headstage is powered back on if it is off. When the
            // recording ends by itself, it is powered off and EvtMiniSuspend is raised.
            if (!fromRecordingFinished)
            {
                if (m_DataSource.DeviceID.IsScuDevice() && !IsScuHsPowered())
                {
                    PowerScuHs(true);
                }
                m_DataAcquisitionViewModel.IsDataAcquisitionRunning = false;
            }

            auxOffsetAverages.Clear();

            if (fromRecordingFinished && m_DataSource.DeviceID.IsScuDevice())
            {
                PowerScuHs(false);
                EvtMiniSuspend?.Invoke();
            }

            return Branelor.Tools.ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Acts only in ME2100 multi-instance mode with exactly one headstage, using that
        /// headstage's connector index; otherwise nothing happens.
        /// </summary>
        public void PowerScuHs(bool power)
        {
            if (m_DataSource.Me2100Settings.IsMe2100MultiInstanceMode && m_DataSource.Me2100Settings.HeadstageSettings.Count == 1)
            {
                int headstageIndex = m_DataSource.Me2100Settings.HeadstageSettings.Values.First().HeadstageConnectorIndex;
                m_DataSource.PowerScuHs(headstageIndex, power);
            }
        }

        /// <summary>
        /// Returns false whenever the single-headstage multi-instance condition does not hold, so
        /// DoStopDataProcessing then calls PowerScuHs(true), which does nothing under the same
        /// condition.
        /// </summary>
        public bool IsScuHsPowered()
        {
            if (m_DataSource.Me2100Settings.IsMe2100MultiInstanceMode && m_DataSource.Me2100Settings.HeadstageSettings.Count == 1)
            {
                int headstageIndex = m_DataSource.Me2100Settings.HeadstageSettings.Values.First().HeadstageConnectorIndex;
                m_DataSource.IsScuHsPowered(headstageIndex, out bool isOn);
                return isOn;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the two methods above, this takes the first headstage without checking the mode
        /// or count, so HeadstageSettings must hold at least one entry.
        /// </summary>
        public bool IsScuHsAvailable()
        {
            int headstageIndex = m_DataSource.Me2100Settings.HeadstageSettings.Values.First().HeadstageConnectorIndex;
            m_DataSource.IsScuHsAvailable(headstageIndex, out bool isAvailable);
            return isAvailable;
        }

        /// <summary>
        /// Suspending needs no work here; counters, flags and statistics stay as they are.
        /// </summary>
        protected override ResultTuple DoSuspendDataProcessing()
        {
            return Branelor.Tools.ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// The timestamp is not used. With the window open, a W2100 source gets its ratio label
        /// painted with null ratios, and the LabView registry entry is checked through UIAction.
        /// DoStartDataProcessing also calls this at each start.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            if (Settings.IsInstrumentWindowOpen)
            {
                if (IsW2100DataSource())
                {
                    StaHelper.CalculateInNewThread(new StaMethod(UpdateSubthreshRatio), null, false);
                }
                UIAction.Invoke(() => CheckLabViewRegistryEntry());
            }

            return Branelor.Tools.ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Handles one packet of any stream. Every packet goes to its output port, then to
        /// electrode statistics, then to the per-stream display branches if the window is open, and
        /// then to the stimulator and feedback detectors. Feedback packets return before the low
        /// current check at the end.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (m_firstDataReceived)
            {
                if (IsDataAcquisitionCanceled)
                {
                    return;
                }

                // Both sideband flags are recomputed from the W2100 settings on every packet, so a
                // settings change takes effect on the next packet. They are false for any other
                // device.
                bool isW2100DataSource = m_DataSource.DeviceID.IsW2100Device();
                bool isChannel1StimulatorSideBandSetAfterChannel1 = isW2100DataSource && m_DataSource.W2100Settings
                    .GetSelectedW2100HeadstageSettings().Any(whs =>
                        whs.EnableSidebandOnCveChannel20);
                bool isChannel2StimulatorSideBandSetAfterChannel2 = isW2100DataSource && m_DataSource.W2100Settings.GetSelectedW2100HeadstageSettings().Any(whs =>
                   whs.EnableSidebandOnMToChannel2);

                // Every DataEventArgs reaching this point must be a DataPacketEventArgs, or the
                // cast throws.
                DataPacketEventArgs dataPacketEventArgs = (DataPacketEventArgs)dataEventArgs;
                SendDataAvailableToOutputPort(dataPacketEventArgs);

                if (dataEventArgs.StreamID.Equals(rawElectrodeStreamSettings.StreamID))
                {
                    // While measuring has not yet got its reference time, old statistics in
                    // electrodeStatistics are dropped so that only data from this run is used.
                    if (m_firstBeatCheckAfterAcquisitionStart && !m_firstBlockCounter.HasValue)
                    {
                        electrodeStatistics.Clear();
                    }

                    // Statistics for the thresholds are gathered from the first electrode packet
                    // until 500 ms after it, when From is in microseconds. After that,
                    // m_firstBeatCheckAfterAcquisitionStart is cleared and the absolute thresholds
                    // are computed once. The realtime feedback logics are sent only when feedback
                    // is on in threshold mode. Any failure is logged and shown, but acquisition
                    // continues.
                    if (m_firstBeatCheckAfterAcquisitionStart && m_firstBlockCounter.HasValue)
                    {
                        long packetStartTime = dataPacketEventArgs.DataPacket.From;
                        const long extraTimeAfterStimulationUs = 500 * 1000;
                        // With a reference From of 1,000,000, a packet whose From is 1,499,000 is
                        // still counted, and one at 1,500,000 ends the window.
                        if (packetStartTime >= (m_firstBlockCounter.Value + extraTimeAfterStimulationUs))
                        {
                            m_firstBeatCheckAfterAcquisitionStart = false;
                            if (GetDeviceID().IsRealtimeFeedbackAvailable())
                            {
                                // Only devices with realtime feedback compute thresholds; on other
                                // devices the window still closes, but nothing is computed.
                                CalcAbsoluteThresholdsFromStatistics(true, true);

                                if (DataAcquisitionSettings.GetRtFeedbackOn() && DataAcquisitionSettings.GetRtFeedbackDetectionType() == DetectionType.Threshold)
                                {
                                    ResultTuple result = DacqRtFeedback.SetRealtimeFeedbackLogics(m_DataSource);
                                    if (!result.IsOK())
                                    {
                                        Trace.TraceWarning("Could not download realtime feedback parameters: " + result.Message);
                                        // The warning is posted to the UI thread with BeginInvoke
                                        // while packet processing carries on.
                                        UIAction.BeginInvoke(() => MessageBox.Show("Could not download realtime feedback parameters: " + result.Message));
                                    }
                                }
                            }
                        }
                    }
                    // This runs after the timeout check, so the packet that sets
                    // m_firstBlockCounter is also the first one counted by the statistics below.
                    if (m_firstBeatCheckAfterAcquisitionStart && !m_firstBlockCounter.HasValue)
                    {
                        m_firstBlockCounter = dataPacketEventArgs.DataPacket.From;
                    }

                    if (m_firstBeatCheckAfterAcquisitionStart)
                    {
                        // The packet that ends the window is not counted, because the flag was
                        // cleared above before this check.
                        CalculateStatisticalValues(dataPacketEventArgs.DataPacket);
                    }
                }

                if (Settings.IsInstrumentWindowOpen)
                {
                    if (dataEventArgs.StreamID.Equals(rawElectrodeStreamSettings.StreamID))
                    {
                        // The display view model is cast directly, so with the window open it must
                        // be an OverviewZoomDisplayViewModel.
                        OverviewZoomDisplayViewModel rm = (OverviewZoomDisplayViewModel)m_DataAcquisitionViewModel.DaqDisplayViewModel;
                        RawDataPacket<int> daqDisplayData;

                        // When isElectrodeOffsetCorrectionActive is set, a copy is offset corrected
                        // under electrodeOffsetCorrectionLock for the display. That same copy is
                        // then given to the overview display.
                        if (isElectrodeOffsetCorrectionActive)
                        {
                            lock (electrodeOffsetCorrectionLock)
                            {
                                // Microseconds per sample, truncated to an integer: a rate of
                                // 20000 gives 50, and 30000 gives 33.
                                int sampleTimeStampFactor = (int)(1000000 / (rawElectrodeStreamSettings.PhysicalUnitInfoHandler.SampleRate));

                                // Correcting a copy leaves the original packet, already sent to
                                // its port and used for the statistics, unchanged.
                                daqDisplayData = dataPacketEventArgs.DataPacket.GetCopyFromTo(dataPacketEventArgs.DataPacket.From, dataPacketEventArgs.DataPacket.To, sampleTimeStampFactor);
                                CalculateOffsetCorrectionTemperature(isElectrodeOffsetCorrectionActive, daqDisplayData, electrodeOffsetAverages, null);
                                OffsetCorrectTemperature(isElectrodeOffsetCorrectionActive, electrodeOffsetAverages, rawElectrodeStreamSettings.PhysicalUnitInfoHandler.NumberOfAdcBits, daqDisplayData);
                            }
                        }
                        else
                        {
                            daqDisplayData = dataPacketEventArgs.DataPacket;
                        }

                        // The zoom display gets the data on this thread, while the multi-well
                        // overview gets it later on the UI thread. The null check inside the
                        // lambda covers a view model that is gone by the time the posted action
                        // runs.
                        rm.AddElectrodeData(daqDisplayData);
                        if (m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel?.IsMultiWell ?? false)
                        {
                            UIAction.BeginInvoke(() =>
                            {
                                m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel?.AddElectrodeData(
                                    daqDisplayData);
                            });
                        }
                    }
                    else if (dataEventArgs.StreamID.Equals(analogStreamSettings.StreamID))
                    {
                        // The lambda captures the packet itself, so the threshold overview
                        // receives it when the UI thread runs the posted action.
                        UIAction.BeginInvoke(() =>
                        {
                            (m_DataAcquisitionViewModel.DaqViewModel as W2100ConfigCtrlViewModel).AddThresholdOverview(
                                dataPacketEventArgs.DataPacket);
                        });
                    }
                    else if (isChannel1StimulatorSideBandSetAfterChannel1 &&
                             dataEventArgs.StreamID.Equals(
                                 gyroDataStreamSettings.StreamID))
                    {
                        UIAction.BeginInvoke(() =>
                        {
                            (m_DataAcquisitionViewModel.DaqViewModel as W2100ConfigCtrlViewModel)
                                .AddChannel1StimulatorSideBandOverview(dataPacketEventArgs.DataPacket);
                        });
                    }
                    else if (isChannel1StimulatorSideBandSetAfterChannel1 &&
                             dataEventArgs.StreamID.Equals(
                                 acceleroDataStreamSettings.StreamID))
                    {
                        // Accelero packets feed the channel 2 overview, but this branch is gated
                        // by the same channel-1 sideband flag as the gyro branch above. Because
                        // the branches form one else-if chain, a packet reaches at most one of
                        // them.
                        UIAction.BeginInvoke(() =>
                        {
                            (m_DataAcquisitionViewModel.DaqViewModel as W2100ConfigCtrlViewModel)
                                .AddChannel2StimulatorSideBandOverview(dataPacketEventArgs.DataPacket);
                        });
                    }
                    else if (GetDeviceID().IsRealtimeFeedbackAvailable() && dataEventArgs.StreamID.Equals(feedbackStreamSettings.StreamID))
                    {
                        // Each realtime feedback digital channel gives a bit index (DigOut) and
                        // the electrodes tied to it (AssociatedList). The dictionaries are rebuilt
                        // per channel, so each display call sees only one channel's electrodes.
                        for (int channel = 0; channel < DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.NumberOfDigitalChannels; channel++)
                        {
                            int currentDigOut = DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.DigOut[channel];
                            List<int> currentAssociatedList = DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.AssociatedList[channel];
                            Dictionary<int, List<long>> spikeEventTimes = new Dictionary<int, List<long>>();
                            Dictionary<int, int[]> spikeDetectBitData = new Dictionary<int, int[]>();

                            bool isRtFeedbackOn = DataAcquisitionSettings.IsRtFeedbackOn();

                            if (isRtFeedbackOn)
                            {
                                // The same spike time list is attached to every associated
                                // electrode of the channel.
                                List<long> spikeTimes = GetSpikeEventforSingleChannel(currentDigOut, dataPacketEventArgs.DataPacket);

                                foreach (int electrode in currentAssociatedList)
                                {
                                    spikeEventTimes.Add(electrode, spikeTimes);
                                }
                            }

                            foreach (int electrode in currentAssociatedList)
                            {
                                // Each associated electrode gets the first chunk's Data from this
                                // packet, whether or not feedback is on; spikeEventTimes stays
                                // empty when it is off.
                                spikeDetectBitData.Add(electrode, dataPacketEventArgs.DataPacket.Data.First().Value.Data);
                            }

                            long timestampFirstDaqValue = dataPacketEventArgs.DataPacket.From;
                            int sampleBufferSize = dataPacketEventArgs.DataPacket.Data.First().Value.Data.Length;

                            // These display calls run on this thread rather than through UIAction.
                            m_DataAcquisitionViewModel.DaqDisplayViewModel.AddSpikeEventData(spikeEventTimes);
                            m_DataAcquisitionViewModel.DaqDisplayViewModel.AddFeedbackData(isRtFeedbackOn, currentDigOut, timestampFirstDaqValue, spikeDetectBitData, sampleBufferSize);
                        }
                    }
                    else if (isChannel2StimulatorSideBandSetAfterChannel2 && dataEventArgs.StreamID.Equals(opticalCurrentDataStreamSettings.StreamID))
                    {
                        // Aux threshold data is added only while the zoom display is not in
                        // offline mode.
                        if (!((OverviewZoomDisplayViewModel)m_DataAcquisitionViewModel.DaqDisplayViewModel).ZoomOffline)
                        {
                            UIAction.BeginInvoke(() =>
                            {
                                (m_DataAcquisitionViewModel.DaqViewModel as W2100ConfigCtrlViewModel)
                                    .AddThresholdAux(
                                        dataPacketEventArgs.DataPacket);
                            });
                        }
                    }
                    else if (GetDeviceID().IsW2100Device() && dataEventArgs.StreamID.Equals(qualitySidebandDataStreamSettings.StreamID))
                    {
                        // Samples equal to 0 are counted as valid for each channel. The
                        // ExtendedAnalog counters are for the current interval, and the Electrophy
                        // ones are the running totals, which are added to at the same time. The
                        // first time a channel appears, all four dictionaries get an entry so that
                        // the += below cannot throw.
                        foreach (KeyValuePair<int, DataChunk<int>> dataChunk in dataPacketEventArgs.DataPacket.Data)
                        {
                            if (!m_vidiomWarningTimestampsExtendedAnalog.ContainsKey(dataChunk.Key))
                            {
                                m_vidiomWarningTimestampsExtendedAnalog.Add(dataChunk.Key, 0);
                                m_vidiomErrorTimestampsExtendedAnalog.Add(dataChunk.Key, 0);
                                m_vidiomWarningTimestampsElectrophy.Add(dataChunk.Key, 0);
                                m_vidiomErrorTimestampsElectrophy.Add(dataChunk.Key, 0);
                            }

                            // For example, a chunk of 100 samples with 3 nonzero values adds 97
                            // valid and 100 total.
                            int countValidSpkSamplePoints = dataChunk.Value.Data.Count(sp => sp == 0);
                            int countTotalSpkSamplePoints = dataChunk.Value.Data.Length;

                            m_vidiomWarningTimestampsExtendedAnalog[dataChunk.Key] += countValidSpkSamplePoints;
                            m_vidiomErrorTimestampsExtendedAnalog[dataChunk.Key] += countTotalSpkSamplePoints;
                            m_vidiomWarningTimestampsElectrophy[dataChunk.Key] += countValidSpkSamplePoints;
                            m_vidiomErrorTimestampsElectrophy[dataChunk.Key] += countTotalSpkSamplePoints;
                        }

                        // The ratio is reported once the total count of the first channel reaches
                        // the electrode sample rate, which is one second of samples.
                        // CalculateRatio then resets the ExtendedAnalog counters.
                        KeyValuePair<int, long> sampleRate = m_vidiomErrorTimestampsExtendedAnalog.First();
                        // sampleRate holds the first stream ID's interval total. With an electrode
                        // rate of 20000 and packets of 2000 samples, the tenth packet brings it to
                        // 20000 and the ratio is reported.
                        if (sampleRate.Value >= m_DataSource.Property.SampleRateElectrodes)
                        {
                            CalculateRatio(m_vidiomWarningTimestampsExtendedAnalog, m_vidiomErrorTimestampsExtendedAnalog, false);
                        }
                    }

                    // This is a separate if, not part of the else-if chain, so stimulus sideband
                    // packets reach the stimulation overview even after a branch above has run.
                    if (dataEventArgs.StreamID.Equals(stimulusSidebandDataStreamSettings.StreamID))
                    {
                        // The uint packet keeps From, To and each chunk's ID, TimeStamp and Last.
                        // It is built for the UI and is separate from the one built for the
                        // detector below.
                        Branelor.DataStream.RawDataPacket<uint> packetToSend = new RawDataPacket<uint>(dataPacketEventArgs.DataPacket.From, dataPacketEventArgs.DataPacket.To, new Dictionary<int, DataChunk<uint>>());
                        foreach (var item in dataPacketEventArgs.DataPacket.Data)
                        {
                            DataChunk<uint> dataChunk = new DataChunk<uint>(item.Value.ID, item.Value.TimeStamp, item.Value.Last,
                                Array.ConvertAll(item.Value.Data, x => (uint)x));
                            packetToSend.Data.Add(item.Key, dataChunk);
                        }

                        UIAction.BeginInvoke(() =>
                        {
                            (m_DataAcquisitionViewModel.DaqViewModel as W2100ConfigCtrlViewModel)
                                .AddStimulationOverview(packetToSend);
                        });
                    }
                }

                // The stimulator events are detected in the sideband stream's data, turned from int
                // to uint as for the feedback detector below.
                if (dataEventArgs.StreamID.Equals(stimulusSidebandDataStreamSettings.StreamID))
                {
                    // The stimulator detector runs whether or not the instrument window is open.
                    stgSidebandEventDetector.Work(new RawDataPacket<uint>(dataPacketEventArgs.DataPacket.From, dataPacketEventArgs.DataPacket.To,
                        dataPacketEventArgs.DataPacket.Data.ToDictionary(item => item.Key, item => new DataChunk<uint>(item.Value.ID, item.Value.TimeStamp, item.Value.Last,
                            Array.ConvertAll(item.Value.Data, x => (uint)x)))));
                }

                // Event data is turned from int to uint, handed to feedbackEventDetector, and
                // framed by the first-data and progress events on the port of
                // feedbackEventStreamSettings. The early return skips the low current check for
                // this stream.
                if (dataEventArgs.StreamID.Equals(feedbackStreamSettings.StreamID))
                {
                    // This port is looked up by the feedback event stream's type only. The
                    // feedback packet itself already went out on its own port through
                    // SendDataAvailableToOutputPort.
                    DataOutPort port = Ports.GetDataOutPort(feedbackEventStreamSettings.StreamID.StreamType);
                    port.SendEvtFirstData(new ProgressEventArgs(dataPacketEventArgs.DataPacket.To, feedbackEventStreamSettings.StreamID));

                    Branelor.DataStream.RawDataPacket<uint> eventPacket = new RawDataPacket<uint>(dataPacketEventArgs.DataPacket.From, dataPacketEventArgs.DataPacket.To, new Dictionary<int, DataChunk<uint>>());
                    foreach (var item in dataPacketEventArgs.DataPacket.Data)
                    {
                        DataChunk<uint> eventChunk = new DataChunk<uint>(item.Value.ID, item.Value.TimeStamp, item.Value.Last,
                            Array.ConvertAll(item.Value.Data, x => (uint)x));
                        eventPacket.Data.Add(item.Key, eventChunk);
                    }

                    // First-data is sent before the detector's Work and progress after it, both
                    // stamped with the input packet's To.
                    feedbackEventDetector.Work(eventPacket);
                    port.SendEvtProgress(new ProgressEventArgs(dataPacketEventArgs.DataPacket.To, feedbackEventStreamSettings.StreamID));
                    return;
                }

                // The low current check runs only for stimulus sideband packets and only when a
                // selected headstage enables the channel 2 sideband.
                if (isChannel2StimulatorSideBandSetAfterChannel2 &&
                    dataEventArgs.StreamID.Equals(stimulusSidebandDataStreamSettings.StreamID))
                {
                    SendLowCurrentStimulationOutputToDigitalPort(dataPacketEventArgs);
                }
            }
        }

        /// <summary>
        /// For each selected W2100 headstage, looks up the sideband channel of its time slot and
        /// checks whether any sample equals a low-amplitude marker. All new findings go into one
        /// message box for the packet.
        /// </summary>
        private void SendLowCurrentStimulationOutputToDigitalPort(DataPacketEventArgs dataPacketEventArgs)
        {
            List<Tuple<string, string, string>> lowCurrent = new List<Tuple<string, string, string>>();
            foreach (WpaSetting wpaSetting in m_DataSource.W2100Settings.GetSelectedW2100HeadstageSettings())
            {
                int headstageTimeSlot = wpaSetting.W2100TimeSlotNumber;
                int sideBandChannelIndex = W2100ChannelConfiguration.GetStimulatorSideBandChannelIDForTimeSlot(headstageTimeSlot, m_DataSource.DeviceID.IsRealtimeFeedbackAvailable());
                // The packet must contain a chunk for this sideband channel index, or the
                // dictionary lookup throws.
                int[] data = dataPacketEventArgs.DataPacket.Data[sideBandChannelIndex].Data;
                bool low1 = data.Any(b => b == ((int)EnStimDataLowAmplitude.Channel1));
                bool low2 = data.Any(b => b == ((int)EnStimDataLowAmplitude.Channel2));

                // m_certainTimePoint keeps, for each headstage time slot, whether low current was
                // already reported on channel 1 and channel 2. Only a new low state is added to
                // the warning, so each channel warns at most once until m_certainTimePoint is
                // reset. Both channels are checked on
                // their own, and the empty string marks a channel that is not part of this
                // warning.
                if ((low1 && !m_certainTimePoint[headstageTimeSlot].Item1) || (low2 && !m_certainTimePoint[headstageTimeSlot].Item2))
                {
                    lowCurrent.Add(Tuple.Create(wpaSetting.SerialNumber, low1 && !m_certainTimePoint[headstageTimeSlot].Item1 ? "Channel 1" : string.Empty,
                        low2 && !m_certainTimePoint[headstageTimeSlot].Item2 ? "Channel 2" : string.Empty));
                }

                // The flags are ORed in, so once set they stay set. For example, if a slot holds
                // (false,false) and a packet has the Channel1 marker, the entry (serial, "Channel
                // 1", "") is added and (true,false) is stored. A later packet with both markers
                // then adds only (serial, "", "Channel 2").
                m_certainTimePoint[headstageTimeSlot] = Tuple.Create(m_certainTimePoint[headstageTimeSlot].Item1 | low1,
                    m_certainTimePoint[headstageTimeSlot].Item2 | low2);
            }

            if (lowCurrent.Any())
            {
                string msg = "Low stimulation current on the following headstage(s) and channel(s):";
                foreach (var current in lowCurrent)
                {
                    // Each line is serial, channel 1 text and channel 2 text separated by spaces,
                    // so an empty channel still leaves its space.
                    msg += "\n" + current.Item1 + " " + current.Item2 + " " + current.Item3;
                }

                UIAction.BeginInvoke(() =>
                {
                    MessageBox.Show(msg);
                });
            }
        }

        /// <summary>
        /// Finds rising edges of one bit in the first chunk of the packet (by dictionary key order)
        /// and turns each into a timestamp as From plus index times microseconds per sample. For
        /// example, at 10000 Hz the factor is 100, so an edge at index 3 of a packet with From 5000
        /// gives 5300. The packet needs at least one chunk and at least one sample.
        /// </summary>
        private List<long> GetSpikeEventforSingleChannel(int bit, Branelor.DataStream.RawDataPacket<int> data)
        {
            int sampleTimeStampFactor = (int)(1000000 / (digitalStreamSettings.PhysicalUnitInfoHandler.GetSampleRate()));

            List<long> spikes = new List<long>();

            List<int> keys = new List<int>(data.Data.Keys);

            int firstKey = keys[0];

            int[] samples = data.Data[firstKey].Data;
            for (int i = 0; i < samples.Length; i++)
            {
                // The first sample of a packet is compared with the last sample of the previous
                // packet, which is held in m_lastDigitalSample, so an edge that falls across a
                // packet boundary is still found. m_lastDigitalSample is reset to null at start,
                // so the first packet of a run has no predecessor.
                int? previousSample = i > 0 ? samples[i - 1] : m_lastDigitalSample;

                int currentSample = samples[i];

                if (GetRawBit(bit, previousSample, currentSample))
                {
                    spikes.Add(data.From + (i * sampleTimeStampFactor));
                }
            }
            // Storing the last sample lets the next call compare across the packet boundary.
            m_lastDigitalSample = samples[samples.Length - 1];

            return spikes;
        }

        /// <summary>
        /// True only when the bit is 0 in the previous sample and 1 in the current one. For bit 2
        /// (mask 4), previous 3 and current 7 give 4 &gt; 0, which is true. A null previous sample
        /// never counts as an edge.
        /// </summary>
        private bool GetRawBit(int bit, int? previousSample, int currentSample)
        {
            if (previousSample != null)
            {
                int mask = 1 << bit;
                if ((currentSample & mask) > (previousSample.Value & mask))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
