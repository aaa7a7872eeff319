/*
 * Sets up a device's realtime feedback hardware and the detection thresholds it uses.
 * Per-electrode spike detectors are allocated first and fill spikelogicchannels. ApplyRateMode
 * reads that array and fills ratelogicchannels, either directly or through rate counters and
 * detectors. ConfigureComplexLogicSetting then combines ratelogicchannels in trees of 5-input
 * AND/OR logic elements. The nextRateCounter and nextRateDetector fields are running allocation
 * indices shared by these steps, so each output channel and logic element gets a distinct number.
 * Threshold helpers fill per-array threshold dictionaries from manual values or from pre-recording
 * statistics, converting between ADC counts and physical units, and StaHelper runs a delegate on a
 * blocking STA thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AlnoTra.SysaLio.RealtimeFeedback;
using GalteLio;
using GalteLio.Numerics;
using NorneMex.Core.Streams;
using JaldeVia;
using Branelor.Tools;
using Branelor.DeviceTools;
using Branelor.Usb;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition
    {
        #region RealtimeFeedback
        internal partial class DacqRealtimeFeedback
        {
            #region Methods

            #region Rate Mode - SingleRates or GroupedRates

            /// <summary>
            /// Configures a new Rate Mode: SingleRates or GroupedRates
            /// </summary>
            private ResultTuple ApplyRateMode(DataSource branelorDataSource, bool singlespike,
                int n_spikelogicchannels, ushort[] ratelogicchannels, ushort[] spikelogicchannels, int dig,
                int sampleRate, ushort pulselength,
                ref int n_ratelogicchannels, ref int numRateDetectors, ref int numRateCounters)
            {
                // Declared as ushort but compared against an int count, so the loops cover 0 up to
                // n_spikelogicchannels - 1.
                ushort i; // loop index
                // Both counters start at 0 on each call, so they serve as the hardware unit index
                // passed to the device and as the count reported back through the ref parameters.
                ushort ratecounter = 0;
                ushort ratedetector = 0;

                // settings for single spike detection
                if (singlespike)
                {
                    // Single spike mode uses no rate hardware: the spike output channels are
                    // copied to the start of ratelogicchannels and become the rate inputs
                    // unchanged.
                    for (i = 0; i < n_spikelogicchannels; i++)
                    {
                        ratelogicchannels[i] = spikelogicchannels[i];
                    }
                    // This overwrites any count the caller passed in, unlike the rate branches
                    // below, which append after it.
                    n_ratelogicchannels = n_spikelogicchannels;
                    numRateCounters = ratecounter;
                    
                    // Both counts are reported as zero because nothing was allocated in this mode.
                    numRateDetectors = ratedetector;

                    return   ResultTuple.CreateOkTuple();
                }
                
                //-------------rates

                ushort inrs = (ushort)_settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.SpikeCount[dig];
                // Converts the window length into sample ticks; for example, 10000 Hz with a
                // window of 50 gives 10000 * 50 / 1000 = 500.
                uint time = (uint)((sampleRate * _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.TimeWindow) / 1000);

                // SingleRates gives every spike channel its own counter and detector, so each
                // spike channel yields one new rate logic channel.
                if (_settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.RateMode[dig] == EnRateMode.SingleRates)
                {
                    for (i = 0; i < n_spikelogicchannels; i++)
                    {
                        // Counter number ratecounter is fed by spike channel i and routed to
                        // detector number ratedetector, so counter and detector indices advance
                        // together in this branch.
                        if (!branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetRateCounter(ratecounter,
                                spikelogicchannels[i], ratedetector).IsOK())
                        {
                            // On failure the counts report only the units allocated before the
                            // failing call.
                            numRateCounters = ratecounter;
                            numRateDetectors = ratedetector;
                            return   ResultTuple.CreateFailTuple("Too many Rate Counters!");
                        }

                        // The detector drives output channel nextRateCounter, using the
                        // spike-count threshold inrs and the window in ticks for both time
                        // arguments; the fourth argument is 0 here and 1 in the grouped branch.
                        if (!branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetRateDetector(ratedetector,
                                nextRateCounter, pulselength, 0, inrs, time, time).IsOK())
                        {
                            // Here the counter for this channel has already been set but is not
                            // counted, because ratecounter is only incremented after both calls
                            // succeed.
                            numRateCounters = ratecounter;
                            numRateDetectors = ratedetector;
                            return   ResultTuple.CreateFailTuple("Too many Rate Detectors!");
                        }

                        ratecounter++;
                        ratedetector++;

                        // New rate channels are appended at index n_ratelogicchannels, so entries
                        // the caller already placed in the array are kept.
                        ratelogicchannels[n_ratelogicchannels] = nextRateCounter;
                        n_ratelogicchannels++;
                        // nextRateCounter is the shared output channel allocator, and incrementing
                        // it stops later detectors and logic elements from reusing this channel.
                        nextRateCounter++;
                    }
                }
                else
                {
                    // GroupedRates routes every counter to the same detector index, so for example
                    // 3 spike channels use 3 counters but only 1 detector and add a single rate
                    // logic channel.
                    for (i = 0; i < n_spikelogicchannels; i++)
                    {
                        if (!branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetRateCounter(ratecounter,
                                spikelogicchannels[i], ratedetector).IsOK())
                        {
                            numRateCounters = ratecounter;
                            numRateDetectors = ratedetector;
                            return   ResultTuple.CreateFailTuple("Too many Rate Counters!");
                        }

                        ratecounter++;
                    }

                    // The single grouped detector is configured after all its counters, and its
                    // output becomes one rate logic channel.
                    if (!branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetRateDetector(ratedetector, nextRateCounter,
                            pulselength, 1, inrs, time, time).IsOK())
                    {
                        numRateCounters = ratecounter;
                        numRateDetectors = ratedetector;
                        return   ResultTuple.CreateFailTuple("Too many Rate Detectors!");
                    }

                    ratedetector++;

                    ratelogicchannels[n_ratelogicchannels] = nextRateCounter;
                    n_ratelogicchannels++;
                    nextRateCounter++;
                }
                
                // On success the counts report the units allocated in this call only, not totals
                // across calls.
                numRateCounters = ratecounter;
                numRateDetectors = ratedetector;

                return   ResultTuple.CreateOkTuple();
            }

            #endregion

            #region FeedbackSetSpikeDetectorThreshold

            /// <summary>
            /// Calls the device control functions for all existent digital channels in the <see cref="DataAcquisitionSettings.RealtimeFeedbackSettings"/> and <see cref="DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings"/>
            /// </summary>
            /// <param name="branelorDataSource">The data source to invoke the device control functions from</param>
            /// <param name="dig">DigIndex - Index of Logic Configuration: 0,1,2,3</param>
            /// <param name="spikechannels">
            /// Existing and set digital channels.<br></br>
            /// Empty channels are marked with -1
            /// </param>
            /// <param name="singlespike">True if Single Spike detection is applied</param>
            /// <param name="pulselength">Digital output channel pulse length in DigitalPulseLength enum values</param>
            /// <param name="spikepulselength">Digital output channel pulse length (single spike detection)\nDigitalPulseLength enumm</param>
            /// <param name="spikelogicchannels">Next output channels <see cref="nextRateCounter"/></param>
            /// <param name="sampleRate">SampleRate to handle while calling the device control function</param>
            /// <returns>
            /// Item1: <see cref="ResultTuple"/><br></br>
            ///     Ok on Success<br></br>
            ///     Fail on an error occured during settings the device control function and contains an Error Message ( <see cref="string"/> )
            /// Item2:
            /// Tuple of the counters<br></br>
            ///     Item1: number of spike logic channels
            ///     Item2: number of spike detectors
            /// </returns>
            private Tuple<ResultTuple,ValueTuple<int, int>> CreateLogicAndFeedbackConfiguration(DataSource branelorDataSource, int dig, 
                int[] spikechannels, bool singlespike, ushort pulselength, ushort spikepulselength, 
                ushort[] spikelogicchannels, int totzeit, int sampleRate)
            {
                // counterRateCounter counts the entries written to spikelogicchannels, and
                // spikeDetectorCounter is both the next spike detector index and the count of
                // detectors created; both are returned in that order.
                int counterRateCounter = 0;
                int spikeDetectorCounter = 0;
                // result starts as OK and can only change to a failure, and the loop keeps going
                // afterwards, so later electrodes are still configured and counted.
                var result= ResultTuple.CreateOkTuple();
                // F-D, RealtimeFeedbackLogicSettings (configure RealTime Hardware)
                for (ushort new_hardware_electrode = 0; new_hardware_electrode < 261; new_hardware_electrode++)
                {
                     //  check if the hardwareID is configured for Feedback/Rate Detection
                    if (_settings.IsRtFeedbackHardwareIDPresentForDigitalChannel(dig,
                            new_hardware_electrode))
                    {
                        // get the array where the HW electrode belongs to
                        int arrayWhereTheHwId = _chosenStreamSettings.MeaLayout.GetArrayFromHardwareID(new_hardware_electrode);
                        // the DetectionParameters (threshold, and slopes) for that array/WPA
                        RealtimeFeedbackDetectionParameter RTFdetParam =
                            _settings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings
                                .RealtimeFeedbackDetectionParametersPerArray[arrayWhereTheHwId];
                        // select rising or falling
                        if (_settings.IsRtFeedbackDigitalChannelSelected(dig, new_hardware_electrode) &&
                            ((RTFdetParam.Slope == EnSlope.Falling &&
                              RTFdetParam.FallingThresholdValue.Keys.Contains(new_hardware_electrode)) ||
                             (RTFdetParam.Slope == EnSlope.Rising &&
                              RTFdetParam.RisingThresholdValue.Keys.Contains(new_hardware_electrode))))
                        {
                            
                            var streamsetting = _chosenStreamSettings.InfoStream;

                            // The electrode is recorded for this logic configuration both when a
                            // new detector is created and when an existing one is reused.
                            _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings
                                .AssociatedList[dig].Add(new_hardware_electrode);

                            // A value of -1 means this electrode has no detector output yet. Any
                            // other value is the channel assigned by an earlier call, and in that
                            // case the channel is only listed here, not configured again.
                            if (spikechannels[new_hardware_electrode] == -1)
                            {
                                int thresholdint;
                                short sign;
                                if (RTFdetParam.Slope == EnSlope.Falling)
                                {
                                    // The physical threshold is converted to ADC counts with the
                                    // electrode's calibration, and sign -1 marks a falling-edge
                                    // detector.
                                    thresholdint =
                                        AdcValueFromPhysicalUnit(
                                            (double) RTFdetParam.FallingThresholdValue[new_hardware_electrode],
                                            _viewModel.DaqDisplayViewModel.GainValues.CalibrationData[
                                                new_hardware_electrode]);
                                    sign = -1;
                                }
                                else if (RTFdetParam.Slope == EnSlope.Rising)
                                {
                                    thresholdint =
                                        AdcValueFromPhysicalUnit(
                                            (double) RTFdetParam.RisingThresholdValue[new_hardware_electrode],
                                            _viewModel.DaqDisplayViewModel.GainValues.CalibrationData[
                                                new_hardware_electrode]);
                                    sign = 1;
                                }
                                else
                                {
                                    thresholdint = 0;
                                    sign = 1;
                                }

                                #region error handler
                                // The detector writes to channel nextRateCounter. Its pulse length
                                // is pulselength in single spike mode and spikepulselength
                                // otherwise, and the same ADC threshold is passed for both
                                // threshold arguments.
                                if (!branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetSpikeDetectorThreshold(spikeDetectorCounter, new_hardware_electrode,
                                        nextRateCounter, singlespike ? pulselength : spikepulselength,
                                        totzeit, thresholdint, thresholdint, sign, sampleRate).IsOK())
                                {
                                     // Only the message is recorded here; the counters and channel
                                     // assignments below still advance for the failed detector.
                                     result= ResultTuple.CreateFailTuple("Too many Feedback detectors!");
                                }
                                #endregion error handler

                                spikeDetectorCounter++;
                                // Storing the new channel in spikechannels is what lets a later
                                // call for another logic configuration reuse this detector instead
                                // of allocating a second one.
                                spikechannels[new_hardware_electrode] = nextRateCounter;
                                spikelogicchannels[counterRateCounter] =
                                    (ushort) spikechannels[new_hardware_electrode];
                                counterRateCounter++;
                                nextRateCounter++;
                            }
                            else
                            {
                                spikelogicchannels[counterRateCounter] = (ushort)spikechannels[new_hardware_electrode];
                                counterRateCounter++;
                            }
                        }
                    }
                  }
                return Tuple.Create(result, (counterRateCounter, spikeDetectorCounter));
            }
            
            /// <summary>
            /// Only the device families tested below get IIR filters; for the USB-ME and MEA256
            /// families the method does nothing.
            /// </summary>
            private void ConfigureRealtimeFeedbackFilter( int sampleRate, DataSource branelorDataSource)
            {
                // For example, order 3 gives the band-pass order 3 and the low- and high-pass
                // filters (3 + 1) / 2 = 2, so the single filters use half the order, rounded up.
                int order = _settings.GetRtFeedbackFilterOrder();
                // Imperfect format for showing the filter parameters (low- and high-pass)

                    double high_pass_filter = _settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassCutoffFrequency / sampleRate;
                    double low_pass_filter = _settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassCutoffFrequency/ sampleRate;
                
                if (branelorDataSource.DeviceID.IsMea21Device()
                    || branelorDataSource.DeviceID.IsMea21_256Device()
                    || branelorDataSource.DeviceID.IsMe2100OrMea2100LpDevice()
                    || branelorDataSource.DeviceID.IsW2100Device())
                {
                    // All three filters are built whatever the switches are; the switches only
                    // choose which of them are installed.
                    ButterworthFilterBandPassNet bandPassFilter = new ButterworthFilterBandPassNet(order, order, sampleRate,
                        (double)_settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter.CentralFrequency,
                        (double)_settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter.Bandwidth);
                    ButterworthFilterLowPassNet lowPassFilter = new ButterworthFilterLowPassNet((order + 1) / 2, order, sampleRate, 
                        _settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassCutoffFrequency);
                    ButterworthFilterHighPassNet highPassFilter = new ButterworthFilterHighPassNet((order + 1) / 2, order, sampleRate, 
                        _settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassCutoffFrequency);

                    // Slots 24 through 27 are written with empty parameters before anything is
                    // installed, so any slot not filled below is left in that emptied state.
                    branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetIIRFilterParameter(24, 0, new double[0]);
                    branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetIIRFilterParameter(25, 0, new double[0]);
                    branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetIIRFilterParameter(26, 0, new double[0]);
                    branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetIIRFilterParameter(27, 0, new double[0]);

                    // The band-pass switch takes priority: when it is on, the low-pass and
                    // high-pass switches are ignored, and the band-pass uses slot 24.
                    if (_settings.IsRtFeedbackBandpassOn())
                    {
                        branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetCreateFilter(24, bandPassFilter);
                    }
                    else
                    {
                        // Low-pass goes to slot 24 and high-pass to slot 26, so both can be active
                        // at once.
                        if (_settings.IsRtFeedbackLowPassOn())
                        {
                            branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetCreateFilter(24, lowPassFilter);
                        }

                        if (_settings.IsRtFeedbackHighPassOn())
                        {
                            branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetCreateFilter(26, highPassFilter);
                        }
                    }
                }
                else if (branelorDataSource.DeviceID.IsUsbMe16Device()
                         || branelorDataSource.DeviceID.IsUsbMe32Device()
                         ||branelorDataSource.DeviceID.IsUsbMe64Device()
                         || branelorDataSource.DeviceID.IsUsbMe128Device()
                         || branelorDataSource.DeviceID.IsUsbMe256Device()
                         || branelorDataSource.DeviceID.IsMea256Device())
                {
                }
            }
        

            /// <summary>
            /// Configures the logic elements that combine the rate logic channels with AND or OR
            /// </summary>
            private DeviceResult ConfigureComplexLogicSetting(DataSource branelorDataSource, EnRateCombination andor,
                int n_logic_input, ushort[] ratelogicchannels, bool onduringcondition, ushort digout, out ushort trigger_in)
            {
                // trigger_in stays 0 unless the last level of logic ends in a single element that
                // writes to an internal channel.
                trigger_in = 0;
                int n_logic_output = 0;
                ushort j;
                // The 65-entry buffer holds up to 13 elements of 5 inputs each, and it collects
                // this level's outputs as inputs for the next level.
                ushort[] logicchannels = new ushort[65];

                for (j = 0; j < 65; j++) logicchannels[j] = 0;

                // This is the only input limit checked, matching the 13 elements the buffer above
                // can take.
                if (n_logic_input > 65)
                {
                    return   DeviceResult.CreateFailResult("Too many Channels selected!");
                }

                // This is a ceiling division giving the number of 5-input elements; for example,
                // 12 inputs need (12 + 4) / 5 = 3 elements.
                var c = (n_logic_input + 4) / 5;

                for (j = 0; j < c; j++)
                {
                    uint LogicLine = 0;
                    uint LogicMask = 31; // default value 31 for 5 possible inputs
                    // A last element with fewer than 5 inputs masks only the bits in use; for
                    // example, with 12 inputs, element j = 2 has 12 - 10 = 2 inputs and mask 3. An
                    // exact multiple of 5 keeps mask 31.
                    if ((n_logic_input - (j * 5)) < 5)
                    {
                        LogicMask = (1U << (n_logic_input - (j * 5))) - 1; // mask with the needed number of bits
                    }
                    // LogicLine is a 32-entry truth table indexed by the 5-bit input pattern k,
                    // and bit k set means the output is high for that pattern. For OR, any masked
                    // input being high is enough; with mask 3, k = 1, 2, 3, 5, 6, 7 and so on
                    // qualify.
                    if (andor == EnRateCombination.Or)
                    {
                        for (int k = 0; k < 32; k++)
                            if ((k & LogicMask) > 0) LogicLine |= (uint)1 << k;
                    }
                    else if (andor == EnRateCombination.And)
                    {
                        // For AND, all masked inputs must be high; with mask 3, only k = 3, 7, 11
                        // and so on qualify, and unmasked inputs do not matter.
                        for (int k = 0; k < 32; k++)
                            if ((k & LogicMask) == LogicMask) LogicLine |= (uint)1 << k;
                    }
                    else
                    {
                        return   DeviceResult.CreateFailResult("And/Or error!");
                    }

                    // Five entries are always read, so ratelogicchannels must hold at least 5 * c
                    // entries. The unused slots of a partial element are masked out of the truth
                    // table and do not affect its output.
                    ushort[] rl = new[]
                    {
                        ratelogicchannels[j * 5], ratelogicchannels[j * 5 + 1], ratelogicchannels[j * 5 + 2],
                        ratelogicchannels[j * 5 + 3], ratelogicchannels[j * 5 + 4]
                    };

                    DeviceResult result;
                    //1 logic element only
                    if (onduringcondition && c == 1)
                    {
                       result = branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetLogic(nextRateDetector, rl, digout, LogicLine);
                       nextRateDetector++;
                    }
                    else
                    {
                        // Simplify logic: Always output a trigger followed by LED
                        result = branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetLogic(nextRateDetector, rl, nextRateCounter, LogicLine);
                        nextRateDetector++;
                        // The element's output goes to a new internal channel, which is recorded
                        // as an input for the next level of combination.
                        logicchannels[n_logic_output] = nextRateCounter;
                        n_logic_output++;

                        if (c == 1) // there is only 1 logic
                        {
                            trigger_in = nextRateCounter;
                        }

                        nextRateCounter++;
                    }

                    // The result is checked after the indices are incremented, so a failed element
                    // still uses up a detector number and possibly a channel number.
                    if (!result.IsOK())
                    {
                        return   DeviceResult.CreateFailResult(result.Message + ": Too many Logic Elements!");
                    }
                }

                // The recursion passes the n_logic_output intermediate outputs as new inputs with
                // the same And/Or mode. The process repeats until one element remains, so
                // trigger_in is set only by the last level.
                if (c > 1)
                {
                    // For example, 65 inputs give 13 elements, then 3, then 1. The
                    // onduringcondition check applies again at each level, so only a final single
                    // element can drive digout.
                    return   ConfigureComplexLogicSetting(branelorDataSource, andor, n_logic_output, logicchannels,
                        onduringcondition, digout, out trigger_in);
                }

                return   DeviceResult.CreateOkResult();
            }

            // GUI for distributing a threshold across all electrodes
            public void SetManualThresholds(decimal risingThresholdValue, decimal fallingThresholdValue)
            {
                // Without chosen stream settings nothing changes and the GUI is not refreshed.
                if (_chosenStreamSettings != null)
                {
                    // Only hardware IDs of the currently selected array whose channel state is
                    // Selected receive the new thresholds.
                    var queryHardwareIdsPerArray = _chosenStreamSettings.MeaLayout.GetHardwareIDsForArray(_chosenStreamSettings.SelectedArrayIndex).Where(channel => _chosenStreamSettings.ChannelStateMap.ChannelIDs[channel] == ChannelStateMap.EnChannelState.Selected).ToList();
                    var detectionParametersPerArray = _settings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RealtimeFeedbackDetectionParametersPerArray[_chosenStreamSettings.SelectedArrayIndex];

                    foreach (var hardwareId in queryHardwareIdsPerArray)
                    {
                        // Only the dictionary for the active slope keeps an entry for each
                        // electrode, and the entry for the other slope is removed. If the slope is
                        // neither value, both entries are removed.
                        if (detectionParametersPerArray.Slope == EnSlope.Rising)
                        {
                            detectionParametersPerArray.RisingThresholdValue[hardwareId] = risingThresholdValue;
                        }
                        else if (detectionParametersPerArray.RisingThresholdValue.ContainsKey(hardwareId))
                        {
                            detectionParametersPerArray.RisingThresholdValue.Remove(hardwareId);
                        }

                        if (detectionParametersPerArray.Slope == EnSlope.Falling)
                        {
                            detectionParametersPerArray.FallingThresholdValue[hardwareId] = fallingThresholdValue;
                        }
                        else if (detectionParametersPerArray.FallingThresholdValue.ContainsKey(hardwareId))
                        {
                            detectionParametersPerArray.FallingThresholdValue.Remove(hardwareId);
                        }
                    }

                    // The GUI is refreshed once after all electrodes are updated.
                    _viewModel.RefreshFeedbackGui();
                }
            }

            /// <summary>
            /// Rising and falling thresholds are handled separately, and a dictionary for a slope
            /// is only changed when that slope's flag is set.
            /// </summary>
            public void CalculateDetectionThresholdsFromPreRecording(bool calculateRisingThresholds, bool calculateFallingThresholds, Dictionary<int, DescriptiveStatistics> statValEstimates)
            {
                List<int> queryHardwareIds;
                // The flag works once: when set, every selected channel in every array is
                // processed and the flag is cleared, so later calls handle only the selected
                // array.
                if (RemeasureStatisticalValuesforAllArrays)
                {
                    // if remeasure the statistical values for all arrays
                    // if the channelstatemap is null then the statValAsimates cannot be calculated and this function returns
                    if (_chosenStreamSettings.ChannelStateMap == null)
                        return;
                    // ChannelIDs is enumerated as key/value pairs here, taking the keys whose
                    // state is Selected.
                    queryHardwareIds = _chosenStreamSettings.ChannelStateMap.ChannelIDs.Where(enChannelState => enChannelState.Value == ChannelStateMap.EnChannelState.Selected).Select(enChannelState => enChannelState.Key).ToList();
                    RemeasureStatisticalValuesforAllArrays = false;
                }
                else
                {
                    // meaLayout may be null when stream is changed
                    if (_chosenStreamSettings.MeaLayout == null)
                        return;
                    queryHardwareIds = _chosenStreamSettings.MeaLayout.GetHardwareIDsForArray(_chosenStreamSettings.SelectedArrayIndex).Where(IsSelected).ToList();
                }

                foreach (var hardwareId in queryHardwareIds)
                {
                    // Each electrode uses the parameters of its own array, which can differ from
                    // the selected array when all arrays are processed.
                    var arrayWhereTheHwId =
                        _chosenStreamSettings.MeaLayout.GetArrayFromHardwareID(hardwareId);
                    var detectionParametersPerArray =
                        _settings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings
                            .RealtimeFeedbackDetectionParametersPerArray[arrayWhereTheHwId];
                    var streamsetting = _chosenStreamSettings.InfoStream;
                    if (calculateRisingThresholds)
                    {
                        if (detectionParametersPerArray.Slope == EnSlope.Rising)
                        {
                            // In manual mode an existing threshold is kept, and a default of 120
                            // is only filled in when the electrode has none.
                            if (detectionParametersPerArray.Detection == DetectionType.ManualThreshold)
                            {
                                if (!detectionParametersPerArray.RisingThresholdValue.ContainsKey(hardwareId))
                                {
                                    detectionParametersPerArray.RisingThresholdValue[hardwareId] = 120;
                                }
                            }
                            else if (detectionParametersPerArray.Detection == DetectionType.Threshold && statValEstimates.ContainsKey(hardwareId))
                            {
                                // The threshold is mean + factor * standard deviation in ADC
                                // counts, converted to physical units. For example, a mean of 0, a
                                // standard deviation of 10 and a factor of 5 give 50 counts before
                                // conversion. Electrodes without statistics keep their old value.
                                var value = statValEstimates[hardwareId].Mean + (double) detectionParametersPerArray.RisingStdDevFactor*statValEstimates[hardwareId].StandardDeviation;
                                detectionParametersPerArray.RisingThresholdValue[hardwareId] =
                                    (decimal)PhysicalUnitFromAdcValue(value, _viewModel.DaqDisplayViewModel.GainValues
                                        .CalibrationData[hardwareId]);
                            }
                        }
                        else if (detectionParametersPerArray.RisingThresholdValue.ContainsKey(hardwareId))
                        {
                            // When the slope is not rising, any rising entry is removed, so only
                            // the active slope's dictionary holds a value for the electrode.
                            detectionParametersPerArray.RisingThresholdValue.Remove(hardwareId);
                        }
                    }

                    if (calculateFallingThresholds)
                    {
                        if (detectionParametersPerArray.Slope == EnSlope.Falling)
                        {
                            if (detectionParametersPerArray.Detection == DetectionType.ManualThreshold)
                            {
                                if (!detectionParametersPerArray.FallingThresholdValue.ContainsKey(hardwareId))
                                {
                                    // The falling default is the negative of the rising default,
                                    // -120.
                                    detectionParametersPerArray.FallingThresholdValue[hardwareId] = -120;
                                }
                            }
                            else if (detectionParametersPerArray.Detection == DetectionType.Threshold && statValEstimates.ContainsKey(hardwareId))
                            {
                                // The falling factor is added in the same way as the rising one,
                                // so a threshold below the mean needs a negative
                                // FallingStdDevFactor.
                                var value = statValEstimates[hardwareId].Mean + (double) detectionParametersPerArray.FallingStdDevFactor * statValEstimates[hardwareId].StandardDeviation;
                                detectionParametersPerArray.FallingThresholdValue[hardwareId] = (decimal)PhysicalUnitFromAdcValue(value, _viewModel.DaqDisplayViewModel.GainValues.CalibrationData[hardwareId]);
                            }
                        }
                        else if (detectionParametersPerArray.FallingThresholdValue.ContainsKey(hardwareId))
                        {
                            detectionParametersPerArray.FallingThresholdValue.Remove(hardwareId);
                        }
                    }
                }

                _viewModel.RefreshFeedbackGui();
            }

            private double PhysicalUnitFromAdcValue(double value, ChannelCalibrationData calibrationData)
            {
                // The offset is subtracted only when Ge2100OffsetCorrection is true; null stream
                // settings count as false. For example, 1100 counts with offset 100 and factor 0.5
                // give (1100 - 100) * 0.5 = 500.
                return ((value) - (_chosenStreamSettings?.Ge2100OffsetCorrection == true ? calibrationData.Offset : 0)) *
                       calibrationData.ConversionFactor;
            }

            private int AdcValueFromPhysicalUnit(double value, ChannelCalibrationData calibrationData)
            {
                // This reverses PhysicalUnitFromAdcValue: 500 / 0.5 + 100 = 1100. The result is
                // rounded to the nearest integer, and Math.Round by default sends midpoints to the
                // even neighbour.
                return (int)Math.Round(((value) / calibrationData.ConversionFactor) + (_chosenStreamSettings?.Ge2100OffsetCorrection == true ? calibrationData.Offset : 0));
            }

            private bool IsSelected(int channel)
            {
                return _chosenStreamSettings.ChannelStateMap.ChannelIDs[channel] == ChannelStateMap.EnChannelState.Selected;
            }
                  
            #endregion
            #endregion 
        }
        #endregion

        /// <summary>
        /// Runs a delegate on a new single-threaded-apartment thread and blocks the caller until
        /// the delegate has returned.
        /// </summary>
        private static class StaHelper
        {
            public static void CalculateInNewThread(StaMethod method, List<double> ratios, bool finalRatio)
            {
                // The event is set only after the delegate returns, so waiting on it keeps the
                // caller from continuing before the ratios have been processed.
                ManualResetEvent reset = new ManualResetEvent(false);
                Thread t = new Thread(() =>
                {
                    method(ratios, finalRatio);
                    reset.Set();
                });
                // The apartment state has to be set before Start, because it cannot be changed
                // once the thread is running.
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                // The calling thread blocks here, so this call is synchronous even though the work
                // runs on another thread.
                reset.WaitOne();
            }
        }
    }
}
