/*
 * Routes one output bit of the device's digital-out port to a chosen source. It turns a BitInfo's
 * Bit, VirtualVirtualDevice and DigitalOutInstrument into a device-specific source enum value and
 * passes that to a setter on abm. Three private routines cover stimulator digital outputs, the
 * video sync bus and the realtime feedback output. Each one first asks abl which device family is
 * attached, testing families in a fixed order and using the first match. A family a routine does
 * not handle gets a failure DeviceResult instead of an exception, and the routines keep no state
 * of their own between calls.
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
                        // The switch has no default, so for instance 0 a DigOut such as DigOut5
                        // leaves digitalSource at DigOutMEA2100_42_DigOut15; only DigOut2, DigOut3
                        // and DigOut4 are routed to stimulator 02.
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

                    // Instance 1 uses the same three DigOut cases as instance 0, so the same
                    // DigOut number maps to a stimulator 05 source instead of a stimulator 02 one
                    // depending only on the instance.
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

                    // Trace: VirtualVirtualDevice 2 with DigOut3 skips the first two blocks,
                    // matches here and sets DigOutMEA2100_42_DigOut03; the block for 3 below does
                    // not match, so that value reaches the setter.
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
                            // Instance 3 with DigOut4 ends as DigOutMEA2100_43_DigOut04, while
                            // instance 3 with DigOut7 keeps the DigOutMEA2100_42_DigOut15 value
                            // set at the top of the branch.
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
                    // This family accepts DigOut2 through DigOut19, but only instances 0 and 1
                    // have a table; there is no 42 or 43 block here, so VirtualVirtualDevice 2
                    // with DigOut5 reaches the setter as DigOutMEA2100_256_42_DigOut15.
                    if (bitInfo.VirtualVirtualDevice == 0)
                    {
                        // The DigOut number maps one for one onto the stimulator 02 output of the
                        // same number, for example DigOut12 gives DigOutStimulator02_DigOut12.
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
                            // DigOut5 and higher are routed only on this family; the MEA2100 and
                            // MEA2100-Lite branch stops at DigOut4.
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
                            // DigOut15 here selects stimulator 02 output 15, which is a different
                            // source from the DigOutMEA2100_256_42_DigOut15 fallback despite the
                            // shared number.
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
                            // This default writes the same value digitalSource was initialised
                            // with, so an unlisted DigOut gives the same result here as in the
                            // instance 1 switch, which has no default.
                            default:
                                digitalSource = EnMea2100_256_DigitalSource.DigOutMEA2100_256_42_DigOut15;
                                break;
                        }
                    }

                    // Same DigOut2 to DigOut19 range as instance 0, with every case taking the
                    // stimulator 05 output of the same number.
                    if (bitInfo.VirtualVirtualDevice == 1)
                    {
                        // An unlisted DigOut keeps whatever digitalSource holds; since only one
                        // instance block can match, that is still the initial
                        // DigOutMEA2100_256_42_DigOut15.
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
                    // Only the setter and the enum type differ from the MEA2100 branch; the bit
                    // cast and the sync sideband argument are the same, and the setter's result is
                    // returned as it is.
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
                        // Only DigOut2, DigOut3 and DigOut10 to DigOut13 are mapped in
                        // multi-instance mode; DigOut4 to DigOut9 and any other DigOut keep the
                        // DigOutME2100_42_DigOut15 default.
                        switch (bitInfo.DigitalOutInstrument)
                        {
                            case EnDigitalOutInstrument.DigOut2:
                                // Trace: instance 5 gives isLower false because 5 / 4 is 1, and an
                                // offset of 2 * (5 % 4) = 2, so the result is
                                // DigOutStimulator05_DigOut2 + 2; instance 0 gives
                                // DigOutStimulator02_DigOut2 itself.
                                digitalSource = isLower ? EnME2100DigitalSource.DigOutStimulator02_DigOut2 + 2 * (bitInfo.VirtualVirtualDevice % 4) : EnME2100DigitalSource.DigOutStimulator05_DigOut2 + 2 * (bitInfo.VirtualVirtualDevice % 4);
                                break;
                            case EnDigitalOutInstrument.DigOut3:
                                // Same arithmetic as DigOut2 but based on the DigOut3 member, for
                                // example instance 2 gives DigOutStimulator02_DigOut3 + 4.
                                // Instances 8 and above also count as the upper group with the
                                // offset wrapping, so instance 9 gives the same source as instance
                                // 5.
                                digitalSource = isLower ? EnME2100DigitalSource.DigOutStimulator02_DigOut3 + 2 * (bitInfo.VirtualVirtualDevice % 4) : EnME2100DigitalSource.DigOutStimulator05_DigOut3 + 2 * (bitInfo.VirtualVirtualDevice % 4);
                                break;
                            case EnDigitalOutInstrument.DigOut10:
                                // For DigOut10 to DigOut13 only the group matters: instances 0 to
                                // 3 all share DigOutStimulator02_DigOut10 and every higher
                                // instance shares the stimulator 05 member.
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
                            // Outside multi-instance mode only instances 0 and 1 are mapped, over
                            // DigOut2 to DigOut13 with no per-instance offset; any other instance
                            // number or DigOut keeps the DigOut15 default.
                            switch (bitInfo.DigitalOutInstrument)
                            {
                                // Each DigOut maps to the stimulator 02 output with the same
                                // number, for example DigOut9 gives DigOutStimulator02_DigOut9.
                                case EnDigitalOutInstrument.DigOut2:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut2;
                                    break;
                                case EnDigitalOutInstrument.DigOut3:
                                    digitalSource = EnME2100DigitalSource.DigOutStimulator02_DigOut3;
                                    break;
                                // DigOut4 to DigOut9 are mapped only in this single-instance path;
                                // in multi-instance mode the same DigOut values fall to the
                                // default.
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
                        // Instance 1 uses the stimulator 05 outputs with the same numbering. For
                        // DigOut2, DigOut3 and DigOut10 to DigOut13 this matches what
                        // multi-instance mode picks for instance 4, because 4 / 4 puts that
                        // instance in the upper group with offset 0.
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
                    // The bit is cast to uint while VirtualVirtualDevice is passed as it is. This
                    // call goes to abm directly rather than through DataSourceDigitalOut, and its
                    // result is returned unchanged.
                    return abm.AssignVideoDigOut((uint)bitInfo.Bit, bitInfo.VirtualVirtualDevice);
                }

                // Every family other than W2100, including MEA2100 and SCU, receives this failure
                // result.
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
                    // Unlike SetBitToStimulator, the sideband argument is 0 rather than
                    // StimulatorMEA2100.SideBandBitForSyncChannel. Neither VirtualVirtualDevice
                    // nor DigitalOutInstrument is read, so each bit set this way gets the same
                    // source and only the bit number varies.
                    return abm.DataSourceDigitalOut.SetMea2100DigitalOutSource((uint)bitInfo.Bit, EnMea2100DigitalSource.DigOutStimulator02_InternalRTF, 0);
                    
                }
                else if (abl.IsMea21_256Device())
                {
                    // Same fixed source for MEA2100-256, taken from that family's own enum and
                    // passed to its own setter.
                    return abm.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource((uint)bitInfo.Bit, EnMea2100_256_DigitalSource.DigOutStimulator02_InternalRTF, 0);
                }
                else if (abl.IsScuDevice())
                {
                    // On SCU the source is the same whether or not multi-instance mode is on,
                    // since IsScuMultiInstance is not checked in this routine.
                    return abm.DataSourceDigitalOut.SetMe2100DigitalOutSource((uint)bitInfo.Bit, EnME2100DigitalSource.DigOutStimulator02_InternalRTF, 0);
                    
                }
                else if (abl.IsW2100Device())
                {
                    // W2100 is handled for realtime feedback but has no branch in
                    // SetBitToStimulator, so there the same device gets that routine's failure
                    // result instead.
                    return abm.DataSourceDigitalOut.SetW2100DigitalOutSource((uint)bitInfo.Bit, EnW2100DigitalSource.DigOutStimulator02_InternalRTF, 0);
                    
                }

                // Reached by MEA2100-Lite and by any family that none of the four checks above
                // accepts.
                return DeviceResult.CreateFailResult("SetBitToRealtimeFeedback doesn't support this device.");
            }
        }

        #endregion
    }
}
