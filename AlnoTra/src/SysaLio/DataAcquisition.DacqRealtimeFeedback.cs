/*
 * Writes the realtime feedback engine configuration of a connected device from the acquisition
 * settings. SetRealtimeFeedbackLogics picks a sample rate, converts millisecond settings to sample
 * counts, and sends zero detector, counter, trigger and logic counts to the device. For each
 * digital output channel it then calls CreateLogicAndFeedbackConfiguration and ApplyRateMode and,
 * when inputs were bound, ConfigureComplexLogicSetting. The counts gathered in that loop are
 * written back afterwards, followed by the bit mapping and the feedback mode for raw or filtered
 * data. _yCur, nextRateCounter and nextRateDetector are instance fields reset at the start of each
 * run.
 */
using System.Collections.Generic;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.Tools;
using AlnoTra.SysaLio.RealtimeFeedback;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        #region FeedBackHelper

        /// <summary>
        /// Handling of the configuration of the Realtime Feedback stuff
        /// </summary>
        internal partial class DacqRealtimeFeedback
        {
            #region variables

            private const int MaxNumberOfStimuli_MEA2100 = 65; // Like in the BranelorApi OversamplingRates limit the instances to a maximum of 64 output digital bits + 1 global bit

            /// <summary>
            /// Highest subunit index; the per-run arrays get one more slot, so they hold 261
            /// entries indexed 0 to 260.
            /// </summary>
            private const int MaxNumberOfFeedbackSubunits = 260;

            private readonly DataAcquisitionViewModel _viewModel;

            /// <summary>
            /// _yCur is the logic count reported with FeedbackSetNumberOfLogics; every run that
            /// gets past the threshold check resets _yCur to 0 and _yMax to 16.
            /// </summary>
            private ushort _yCur;
            private ushort _yMax;

            /// <summary>
            /// The next free rate counter and rate detector (logic) of the feedback engine while
            /// a configuration is written.
            /// </summary>
            private ushort nextRateCounter;
            private ushort nextRateDetector;
            /// <summary>
            /// Only used to read the sample rate when the device is a W2100.
            /// </summary>
            private readonly SampledDataStreamSettings _chosenStreamSettings;
            /// <summary>
            /// Source of all realtime feedback thresholds and logic settings; each run replaces the
            /// per-channel AssociatedList entries in it.
            /// </summary>
            private readonly DataAcquisitionSettings _settings;

            private bool _remeasureStatisticalValuesforAllArrays;
            public bool RemeasureStatisticalValuesforAllArrays { get => _remeasureStatisticalValuesforAllArrays; set => _remeasureStatisticalValuesforAllArrays = value; }

            /// <summary>
            /// Constructor for the DacqRealtimeFeedback
            /// </summary>
            /// <param name="dataAcquisitionViewModel"></param>
            /// <param name="dataAcquisitionSettings"></param>
            /// <param name="electrodeRawDataStreamSettings"></param>
            public DacqRealtimeFeedback(DataAcquisitionViewModel dataAcquisitionViewModel, DataAcquisitionSettings dataAcquisitionSettings, SampledDataStreamSettings electrodeRawDataStreamSettings)
            {
                // Stores references only; nothing is checked or sent to the device until
                // SetRealtimeFeedbackLogics runs.
                _viewModel = dataAcquisitionViewModel;
                _settings = dataAcquisitionSettings;
                _chosenStreamSettings = electrodeRawDataStreamSettings;
            }
            #endregion

            /// <summary>
            /// Returns OK without touching the device when feedback isn't available or the
            /// acquisition isn't connected. A failing per-channel step returns at once, before the
            /// collected counts, the mapping and the final feedback mode are written.
            /// </summary>
            public ResultTuple SetRealtimeFeedbackLogics(DataSource branelorDataSource)
            {
                if (!branelorDataSource.DeviceID.IsRealtimeFeedbackAvailable())
                {
                    return ResultTuple.CreateOkTuple();
                }

                if (!_viewModel.IsDataAcquisitionConnected)
                {
                    return ResultTuple.CreateOkTuple();
                }


                // Data rates for Feedback Engine timing
                int experimentSampleRateInHz;
                // Every branch except W2100 uses 50000 Hz; the W2100 takes the rate of the chosen
                // electrode raw data stream, truncated to int.
                if (branelorDataSource.DeviceID.IsMea21Device())
                {
                    experimentSampleRateInHz = 50000;
                }
                else if (branelorDataSource.DeviceID.IsMea21_256Device() || branelorDataSource.DeviceID.IsMe2100OrMea2100LpDevice())
                {
                    experimentSampleRateInHz = 50000;
                }
                else if (branelorDataSource.DeviceID.IsW2100Device())
                {
                    experimentSampleRateInHz = (int)_chosenStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                }
                else
                {
                    experimentSampleRateInHz = 50000;
                }

                // Deadtime is scaled by rate/1000, so it is taken as milliseconds: 2 at 50000 Hz
                // gives 50000*2/1000 = 100 samples. The multiplication runs first, so the fraction
                // is dropped only by the final integer division.
                int deadtimeSamples = (experimentSampleRateInHz * _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.Deadtime / 1000);

                // Samples per millisecond, e.g. 50 at 50000 Hz; handed to both per-channel
                // helpers.
                ushort update = (ushort)(experimentSampleRateInHz / 1000);


                uint combinationOfOutputGlobalChannels = 0;
                // Feedback mode 0 with empty output masks is written first, so any return after
                // this point that doesn't reach the final mode write leaves the device in this
                // state.
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetFeedback(0, 0, 0);

                ConfigureRealtimeFeedbackFilter(experimentSampleRateInHz, branelorDataSource);

                // With no thresholds configured the method stops after the filter setup, before
                // any counts are reset on the device.
                if (!_settings.HasAnyRtFeedbackThresholds())
                {
                    return ResultTuple.CreateOkTuple();
                }

                int numberOfSpikeDetectors = 0;
                int numberOfRateDetectors = 0;
                int numberOfRateCounters = 0;
                ushort numberOfTriggers = 0;
                // The counts start at zero and are sent before any per-channel configuration is
                // built; the real totals are written after the loop.
                _yCur = 0;
                _yMax = 16;
                nextRateCounter = 0;
                nextRateDetector = 0;
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfSpikeDetectors(numberOfSpikeDetectors);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfRateDetectors(numberOfRateDetectors);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfRateCounter(numberOfRateCounters);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfTriggers(numberOfTriggers);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfLogics(_yCur);

                // Event duration in samples, e.g. 10 ms at 50000 Hz gives 500. The ushort cast
                // keeps only 16 bits, so from 1311 ms at 50000 Hz (65550 samples) the value wraps.
                ushort eventDuration = (ushort)(experimentSampleRateInHz * _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.EventDuration / 1000);

                // Created once outside the loop and filled with -1, so the same array, with any
                // changes made for earlier channels, is passed to every channel's call.
                int[] subunits = new int[MaxNumberOfFeedbackSubunits + 1];
                for (int i = 0; i < MaxNumberOfFeedbackSubunits + 1; i++) subunits[i] = -1;


                for (int currentDigOutChannel = 0; currentDigOutChannel < _settings.GetNumberOfRtFeedbackDigitalChannels(); currentDigOutChannel++)
                {
                    // This channel's associated list is replaced by an empty list on every run.
                    _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.AssociatedList[currentDigOutChannel] = new List<int>();
                    // A SpikeCount of exactly 1 selects spike detection for this output; any other
                    // value doesn't.
                    bool digOutSpikeDetection = _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.SpikeCount[currentDigOutChannel] == 1;
                    ushort outputDigitalChannel = (ushort)(_settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.DigOut[currentDigOutChannel]);
                    bool logicIsNegative = true;
                    // A new array for each channel, passed first to
                    // CreateLogicAndFeedbackConfiguration and then to ApplyRateMode.
                    ushort[] channels = new ushort[MaxNumberOfFeedbackSubunits + 1];


                    // Device: Stimulator Instances: Get Device, detection threshold and deadtime. Returns the number of stimulators.
                    var subunitResult = CreateLogicAndFeedbackConfiguration(branelorDataSource, currentDigOutChannel, subunits, digOutSpikeDetection, eventDuration, update, channels, deadtimeSamples, experimentSampleRateInHz);
                    if (!subunitResult.Item1.IsOK())
                    {
                        return subunitResult.Item1;
                    }
                    int numberOfDevices = subunitResult.Item2.Item1;
                    // The spike detector count is replaced rather than added to, so the value
                    // written after the loop is the one returned for the last output channel.
                    numberOfSpikeDetectors = subunitResult.Item2.Item2;

                    // Digital channels: Create new Rate... feedback detectors, binding to the yDur, spike detector and yCnt.
                    ushort[] yDur = new ushort[MaxNumberOfFeedbackSubunits + 1];
                    int numberOfDigiInputChannels = 0;
                    for (int y = 0; y < MaxNumberOfFeedbackSubunits + 1; y++)
                    {
                        yDur[y] = 0;
                    }

                    // The rate detector and counter totals are passed by ref and carry over
                    // between output channels, while numberOfDigiInputChannels starts at 0 for
                    // each channel.
                    var yCntResult = ApplyRateMode(branelorDataSource, digOutSpikeDetection, numberOfDevices, yDur, channels, currentDigOutChannel, experimentSampleRateInHz, eventDuration, ref numberOfDigiInputChannels, ref numberOfRateDetectors, ref numberOfRateCounters);

                    if (!yCntResult.IsOK())
                    {
                        return yCntResult;
                    }

                    // In any case: global will be bind
                    bool globalStimulus = false;
                    ushort rtfThresholdStartState = 0;
                    // When no digital inputs were bound for this output, no combination logic is
                    // built and its bit stays out of the output mask.
                    if (numberOfDigiInputChannels == 0)
                    {
                        globalStimulus = true;
                    }
                    else
                    {
                        // will return a combination mode described in the CreateLogic if after summing all numberOfDigiInputChannels combinations are available.
                        DeviceResult applyRateCombinationResult = ConfigureComplexLogicSetting(branelorDataSource, _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.RateCombination[currentDigOutChannel],
                                                                                       numberOfDigiInputChannels, yDur, logicIsNegative, outputDigitalChannel, out rtfThresholdStartState);
                        // The channel's RateCombination setting decides how the bound inputs are
                        // combined; rtfThresholdStartState comes back from that call for the
                        // trigger setup below.
                        if (!applyRateCombinationResult.IsOK())
                        {
                            return ResultTuple.CreateFailTuple(applyRateCombinationResult.Message);
                        }
                    }

                    if (!globalStimulus)
                    {
                        if (!logicIsNegative)
                        {
                            if (!branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetTrigger(numberOfTriggers, rtfThresholdStartState, outputDigitalChannel, eventDuration, eventDuration).IsOK())
                            {
                                return ResultTuple.CreateFailTuple("Too many Trigger Detectors!");
                            }

                            numberOfTriggers++;
                        }
                        // Sets this output's bit, e.g. outputs 0 and 3 give 0b1001 = 9; only bits
                        // 0 to 15 survive the ushort casts in the final FeedbackSetFeedback call.
                        combinationOfOutputGlobalChannels |= 0x1U << outputDigitalChannel;
                    }
                }

                // _yCur holds whatever value the per-channel calls left in the field; with the
                // totals it replaces the zero counts sent before the loop.
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfLogics(_yCur);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfTriggers(numberOfTriggers);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfRateCounter(numberOfRateCounters);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfRateDetectors(numberOfRateDetectors);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfSpikeDetectors(numberOfSpikeDetectors);

                var result = ResultTuple.CreateOkTuple();

                // Set Mapping of digital output Bits to Digital ADC InputChannels
                for (ushort i = 0; i < 16; i++)
                {
                    // Maps each of the 16 digital output bits to the same index; result is
                    // reassigned on each pass, so only the outcome for bit 15 is carried on.
                    DeviceResult mappingResult = branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetDigitalMapping(i, i, i);
                    if (mappingResult.IsOK())
                    {
                        result = ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        result = ResultTuple.CreateFailTuple(mappingResult.Message);
                    }
                }

                // Mode 1 is sent for raw data and 2 for filtered data, with the collected mask
                // passed as both masks, and its outcome replaces the mapping result. Any other
                // recording type sends no mode, so mode 0 from the start stays and the mapping
                // result is returned.
                if (_settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType == RecordingType.RecordRawData)
                {
                    DeviceResult digitalMappingRawFeedbackResult = branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetFeedback(1, (ushort)combinationOfOutputGlobalChannels, (ushort)combinationOfOutputGlobalChannels);
                    if (digitalMappingRawFeedbackResult.IsOK())
                    {
                        result = ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        result = ResultTuple.CreateFailTuple(digitalMappingRawFeedbackResult.Message);
                    }
                }
                else if (_settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType == RecordingType.RecordFilteredData)
                {
                    DeviceResult digitalMappingFeedbackResult = branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetFeedback(2, (ushort)combinationOfOutputGlobalChannels, (ushort)combinationOfOutputGlobalChannels);
                    if (digitalMappingFeedbackResult.IsOK())
                    {
                        result = ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        result = ResultTuple.CreateFailTuple(digitalMappingFeedbackResult.Message);
                    }
                }

                return result;
            }
        }

        #endregion
    }
}
