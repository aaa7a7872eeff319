/*
 * Sends the start/stop trigger choice and repeat count for one digital output bit to whichever
 * device family is connected. The code reads the device family, serial-number suffix and
 * virtual-device or headstage index from abl. It turns the generic trigger value into that
 * family's own pair of digital-source enum values plus a virtual-device number. It then writes
 * them through abm.DataSourceDigitalOut. Each family branch makes two calls in a fixed order,
 * trigger source first and global repeat second. The second call is made only when the first
 * reports OK, so a failed first call leaves the repeat count unchanged on the hardware.
 */
namespace AlnoTra.SysaLio
{
    using GalteLio.InstrumentManagement;

    using NorneMex.Core.Instruments.Contracts;

    /// <summary>
    ///     A Data Acquisition object for importing data into the system.
    /// </summary>
    public partial class DataAcquisition : DataProcessingInstrument,
                                           IDevice,
                                           IDataAcquisition,
                                           IHardwareDataAcquisition,
                                           ICapableOfLayoutChange,
                                           IDaqW2100Stimulator,
                                           IExperimentTimer
    {
        private partial class DacqDigOutHelper
        {
            /// <summary>
            /// Sends the start/stop trigger source and the global repeat count for one digital
            /// output bit to the connected hardware. The device-family checks run in a fixed order
            /// (MEA21 or MEA21 Lite, W2100, MEA21 256, SCU, PELTAVIK) and the first match wins, so a
            /// device that answers true to two checks only ever gets the earlier family's calls. A
            /// device matching none gets a failure result and nothing is sent.
            /// </summary>
            public Branelor.DeviceTools.DeviceResult SetDigitalOutStartStopTriggerAndRepeat(GalteLio.Parameter.BitInfo bitInfo, GalteLio.Parameter.StimulusInfo stimulusInfo)
            {
                // Every path assigns this before it is returned. Each family branch sets it from a
                // hardware call, and the unsupported-device path sets it to a failure result.
                Branelor.DeviceTools.DeviceResult deviceResult;
                // Starts at 0. The DigIn and KeyInput cases never assign it, so in every branch
                // only VirtualDeviceOrSCU can produce a nonzero value. The default cases also set
                // 0 explicitly.
                int virtualDevice = 0;

                // MEA21 and MEA21 Lite share this branch and the same enum and calls. A Lite
                // device is configured exactly like a full MEA21.
                if (abl.IsMea21Device() || abl.IsMea21LiteDevice())
                {
                    Branelor.DeviceTools.EnMea2100DigitalSource mea2100DigitalSource;
                    // Preset to the plain _P source. Only the VirtualDeviceOrSCU case overwrites
                    // it, so the DigIn and KeyInput triggers pair their own primary source with
                    // this _P value as the second source.
                    Branelor.DeviceTools.EnMea2100DigitalSource mea2100DigitalSource2 = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU1_TOU0_P;
                    // The switch must assign mea2100DigitalSource on every path before the call
                    // below, and the default case guarantees that. Adding a new trigger value
                    // without a case sends it to default.
                    switch (stimulusInfo.StartTrigger)
                    {
                        // Although written first, default runs only when no case label matches,
                        // because C# does not match switch sections in order. Any trigger that is
                        // not VirtualDeviceOrSCU, DigIn1 to DigIn16 or KeyInput lands here with
                        // source TOU1_TOU0_P and virtual device 0.
                        default:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU1_TOU0_P;
                            virtualDevice = 0;
                            break;
                        // Here both sources are set to the same TOU5_TOU4_TOU3 value, unlike the
                        // other cases, which keep the _P second source.
                        case GalteLio.Parameter.EnStartStopTrigger.VirtualDeviceOrSCU:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU5_TOU4_TOU3;
                            mea2100DigitalSource2 = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU5_TOU4_TOU3;
                            // MEA21 and PELTAVIK take the virtual device from the device itself, not
                            // from the serial-number suffix.
                            virtualDevice = abl.GetVirtualVirtualDevice();
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn1:
                            // DigIn1 is the only input that maps to a three-part name. From DigIn2
                            // on, input N maps to TOU(2N+10)_TOU(2N+11). For example, DigIn7 gives
                            // 2·7+10 = 24, so TOU24_TOU25, and DigIn16 gives TOU42_TOU43.
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU13_TOU12_TOU11;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn2:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU14_TOU15;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn3:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU16_TOU17;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn4:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU18_TOU19;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn5:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU20_TOU21;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn6:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU22_TOU23;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn7:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU24_TOU25;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn8:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU26_TOU27;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn9:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU28_TOU29;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn10:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU30_TOU31;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn11:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU32_TOU33;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn12:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU34_TOU35;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn13:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU36_TOU37;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn14:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU38_TOU39;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn15:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU40_TOU41;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn16:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU42_TOU43;
                            break;
                        // KeyInput continues the numbering after DigIn16 with TOU44_TOU45. Virtual
                        // device stays 0 because this case does not touch it.
                        case GalteLio.Parameter.EnStartStopTrigger.KeyInput:
                            mea2100DigitalSource = Branelor.DeviceTools.EnMea2100DigitalSource.Meta2100DigitalSource_TOU44_TOU45;
                            break;
                    }

                    // The bit index, both sources and the virtual device are passed together in
                    // one call, so a mismatch between them cannot be half-applied by this method.
                    deviceResult = abm.DataSourceDigitalOut.SetMea2100DigitalOutStartStopTriggerSource(bitInfo.Bit, mea2100DigitalSource, mea2100DigitalSource2, virtualDevice);
                    // The repeat count is written only after the trigger source succeeded. On
                    // failure, the trigger-source result is what the caller gets.
                    if (deviceResult.IsOK())
                    {
                        // GlobalRepeat is forwarded unchanged, with no range check here. This
                        // result replaces the earlier OK result, so a failure in the repeat call
                        // is what the caller sees.
                        deviceResult = abm.DataSourceDigitalOut.SetMea2100DigitalOutGlobalRepeat(bitInfo.Bit, stimulusInfo.GlobalRepeat);
                    }

                    return deviceResult;
                }

                // These are declared outside the if and assigned only inside it. They are not used
                // once the branch has returned.
                Branelor.DeviceTools.EnW2100DigitalSource w2100DigitalSource;
                Branelor.DeviceTools.EnW2100DigitalSource w2100DigitalSource2;
                // Reached only when the device is neither MEA21 nor MEA21 Lite.
                if (abl.IsW2100Device())
                {
                    // Default second source for this family. It changes only for
                    // VirtualDeviceOrSCU, where both sources become Headstage2_0_P.
                    w2100DigitalSource2 = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_Headstage1_0_P;
                    switch (stimulusInfo.StartTrigger)
                    {
                        // Same fallback rule as the MEA21 branch: any unlisted trigger uses
                        // Headstage1_0_P with virtual device 0.
                        default:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_Headstage1_0_P;
                            virtualDevice = 0;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.VirtualDeviceOrSCU:
                            // For this family the virtual-device trigger uses a headstage source
                            // rather than a TOU source, and the same value goes into both source
                            // slots.
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_Headstage2_0_P;
                            w2100DigitalSource2 = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_Headstage2_0_P;
                            // The virtual device comes from the serial-number suffix. "-A" gives
                            // 0, "-B" gives 1, and any other suffix also gives 0, so only a "-B"
                            // unit yields 1. EndsWith(string) is case-sensitive, so "-b" counts as
                            // no suffix. A null SerialNumber would throw here.
                            if (abl.SerialNumber.EndsWith("-A"))
                            {
                                virtualDevice = 0;
                            }
                            else
                            {
                                // Example: serial "1234-B" gives 1 and "1234-C" gives 0. The "-A"
                                // test above returns the same 0 that this fallback would.
                                virtualDevice = abl.SerialNumber.EndsWith("-B") ? 1 : 0;
                            }

                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn1:
                            // The DigIn and KeyInput mapping follows the same TOU numbering as the
                            // MEA21 branch, only in the W2100 enum type.
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU13_TOU12_TOU11;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn2:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU14_TOU15;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn3:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU16_TOU17;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn4:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU18_TOU19;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn5:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU20_TOU21;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn6:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU22_TOU23;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn7:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU24_TOU25;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn8:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU26_TOU27;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn9:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU28_TOU29;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn10:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU30_TOU31;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn11:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU32_TOU33;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn12:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU34_TOU35;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn13:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU36_TOU37;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn14:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU38_TOU39;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn15:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU40_TOU41;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn16:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU42_TOU43;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.KeyInput:
                            w2100DigitalSource = Branelor.DeviceTools.EnW2100DigitalSource.W2100DigitalSource_TOU44_TOU45;
                            break;
                    }

                    // These W2100-specific setters take the same argument order as the MEA21 ones:
                    // bit, primary source, second source, virtual device.
                    deviceResult = abm.DataSourceDigitalOut.SetW2100DigitalOutStartStopTriggerSource(bitInfo.Bit, w2100DigitalSource, w2100DigitalSource2, virtualDevice);
                    if (deviceResult.IsOK())
                    {
                        deviceResult = abm.DataSourceDigitalOut.SetW2100DigitalOutGlobalRepeat(bitInfo.Bit, stimulusInfo.GlobalRepeat);
                    }

                    return deviceResult;
                }

                Branelor.DeviceTools.EnMea2100_256_DigitalSource mea2100_256_DigitalSource;
                Branelor.DeviceTools.EnMea2100_256_DigitalSource mea2100_256_DigitalSource2;
                // Checked after both MEA21 and W2100, so it runs only for a device that answered
                // false to those checks.
                if (abl.IsMea21_256Device())
                {
                    // Default second source for the 256-channel family. Only VirtualDeviceOrSCU
                    // replaces it.
                    mea2100_256_DigitalSource2 = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU1_TOU0_P;
                    switch (stimulusInfo.StartTrigger)
                    {
                        default:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU1_TOU0_P;
                            virtualDevice = 0;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.VirtualDeviceOrSCU:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU5_TOU4_TOU3;
                            mea2100_256_DigitalSource2 = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU5_TOU4_TOU3;
                            // Suffix handling matches W2100 except for the value used for "-B".
                            if (abl.SerialNumber.EndsWith("-A"))
                            {
                                virtualDevice = 0;
                            }
                            else
                            {
                                // Here "-B" maps to 2 rather than 1. Serial "1234-B" gives virtual
                                // device 2, and "-A" or any other suffix gives 0.
                                virtualDevice = abl.SerialNumber.EndsWith("-B") ? 2 : 0;
                            }

                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn1:
                            // Same DigIn numbering as the other families, using the 256-channel
                            // enum type.
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU13_TOU12_TOU11;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn2:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU14_TOU15;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn3:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU16_TOU17;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn4:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU18_TOU19;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn5:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU20_TOU21;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn6:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU22_TOU23;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn7:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU24_TOU25;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn8:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU26_TOU27;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn9:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU28_TOU29;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn10:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU30_TOU31;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn11:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU32_TOU33;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn12:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU34_TOU35;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn13:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU36_TOU37;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn14:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU38_TOU39;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn15:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU40_TOU41;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn16:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU42_TOU43;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.KeyInput:
                            mea2100_256_DigitalSource = Branelor.DeviceTools.EnMea2100_256_DigitalSource.Meta2100_256DigitalSource_TOU44_TOU45;
                            break;
                    }

                    // The trigger source goes first and the repeat count follows only on success,
                    // as in the other branches.
                    deviceResult = abm.DataSourceDigitalOut.SetMea2100_256_DigitalOutStartStopTriggerSource(bitInfo.Bit, mea2100_256_DigitalSource, mea2100_256_DigitalSource2, virtualDevice);
                    if (deviceResult.IsOK())
                    {
                        deviceResult = abm.DataSourceDigitalOut.SetMea2100_256_DigitalOutGlobalRepeat(bitInfo.Bit, stimulusInfo.GlobalRepeat);
                    }

                    return deviceResult;
                }

                Branelor.DeviceTools.EnME2100DigitalSource me2100DigitalSource;
                Branelor.DeviceTools.EnME2100DigitalSource me2100DigitalSource2;
                // Used only in the SCU multi-instance path below, to range-check the headstage
                // connector index before it becomes part of the virtual-device number.
                int connectorIndex;
                // Checked after MEA21, W2100 and MEA21 256.
                if (abl.IsScuDevice())
                {
                    // SCU sources for the default and virtual-device cases are LP-named, while the
                    // DigIn and KeyInput sources keep the TOU names. The second source starts as
                    // LP1_LP0_P.
                    me2100DigitalSource2 = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_LP1_LP0_P;
                    switch (stimulusInfo.StartTrigger)
                    {
                        default:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_LP1_LP0_P;
                            virtualDevice = 0;
                            break;
                        // Both source slots get LP5_LP4_P. The virtual device is then worked out
                        // in one of two ways, depending on whether the device reports
                        // multi-instance mode.
                        case GalteLio.Parameter.EnStartStopTrigger.VirtualDeviceOrSCU:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_LP5_LP4_P;
                            me2100DigitalSource2 = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_LP5_LP4_P;
                            if (abl.IsMe2100OrMea2100LpMultiInstance())
                            {
                                // Multi-instance path: the connector index sets the virtual
                                // device, and the serial suffix picks which half of the number
                                // range it falls in.
                                connectorIndex = abl.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();
                                // Only indexes from 0 up to one below MaxNumberOfMe2100Headstages
                                // are used. An index of -1, or one at or above the maximum, leaves
                                // virtualDevice at its initial 0, because no earlier branch
                                // changed it.
                                if (connectorIndex >= 0 && connectorIndex < Branelor.DeviceTools.Me2100ScuSettings.MaxNumberOfMe2100Headstages)
                                {
                                    if (abl.SerialNumber.EndsWith("-A"))
                                    {
                                        // An "-A" unit uses the connector index directly. For
                                        // example, index 2 gives virtual device 2.
                                        virtualDevice = abl.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();
                                    }
                                    else if (abl.SerialNumber.EndsWith("-B"))
                                    {
                                        // A "-B" unit is offset by the headstage maximum, so its
                                        // numbers follow all the "-A" numbers. With index 2, the
                                        // result is 2 + MaxNumberOfMe2100Headstages. A serial
                                        // ending in neither suffix keeps 0.
                                        virtualDevice = abl.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() + Branelor.DeviceTools.Me2100ScuSettings.MaxNumberOfMe2100Headstages;
                                    }
                                }
                            }
                            else if (abl.SerialNumber.EndsWith("-A"))
                            {
                                // Single-instance path: this behaves like connector index 0, so
                                // "-A" gives 0.
                                virtualDevice = 0;
                            }
                            else if (abl.SerialNumber.EndsWith("-B"))
                            {
                                // "-B" gives MaxNumberOfMe2100Headstages, the first number of the
                                // "-B" block. Any other suffix leaves 0.
                                virtualDevice = Branelor.DeviceTools.Me2100ScuSettings.MaxNumberOfMe2100Headstages;
                            }

                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn1:
                            // Same DigIn numbering as the other families, using the ME2100 enum
                            // type.
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU13_TOU12_TOU11;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn2:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU14_TOU15;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn3:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU16_TOU17;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn4:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU18_TOU19;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn5:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU20_TOU21;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn6:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU22_TOU23;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn7:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU24_TOU25;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn8:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU26_TOU27;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn9:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU28_TOU29;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn10:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU30_TOU31;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn11:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU32_TOU33;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn12:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU34_TOU35;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn13:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU36_TOU37;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn14:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU38_TOU39;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn15:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU40_TOU41;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn16:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU42_TOU43;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.KeyInput:
                            me2100DigitalSource = Branelor.DeviceTools.EnME2100DigitalSource.Me2100DigitalSource_TOU44_TOU45;
                            break;
                    }

                    // The virtual device passed here may exceed the headstage maximum only for
                    // "-B" units, by design of the offset above.
                    deviceResult = abm.DataSourceDigitalOut.SetMe2100DigitalOutStartStopTriggerSource(bitInfo.Bit, me2100DigitalSource, me2100DigitalSource2, virtualDevice);
                    if (deviceResult.IsOK())
                    {
                        deviceResult = abm.DataSourceDigitalOut.SetMe2100DigitalOutGlobalRepeat(bitInfo.Bit, stimulusInfo.GlobalRepeat);
                    }

                    return deviceResult;
                }

                // Checked last. A device that matches none of the five checks goes to the else
                // branch and gets a failure result.
                if (abl.IsPeltavikDevice())
                {
                    Branelor.DeviceTools.EnPeltavikDigitalSource peltavikDigitalSource;
                    // Preset to TOU1_TOU0_P, as in the MEA21 branch.
                    Branelor.DeviceTools.EnPeltavikDigitalSource peltavikDigitalSource2 = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU1_TOU0_P;
                    // This switch has no KeyInput case. For PELTAVIK, KeyInput therefore falls to
                    // default and maps to TOU1_TOU0_P with virtual device 0, unlike the other
                    // families, which map KeyInput to TOU44_TOU45.
                    switch (stimulusInfo.StartTrigger)
                    {
                        default:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU1_TOU0_P;
                            virtualDevice = 0;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.VirtualDeviceOrSCU:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU5_TOU4_TOU3;
                            peltavikDigitalSource2 = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU5_TOU4_TOU3;
                            // Same source as in the MEA21 branch. No serial-suffix logic is
                            // applied for this family.
                            virtualDevice = abl.GetVirtualVirtualDevice();
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn1:
                            // DigIn1 to DigIn16 follow the same TOU numbering as the other
                            // families.
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU13_TOU12_TOU11;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn2:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU14_TOU15;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn3:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU16_TOU17;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn4:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU18_TOU19;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn5:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU20_TOU21;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn6:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU22_TOU23;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn7:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU24_TOU25;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn8:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU26_TOU27;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn9:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU28_TOU29;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn10:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU30_TOU31;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn11:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU32_TOU33;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn12:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU34_TOU35;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn13:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU36_TOU37;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn14:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU38_TOU39;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn15:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU40_TOU41;
                            break;
                        case GalteLio.Parameter.EnStartStopTrigger.DigIn16:
                            peltavikDigitalSource = Branelor.DeviceTools.EnPeltavikDigitalSource.PeltavikDigitalSource_TOU42_TOU43;
                            break;
                    }

                    // For PELTAVIK the second source is TOU1_TOU0_P for every trigger except
                    // VirtualDeviceOrSCU, where both sources are TOU5_TOU4_TOU3.
                    deviceResult = abm.DataSourceDigitalOut.SetPeltavikDigitalOutStartStopTriggerSource(bitInfo.Bit, peltavikDigitalSource, peltavikDigitalSource2, virtualDevice);
                    // The repeat count is sent only after the trigger source succeeded, matching
                    // the other branches.
                    if (deviceResult.IsOK())
                    {
                        deviceResult = abm.DataSourceDigitalOut.SetPeltavikDigitalOutGlobalRepeat(bitInfo.Bit, stimulusInfo.GlobalRepeat);
                        // Returns the repeat call's result, whether OK or failed, so a successful
                        // trigger source with a failed repeat is still reported as that failure.
                        return deviceResult;
                    }
                }
                else
                {
                    // Nothing is sent to the hardware on this path, and neither bitInfo nor
                    // stimulusInfo is read.
                    deviceResult = Branelor.DeviceTools.DeviceResult.CreateFailResult("SetDigitalOutStartAndStopTriggerAndRepeat doesn't support this device.");
                }

                // For PELTAVIK this line is reached only when the trigger-source call failed, so that
                // failure is returned and the repeat count is never sent. For an unsupported
                // device it returns the failure result made above.
                return deviceResult;
            }
        }
    }
}
