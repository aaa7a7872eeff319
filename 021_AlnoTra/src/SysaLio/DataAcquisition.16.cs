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
        #region DigOutHelpers
        // This helper class ensures that we have the simplest selection for the multi mode stack properties section when we only can acces a dynamic list.
        private partial class DacqDigOutHelper
        {
            /// <summary>
            /// routine for setting a bit from DigOut2 to DigOut4 to the specific logger or stimulator instance. Constants are suited for one DataAcquisition, stimulator and stimulator MEA2100.
            /// </summary>
            /// <param name="bitInfo"></param>
            /// <returns></returns>
            private DeviceResult SetBitToStimulator(BitInfo bitInfo)
            {
                // MEA2100 and MEA2100-Lite amplifiers share this table. VirtualVirtualDevice
                // values 0 and 1 select the stimulator 02 and 05 sources, and values 2 and 3
                // select the MEA2100 sources 42 and 43. Any other value, or a DigOut outside 2 to
                // 4, falls back to DigOutMEA2100_42_DigOut15.
                if (abl.IsMea21Device() || abl.IsMea21LiteDevice())
                {
                    // mea 2100 amplifier
                    EnMea2100DigitalSource digitalSource = EnMea2100DigitalSource.DigOutMEA2100_42_DigOut15;

                    #region evaluate Digitalout Instrument and VirtualVirtualDevice
                    // These if blocks are independent rather than else-if, but
                    // VirtualVirtualDevice can match only one of them. An unmatched DigOut keeps
                    // the default set above.
                    if (bitInfo.VirtualVirtualDevice == 0)
                    {
                        switch (bitInfo.DigitalOutInstrument)
                        {
                            case EnDigitalOutInstrument.DigOut2:
                                digitalSource = EnMea2100DigitalSource.DigOutStimulator02_DigOut02;
                                break;
                            case EnDigitalOutInstrument.DigOut3:
                                digitalSource = EnMea2100DigitalSource.DigOutStimulator02_DigOut03;
                                break;
                            case EnDigitalOutInstrument.DigOut4:
                                digitalSource = EnMea2100DigitalSource.DigOutStimulator02_DigOut04;
                                break;
                        }
                    }

                    if (bitInfo.VirtualVirtualDevice == 1)
                    {
                        switch (bitInfo.DigitalOutInstrument)
                        {
                            case EnDigitalOutInstrument.DigOut2:
                                digitalSource = EnMea2100DigitalSource.DigOutStimulator05_DigOut02;
                                break;
                            case EnDigitalOutInstrument.DigOut3:
                                digitalSource = EnMea2100DigitalSource.DigOutStimulator05_DigOut03;
                                break;
                            case EnDigitalOutInstrument.DigOut4:
                                digitalSource = EnMea2100DigitalSource.DigOutStimulator05_DigOut04;
                                break;
                        }
                    }

                    if (bitInfo.VirtualVirtualDevice == 2)
                    {
                        switch (bitInfo.DigitalOutInstrument)
                        {
                            case EnDigitalOutInstrument.DigOut2:
                                digitalSource = EnMea2100DigitalSource.DigOutMEA2100_42_DigOut02;
                                break;
                            case EnDigitalOutInstrument.DigOut3:
                                digitalSource = EnMea2100DigitalSource.DigOutMEA2100_42_DigOut03;
                                break;
                            case EnDigitalOutInstrument.DigOut4:
                                digitalSource = EnMea2100DigitalSource.DigOutMEA2100_42_DigOut04;
                                break;
                        }
                    }

                    if (bitInfo.VirtualVirtualDevice == 3)
                    {
                        switch (bitInfo.DigitalOutInstrument)
                        {
                            case EnDigitalOutInstrument.DigOut2:
                                digitalSource = EnMea2100DigitalSource.DigOutMEA2100_43_DigOut02;
                                break;
                            case EnDigitalOutInstrument.DigOut3:
                                digitalSource = EnMea2100DigitalSource.DigOutMEA2100_43_DigOut03;
                                break;
                            case EnDigitalOutInstrument.DigOut4:
                                digitalSource = EnMea2100DigitalSource.DigOutMEA2100_43_DigOut04;
                                break;
                        }
                    }
                    #endregion
                    // The bit index is cast to uint, and the stimulator sideband bit is passed
                    // along as the sync channel.
                    return abm.DataSourceDigitalOut.SetMea2100DigitalOutSource((uint)bitInfo.Bit, digitalSource, StimulatorMEA2100.SideBandBitForSyncChannel);
                }
                else if (abl.IsMea21_256Device())
                {
                    // Mea2100-256 amplifier
                    EnMea2100_256_DigitalSource digitalSource = EnMea2100_256_DigitalSource.DigOutMEA2100_256_42_DigOut15;

                    #region evaluate Digitalout Instrument and VirtualVirtualDevice
                    if (bitInfo.VirtualVirtualDevice == 0)
                    {
                        switch (bitInfo.DigitalOutInstrument)
                        {
                            case EnDigitalOutInstrument.DigOut2:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut02;
                                break;
                            case EnDigitalOutInstrument.DigOut3:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut03;
                                break;
                            case EnDigitalOutInstrument.DigOut4:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut04;
                                break;
                            case EnDigitalOutInstrument.DigOut5:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut05;
                                break;
                            case EnDigitalOutInstrument.DigOut6:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut06;
                                break;
                            case EnDigitalOutInstrument.DigOut7:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut07;
                                break;
                            case EnDigitalOutInstrument.DigOut8:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut08;
                                break;
                            case EnDigitalOutInstrument.DigOut9:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut09;
                                break;
                            case EnDigitalOutInstrument.DigOut10:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut10;
                                break;
                            case EnDigitalOutInstrument.DigOut11:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut11;
                                break;
                            case EnDigitalOutInstrument.DigOut12:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut12;
                                break;
                            case EnDigitalOutInstrument.DigOut13:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut13;
                                break;
                            case EnDigitalOutInstrument.DigOut14:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut14;
                                break;
                            case EnDigitalOutInstrument.DigOut15:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut15;
                                break;
                            case EnDigitalOutInstrument.DigOut16:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut16;
                                break;
                            case EnDigitalOutInstrument.DigOut17:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut17;
                                break;
                            case EnDigitalOutInstrument.DigOut18:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut18;
                                break;
                            case EnDigitalOutInstrument.DigOut19:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator02_DigOut19;
                                break;
                            default:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutMEA2100_256_42_DigOut15;
                                break;
                        }
                    }

                    if (bitInfo.VirtualVirtualDevice == 1)
                    {
                        switch (bitInfo.DigitalOutInstrument)
                        {
                            case EnDigitalOutInstrument.DigOut2:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut02;
                                break;
                            case EnDigitalOutInstrument.DigOut3:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut03;
                                break;
                            case EnDigitalOutInstrument.DigOut4:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut04;
                                break;
                            case EnDigitalOutInstrument.DigOut5:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut05;
                                break;
                            case EnDigitalOutInstrument.DigOut6:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut06;
                                break;
                            case EnDigitalOutInstrument.DigOut7:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut07;
                                break;
                            case EnDigitalOutInstrument.DigOut8:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut08;
                                break;
                            case EnDigitalOutInstrument.DigOut9:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut09;
                                break;
                            case EnDigitalOutInstrument.DigOut10:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut10;
                                break;
                            case EnDigitalOutInstrument.DigOut11:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut11;
                                break;
                            case EnDigitalOutInstrument.DigOut12:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut12;
                                break;
                            case EnDigitalOutInstrument.DigOut13:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut13;
                                break;
                            case EnDigitalOutInstrument.DigOut14:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut14;
                                break;
                            case EnDigitalOutInstrument.DigOut15:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut15;
                                break;
                            case EnDigitalOutInstrument.DigOut16:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut16;
                                break;
                            case EnDigitalOutInstrument.DigOut17:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut17;
                                break;
                            case EnDigitalOutInstrument.DigOut18:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut18;
                                break;
                            case EnDigitalOutInstrument.DigOut19:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutStimulator05_DigOut19;
                                break;
                        }
                    }
                    #endregion
                    return abm.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource((uint)bitInfo.Bit, digitalSource, StimulatorMEA2100.SideBandBitForSyncChannel);
                }
                else if (abl.IsScuDevice())
                {
                    // SCU logger
                    EnME2100DigitalSource digitalSource = EnME2100DigitalSource.DigOutME2100_42_DigOut15;

                    // In SCU multi-instance mode, instances 0 to 3 use the stimulator 02 sources
                    // and instances 4 to 7 use the stimulator 05 sources. For DigOut2 and DigOut3
                    // the enum is offset by 2 per instance within its group; for example, instance
                    // 6 with DigOut3 gives Stimulator05_DigOut3 + 4. This only works if those enum
                    // members are laid out at that spacing. DigOut10 to DigOut13 ignore the
                    // instance within the group.
                    if (abl.IsScuMultiInstance())
                    {
                        // Integer division by 4 splits the instances into a lower group (0 to 3)
                        // and an upper group.
                        bool isLower = (bitInfo.VirtualVirtualDevice / 4) == 0;
                        switch (bitInfo.DigitalOutInstrument)
                        {
                            case EnDigitalOutInstrument.DigOut2:
                                digitalSource = isLower ? EnME2100DigitalSource.DigOutStimulator02_DigOut2 + 2 * (bitInfo.VirtualVirtualDevice % 4) : EnME2100DigitalSource.DigOutStimulator05_DigOut2 + 2 * (bitInfo.VirtualVirtualDevice % 4);
                                break;
                            case EnDigitalOutInstrument.DigOut3:
                                digitalSource = isLower ? EnME2100DigitalSource.DigOutStimulator02_DigOut3 + 2 * (bitInfo.VirtualVirtualDevice % 4) : EnME2100DigitalSource.DigOutStimulator05_DigOut3 + 2 * (bitInfo.VirtualVirtualDevice % 4);
                                break;
                            case EnDigitalOutInstrument.DigOut10:
                                digitalSource = isLower ? EnME2100DigitalSource.DigOutStimulator02_DigOut10 : EnME2100DigitalSource.DigOutStimulator05_DigOut10;
                                break;
                            case EnDigitalOutInstrument.DigOut11:
                                digitalSource = isLower ? EnME2100DigitalSource.DigOutStimulator02_DigOut11 : EnME2100DigitalSource.DigOutStimulator05_DigOut11;
                                break;
                            case EnDigitalOutInstrument.DigOut12:
                                digitalSource = isLower ? EnME2100DigitalSource.DigOutStimulator02_DigOut12 : EnME2100DigitalSource.DigOutStimulator05_DigOut12;
                                break;
                            case EnDigitalOutInstrument.DigOut13:
                                digitalSource = isLower ? EnME2100DigitalSource.DigOutStimulator02_DigOut13 : EnME2100DigitalSource.DigOutStimulator05_DigOut13;
                                break;
                        }
                    }
                    else
                    {
                        // for compatibility we keep BranelorApi behavior
                        if (bitInfo.VirtualVirtualDevice == 0)
                        {
                            switch (bitInfo.DigitalOutInstrument)
                            {
                                case EnDigitalOutInstrument.DigOut2:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut2;
                                    break;
                                case EnDigitalOutInstrument.DigOut3:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut3;
                                    break;
                                case EnDigitalOutInstrument.DigOut4:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut4;
                                    break;
                                case EnDigitalOutInstrument.DigOut5:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut5;
                                    break;
                                case EnDigitalOutInstrument.DigOut6:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut6;
                                    break;
                                case EnDigitalOutInstrument.DigOut7:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut7;
                                    break;
                                case EnDigitalOutInstrument.DigOut8:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut8;
                                    break;
                                case EnDigitalOutInstrument.DigOut9:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut9;
                                    break;
                                case EnDigitalOutInstrument.DigOut10:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut10;
                                    break;
                                case EnDigitalOutInstrument.DigOut11:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut11;
                                    break;
                                case EnDigitalOutInstrument.DigOut12:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut12;
                                    break;
                                case EnDigitalOutInstrument.DigOut13:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut13;
                                    break;
                            }
                        }
                        if (bitInfo.VirtualVirtualDevice == 1)
                        {
                            switch (bitInfo.DigitalOutInstrument)
                            {
                                case EnDigitalOutInstrument.DigOut2:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut2;
                                    break;
                                case EnDigitalOutInstrument.DigOut3:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut3;
                                    break;
                                case EnDigitalOutInstrument.DigOut4:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut4;
                                    break;
                                case EnDigitalOutInstrument.DigOut5:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut5;
                                    break;
                                case EnDigitalOutInstrument.DigOut6:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut6;
                                    break;
                                case EnDigitalOutInstrument.DigOut7:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut7;
                                    break;
                                case EnDigitalOutInstrument.DigOut8:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut8;
                                    break;
                                case EnDigitalOutInstrument.DigOut9:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut9;
                                    break;
                                case EnDigitalOutInstrument.DigOut10:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut10;
                                    break;
                                case EnDigitalOutInstrument.DigOut11:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut11;
                                    break;
                                case EnDigitalOutInstrument.DigOut12:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut12;
                                    break;
                                case EnDigitalOutInstrument.DigOut13:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator05_DigOut13;
                                    break;
                            }
                        }
                    }
                    // On SCU, any combination not handled above keeps the ME2100_42_DigOut15
                    // default.
                    return abm.DataSourceDigitalOut.SetMe2100DigitalOutSource((uint)bitInfo.Bit, digitalSource, StimulatorMEA2100.SideBandBitForSyncChannel);
                }

                // Device families that are not handled above return a failure result instead of
                // throwing.
                return DeviceResult.CreateFailResult("SetBitToStimulator doesn't support this device.");
            }

            /// <summary>
            /// routine for setting a bit from Videosync bus to the specific logger or stimulator instance
            /// </summary>
            /// <param name="bitInfo"></param>
            /// <returns></returns>
            private DeviceResult SetBitToVideoSync(BitInfo bitInfo)
            {
                // Video sync routing is supported only on W2100. There the instance number is
                // passed straight through as the video source.
                if (abl.IsW2100Device())
                {
                    return abm.AssignVideoDigOut((uint)bitInfo.Bit, bitInfo.VirtualVirtualDevice);
                }

                return DeviceResult.CreateFailResult("SetBitToVideoSync doesn't support this device.");
            }

            /// <summary>
            /// help routine for setting a bit from Realtime Feedback output to the specific logger or stimulator instance
            /// </summary>
            /// <param name="bitInfo"></param>
            /// <returns></returns>
            private DeviceResult SetBitToRealtimeFeedback(BitInfo bitInfo)
            {
                // Realtime feedback output always comes from stimulator 02's internal RTF source,
                // with sideband 0. MEA2100-Lite is not listed here, so it falls through to the
                // failure result.
                if (abl.IsMea21Device())
                {
                    return abm.DataSourceDigitalOut.SetMea2100DigitalOutSource((uint)bitInfo.Bit, EnMea2100DigitalSource.DigOutStimulator02_InternalRTF, 0);
                    
                }
                else if (abl.IsMea21_256Device())
                {
                    return abm.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource((uint)bitInfo.Bit, EnMea2100_256_DigitalSource.DigOutStimulator02_InternalRTF, 0);
                }
                else if (abl.IsScuDevice())
                {
                    return abm.DataSourceDigitalOut.SetMe2100DigitalOutSource((uint)bitInfo.Bit, EnME2100DigitalSource.DigOutStimulator02_InternalRTF, 0);
                    
                }
                else if (abl.IsW2100Device())
                {
                    return abm.DataSourceDigitalOut.SetW2100DigitalOutSource((uint)bitInfo.Bit, EnW2100DigitalSource.DigOutStimulator02_InternalRTF, 0);
                    
                }

                return DeviceResult.CreateFailResult("SetBitToRealtimeFeedback doesn't support this device.");
            }
        }

        #endregion

        #region FeedBackHelper

        /// <summary>
        /// Handling of the configuration of the Realtime Feedback stuff
        /// </summary>
        internal partial class DacqRealtimeFeedback
        {
            #region variables

            /// <summary>
            /// Caps the stimulus instances at 64 digital output bits plus one global bit, 65 in
            /// all.
            /// </summary>
            private const int MaxNumberOfStimuli_MEA2100 = 65; // Like in the BranelorApi OversamplingRates limit the instances to a maximum of 64 output digital bits + 1 global bit

            /// <summary>
            /// This is the upper bound for the subunit, channel and yDur arrays. Each of them is
            /// allocated with one extra slot.
            /// </summary>
            private const int MaxNumberOfFeedbackSubunits = 260;

            private readonly DataAcquisitionViewModel _viewModel;

            private ushort _yCur;
            private ushort _yMax;
            private readonly SampledDataStreamSettings _chosenStreamSettings;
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
                _viewModel = dataAcquisitionViewModel;
                _settings = dataAcquisitionSettings;
                _chosenStreamSettings = electrodeRawDataStreamSettings;
            }
            #endregion

            public ResultTuple SetRealtimeFeedbackLogics(DataSource branelorDataSource)
            {
                // If the device has no realtime feedback, or acquisition is not connected, the
                // method returns OK without touching the engine. Callers therefore cannot tell a
                // skipped configuration from a successful one.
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
                // Every device family except W2100 runs the feedback engine at a fixed 50000 Hz.
                // W2100 takes its rate from the chosen electrode raw-data stream instead.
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

                // Deadtime is given in milliseconds and converted to samples. For example, at
                // 50000 Hz a deadtime of 2 ms gives 50000 * 2 / 1000 = 100 samples. The
                // multiplication happens first, so integer division only drops the remainder at
                // the end.
                int deadtimeSamples = (experimentSampleRateInHz * _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.Deadtime / 1000);

                // Gives the number of samples per millisecond. At 50000 Hz that is 50. A rate
                // below 1000 Hz would give 0.
                ushort update = (ushort)(experimentSampleRateInHz / 1000);


                uint combinationOfOutputGlobalChannels = 0;
                // Feedback output is switched off with mode 0 and empty masks before the engine is
                // reconfigured. It is only switched on again at the end, once for raw-data or
                // combined-label recording; for any other recording type it stays off.
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetFeedback(0, 0, 0);

                SetFeedbackEngineControlAndRate(experimentSampleRateInHz, branelorDataSource);

                // The method stops here if no thresholds are configured. In that case feedback
                // stays disabled, with mode 0, but the engine control and rate have already been
                // set.
                if (!_settings.HasAnyRtFeedbackThresholds())
                {
                    return ResultTuple.CreateOkTuple();
                }

                int numberOfSpikeDetectors = 0;
                int numberOfRateDetectors = 0;
                int numberOfRateCounters = 0;
                ushort numberOfTriggers = 0;
                // _yCur counts the logic units created for all channels. CreateYChnt and
                // ApplyRateCombination advance it, and its final value is written as the number of
                // logics. _yMax starts at 16.
                _yCur = 0;
                _yMax = 16;
                // All unit counts and the logic count are set to zero before any detector,
                // counter, trigger or logic is created. Units defined in a previous configuration
                // stay inactive until the final counts are written after the loop.
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfSpikeDetectors(numberOfSpikeDetectors);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfRateDetectors(numberOfRateDetectors);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfRateCounter(numberOfRateCounters);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfTriggers(numberOfTriggers);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfLogics(_yCur);

                // EventDuration in milliseconds is converted to samples in the same way as the
                // deadtime. The result is cut to ushort, so anything above 65535 samples wraps. At
                // 50000 Hz, 1310 ms would already be too much.
                ushort eventDuration = (ushort)(experimentSampleRateInHz * _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.EventDuration / 1000);

                // There is one slot per feedback subunit plus one, and every slot starts at -1.
                // The same array is passed to GetnAssignAllStimulatorDevices for every output
                // channel in the loop below, so assignments made for one channel are still there
                // when the next channel is handled.
                int[] subunits = new int[MaxNumberOfFeedbackSubunits + 1];
                for (int i = 0; i < MaxNumberOfFeedbackSubunits + 1; i++) subunits[i] = -1;


                for (int currentDigOutChannel = 0; currentDigOutChannel < _settings.GetNumberOfRtFeedbackDigitalChannels(); currentDigOutChannel++)
                {
                    // The associated list for this output channel is replaced on every call, so
                    // entries from an earlier configuration are discarded.
                    _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.AssociatedList[currentDigOutChannel] = new List<int>();
                    bool digOutSpikeDetection = _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.SpikeCount[currentDigOutChannel] == 1;
                    ushort outputDigitalChannel = (ushort)(_settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.DigOut[currentDigOutChannel]);
                    // logicIsNegative is always true as written, so the trigger branch below is
                    // never entered and numberOfTriggers stays 0.
                    bool logicIsNegative = true;
                    ushort[] channels = new ushort[MaxNumberOfFeedbackSubunits + 1];


                    // Device: Stimulator Instances: Get Device, detection threshold and deadtime. Returns the number of stimulators.
                    var subunitResult = GetnAssignAllStimulatorDevices(branelorDataSource, currentDigOutChannel, subunits, digOutSpikeDetection, eventDuration, update, channels, deadtimeSamples, experimentSampleRateInHz);
                    // The first failure from any step aborts the whole configuration. Units
                    // already written to the engine stay in place, and the final counts are not
                    // updated.
                    if (!subunitResult.Item1.IsOK())
                    {
                        return subunitResult.Item1;
                    }
                    int numberOfDevices = subunitResult.Item2.Item1;
                    // The spike detector count is not added to here; each channel overwrites it
                    // with the figure returned for that channel.
                    numberOfSpikeDetectors = subunitResult.Item2.Item2;

                    // Digital channels: Create new Rate... feedback detectors, binding to the yDur, spike detector and yCnt.
                    ushort[] yDur = new ushort[MaxNumberOfFeedbackSubunits + 1];
                    int numberOfDigiInputChannels = 0;
                    for (int y = 0; y < MaxNumberOfFeedbackSubunits + 1; y++)
                    {
                        yDur[y] = 0;
                    }

                    var yCntResult = CreateYChnt(branelorDataSource, digOutSpikeDetection, numberOfDevices, yDur, channels, currentDigOutChannel, experimentSampleRateInHz, eventDuration, ref numberOfDigiInputChannels, ref numberOfRateDetectors, ref numberOfRateCounters);

                    if (!yCntResult.IsOK())
                    {
                        return yCntResult;
                    }

                    // In any case: global will be bind
                    bool globalStimulus = false;
                    ushort rtfThresholdStartState = 0;
                    // If no digital input channel contributed a rate unit, no logic is built for
                    // this output channel and its bit is left out of the global mask.
                    if (numberOfDigiInputChannels == 0)
                    {
                        globalStimulus = true;
                    }
                    else
                    {
                        // will return a combination mode described in the CreateLogic if after summing all numberOfDigiInputChannels combinations are available.
                        DeviceResult applyRateCombinationResult = ApplyRateCombination(branelorDataSource, _settings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.RateCombination[currentDigOutChannel],
                                                                                       numberOfDigiInputChannels, yDur, logicIsNegative, outputDigitalChannel, out rtfThresholdStartState);
                        if (!applyRateCombinationResult.IsOK())
                        {
                            return ResultTuple.CreateFailTuple(applyRateCombinationResult.Message);
                        }
                    }

                    if (!globalStimulus)
                    {
                        if (!logicIsNegative)
                        {
                            // The trigger fires on this output channel. The same eventDuration
                            // value is passed for both duration arguments.
                            if (!branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetTrigger(numberOfTriggers, rtfThresholdStartState, outputDigitalChannel, eventDuration, eventDuration).IsOK())
                            {
                                return ResultTuple.CreateFailTuple("Too many Trigger Detectors!");
                            }

                            numberOfTriggers++;
                        }
                        // Each output channel that gets a logic sets its own bit in the global
                        // mask. For example, channels 2 and 5 give 0b100100 = 0x24. The mask is
                        // later cut to ushort, so only channels 0 to 15 survive into
                        // FeedbackSetFeedback.
                        combinationOfOutputGlobalChannels |= 0x1U << outputDigitalChannel;
                    }
                }

                // The counts are written a second time here, now holding the totals gathered in
                // the loop. The earlier call with zeros cleared the counts before the units were
                // rebuilt.
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfLogics(_yCur);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfTriggers(numberOfTriggers);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfRateCounter(numberOfRateCounters);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfRateDetectors(numberOfRateDetectors);
                branelorDataSource.DataSourceFeedbackFunctions.FeedbackSetNumberOfSpikeDetectors(numberOfSpikeDetectors);

                var result = ResultTuple.CreateOkTuple();

                // Set Mapping of digital output Bits to Digital ADC InputChannels
                for (ushort i = 0; i < 16; i++)
                {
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

                // Mode 1 is used for raw-data recording and mode 2 for combined RTF-label
                // recording. Both use the same mask for both mask arguments. The outcome of this
                // call replaces the mapping result from the loop above.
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
                else if (_settings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType == RecordingType.RecordCombinedRtfLabel)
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
