/*
 * Sets the source of each digital output bit on a recording device, choosing the source from the
 * instrument assigned to the bit and from the device family. ConfigureDigitalOuts walks the stored
 * list of bit settings in order and hands each entry to one of five private setters by instrument
 * type. It stops at the first failed result and shows that failure's message in a message box when
 * asked to. Each setter tests the device ID captured at construction against the known families
 * and calls the matching family method on the data source, returning a fail result when no family
 * matches. SetDigitalOutStartAndStopTriggerAndRepeat is a separate public entry that maps a
 * stimulus start trigger to a family source, writes it with a sideband source and a virtual index,
 * and then writes the global repeat count only if that first write succeeded. All instance state
 * is read-only and set once by the constructor.
 */
using JaldeVia;
using Branelor.DeviceTools;
using GalteLio.Parameter;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.FormattableString;
using JaldeViaTools = Branelor.DeviceTools;
namespace AlnoTra.SysaLio
{
    /// <summary>
    /// Contains help methods for acqlysis controller (DacqDataAcquisitionController)
    /// </summary>
    public class DacqDigOutHelper
    {
        /// <summary>
        /// The device ID for the device which data source has been selected
        /// </summary>
        private readonly Branelor.DeviceTools.DeviceID ownerDevice;

        /// <summary>
        /// Reference to the datasource which will be used for the stimulation
        /// </summary>
        private readonly DataSource dataSource;

        /// <summary>
        /// Settings bit info for digital outs
        /// </summary>
        private readonly List<BitInfo> settingsBitInfos;

        /// <summary>
        /// In case of scu, the value defines if this instance is multi stimulator
        /// </summary>
        private readonly bool isScuStimulatorMultiInstanceMode;

        /// <summary>
        /// ownerDevice is read from dataSource right away, so dataSource must not be null.
        /// settingsBitInfos is stored as the same reference, so later changes by the caller affect
        /// ConfigureDigitalOuts. isScuStimulatorMultiInstanceMode is stored but not read by the
        /// methods shown here.
        /// </summary>
        public DacqDigOutHelper(DataSource dataSource, bool isScuStimulatorMultiInstanceMode, List<BitInfo> settingsBitInfos)
        {
            // The data source is kept for every device write. The setters go through its
            // DataSourceDigitalOut member, except the video path, which calls AssignVideoDigOut on
            // the data source itself.
            this.dataSource = dataSource;
            this.isScuStimulatorMultiInstanceMode = isScuStimulatorMultiInstanceMode;
            // Most family tests in the setters read this stored ID, so the device-specific call is
            // chosen from the data source given at construction and not looked up again per call.
            ownerDevice = this.dataSource.DeviceID;
            this.settingsBitInfos = settingsBitInfos;
        }

        /// <summary>
        /// Configures the digital out's separately based on settings bit info
        /// </summary>
        /// <param name="fromDownload">True if download or schedule</param>
        public void ConfigureDigitalOuts(bool fromDownload)
        {
            // The entries are applied in list order. The loop stops at the first failure, so later
            // bits stay as they were on the device. An empty list changes nothing.
            foreach (var bitInfo in settingsBitInfos)
            {
                // Every switch branch, including the default, assigns result, so the IsOK check
                // after the switch always has a value to test.
                JaldeViaTools.DeviceResult result;
                // The instrument only picks which setter handles the entry. The device family is
                // decided later inside that setter, so an entry can fail either for an unknown
                // instrument here or for an unmatched family there, with different messages.
                var bitSource = bitInfo.DigitalOutInstrument;
                switch (bitSource)
                {
                    // Zero is routed to the custom CL source. SetClDigitalOut passes 0 as the last
                    // argument of the device call, whereas the DigitalOutStimulator path passes
                    // the bit number in that position.
                    case EnDigitalOutInstrument.Zero:
                        result = SetClDigitalOut(bitInfo);
                        break;
                    // SetDigDigitalOut selects the custom dig source and reuses the bit number as
                    // the last argument, so an entry for bit 5 produces a device call with 5 in
                    // both the bit and last positions.
                    case EnDigitalOutInstrument.DigitalOutStimulator:
                        result = SetDigDigitalOut(bitInfo);
                        break;
                    // All eighteen Stimulator values share one setter. SetSyncDigitalOut reads
                    // DigitalOutInstrument again from the same BitInfo to pick the exact sync
                    // source, so the value switched on here must be the one carried by the entry
                    // passed down.
                    case EnDigitalOutInstrument.Stimulator1:
                    case EnDigitalOutInstrument.Stimulator2:
                    case EnDigitalOutInstrument.Stimulator3:
                    case EnDigitalOutInstrument.Stimulator4:
                    case EnDigitalOutInstrument.Stimulator5:
                    case EnDigitalOutInstrument.Stimulator6:
                    case EnDigitalOutInstrument.Stimulator7:
                    case EnDigitalOutInstrument.Stimulator8:
                    case EnDigitalOutInstrument.Stimulator9:
                    case EnDigitalOutInstrument.Stimulator10:
                    case EnDigitalOutInstrument.Stimulator11:
                    case EnDigitalOutInstrument.Stimulator12:
                    case EnDigitalOutInstrument.Stimulator13:
                    case EnDigitalOutInstrument.Stimulator14:
                    case EnDigitalOutInstrument.Stimulator15:
                    case EnDigitalOutInstrument.Stimulator16:
                    case EnDigitalOutInstrument.Stimulator17:
                    case EnDigitalOutInstrument.Stimulator18:
                        result = SetSyncDigitalOut(bitInfo);
                        break;
                    // RtFeedback goes to SetSpDigitalOut, which has branches only for the MEA2100,
                    // W2100, 256-channel MEA2100 and SCU tests. A device matching none of those
                    // yields the device-unsupported failure, which ends this loop.
                    case EnDigitalOutInstrument.RtFeedback:
                        result = SetSpDigitalOut(bitInfo);
                        break;
                    // VideoSync goes to SetVdacDigitalOut, which handles W2100 devices only and
                    // gives every other family the same failure message that the default case
                    // below uses for unknown instruments.
                    case EnDigitalOutInstrument.VideoSync:
                        result = SetVdacDigitalOut(bitInfo);
                        break;
                    case EnDigitalOutInstrument.ScuStimulatorMultiInstanceMode:
                        // ScuSync is rewritten to Sync9..Sync12 by the virtual device index modulo
                        // 4. For example, index 6 gives 6 % 4 = 2 and so Sync11. This relies on
                        // Sync9 to Sync12 being consecutive values in EnDigitalOutInstrument.
                        var scuSyncBitInfo = new BitInfo(bitInfo.Bit, bitInfo.VirtualVirtualDevice,
                                                         (EnDigitalOutInstrument)((int)EnDigitalOutInstrument.Stimulator9 + (bitInfo.VirtualVirtualDevice % 4)));
                        // The rewritten bit info keeps the same bit and virtual device index, so
                        // SetSyncDigitalOut sees an ordinary Sync9..Sync12 entry.
                        result = SetSyncDigitalOut(scuSyncBitInfo);
                        break;
                    default:
                        // An instrument that has no handler is turned into a failure result rather
                        // than skipped, so it stops the loop like a device error.
                        result = Branelor.DeviceTools.DeviceResult.CreateFailResult(Invariant($"Not supported digital trigger source type."));
                        break;
                }

                // A failure always stops the loop. The message box only adds visibility when the
                // call comes from download or scheduling.
                if (!result.IsOK())
                {
                    // this will be shown only from Download and Scheduler
                    if (fromDownload)
                    {
                        // This shows a modal WPF message box, so it blocks the calling thread
                        // until the user closes it.
                        ShowMessage(result.Message);
                    }
                    // This break leaves the foreach and not just the switch. The breaks inside the
                    // switch end only their own case, so without this one the loop would go on
                    // configuring later entries after a failure.
                    break;
                }
            }
        }

        /// <summary>
        /// Shows a message to the user. Kept apart so that configuring the outputs does not need
        /// the WPF assemblies unless a message is shown.
        /// </summary>
        private static void ShowMessage(string message)
        {
            // The text shown is the failed result's message unchanged. It is either one of the
            // fail messages built in this class or the message the device call put into its
            // result.
            System.Windows.MessageBox.Show(message);
        }

        /// <summary>
        /// Set CL digital out
        /// </summary>
        private DeviceResult SetClDigitalOut(BitInfo d)
        {
            // Each branch assigns result exactly once. The tests run top to bottom, so if a device
            // ID ever satisfied more than one family test, the first matching branch would decide
            // which call is made.
            DeviceResult result;
            // MEA2100 and MEA2100 Lite take the same call and the same source enum.
            if (ownerDevice.IsMea21Device())
            {
                // The last argument is 0 for the CL source, unlike SetDigDigitalOut, which passes
                // d.Bit in that position. Only the first argument selects which output is changed.
                result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(d.Bit, EnMea2100DigitalSource.CustomCL_0_UWired, 0);
            }
            else if (ownerDevice.IsMea21LiteDevice())
            {
                result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(d.Bit, EnMea2100DigitalSource.CustomCL_0_UWired, 0);
            }
            else if (ownerDevice.IsW2100Device())
            {
                // W2100 devices take their own enum and method with the same bit and 0 arguments.
                // Source values from different family enums are not passed across families, which
                // is why every family has its own branch.
                result = dataSource.DataSourceDigitalOut.SetW2100DigitalOutSource(d.Bit, EnW2100DigitalSource.CustomCL_0_UWired, 0);
            }
            else if (ownerDevice.IsMea21_256Device())
            {
                // The 256-channel MEA2100 has a separate enum and method, even though the member
                // name chosen is the same as for the other families.
                result = dataSource.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource(d.Bit, EnMea2100_256_DigitalSource.CustomCL_0_UWired, 0);
            }
            else if (ownerDevice.IsScuDevice())
            {
                // SCU devices are driven through the ME2100 method and enum, the same pairing the
                // other setters use for the SCU test.
                result = dataSource.DataSourceDigitalOut.SetMe2100DigitalOutSource(d.Bit, EnME2100DigitalSource.CustomCL_0_UWired, 0);
            }
            else if (dataSource.DeviceID.IsPeltavikDevice())
            {
                // This test reads dataSource.DeviceID directly rather than the ownerDevice field
                // that the other tests use. The constructor set ownerDevice from this same
                // property.
                result = dataSource.DataSourceDigitalOut.SetPeltavikDigitalOutSource(d.Bit, EnPeltavikDigitalSource.CustomCL_0_UWired, 0);
            }
            else
            {
                // A device that matches no family test gets this failure, which makes
                // ConfigureDigitalOuts stop at this entry. Its text is what the user sees when the
                // call comes from download or scheduling.
                result = Branelor.DeviceTools.DeviceResult.CreateFailResult(Invariant($"This device does not support digital stimulation trigger"));
            }

            // The result is returned as it came back, so a failure reported by the device call
            // also stops ConfigureDigitalOuts.
            return result;
        }

        /// <summary>
        /// Set custom dig
        /// </summary>
        private DeviceResult SetDigDigitalOut(BitInfo d)
        {
            // This follows the layout of SetClDigitalOut with the custom dig source in place of
            // custom CL. Here Peltavik is tested before W2100, an order that only matters if one
            // ID passed both tests.
            DeviceResult result;
            if (ownerDevice.IsMea21Device())
            {
                // The bit number serves both as the output address and as the last argument. For
                // example, bit 3 on a MEA2100 gives SetMea2100DigitalOutSource(3,
                // CustomDig_0_UWired, 3).
                result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(d.Bit, EnMea2100DigitalSource.CustomDig_0_UWired, d.Bit);
            }
            else if (ownerDevice.IsMea21LiteDevice())
            {
                result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(d.Bit, EnMea2100DigitalSource.CustomDig_0_UWired, d.Bit);
            }
            else if (ownerDevice.IsPeltavikDevice())
            {
                // The Peltavik branch reads ownerDevice here, while SetClDigitalOut tests the same
                // family through dataSource.DeviceID.
                result = dataSource.DataSourceDigitalOut.SetPeltavikDigitalOutSource(d.Bit, EnPeltavikDigitalSource.CustomDig_0_UWired, d.Bit);
            }
            else if (ownerDevice.IsW2100Device())
            {
                result = dataSource.DataSourceDigitalOut.SetW2100DigitalOutSource(d.Bit, EnW2100DigitalSource.CustomDig_0_UWired, d.Bit);
            }
            else if (ownerDevice.IsMea21_256Device())
            {
                // The 256-channel family keeps the same argument pattern, bit, custom dig source,
                // bit, with its own enum and method.
                result = dataSource.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource(d.Bit, EnMea2100_256_DigitalSource.CustomDig_0_UWired, d.Bit);
            }
            else if (ownerDevice.IsScuDevice())
            {
                // SCU devices take the ME2100 custom dig source with the bit repeated as the last
                // argument.
                result = dataSource.DataSourceDigitalOut.SetMe2100DigitalOutSource(d.Bit, EnME2100DigitalSource.CustomDig_0_UWired, d.Bit);
            }
            else
            {
                // An unmatched family gets the same device-unsupported message as in
                // SetClDigitalOut, so the user cannot tell from the text which instrument type was
                // being set.
                result = Branelor.DeviceTools.DeviceResult.CreateFailResult(Invariant($"This device does not support digital stimulation trigger"));
            }

            // Whatever the device call reported is passed back to ConfigureDigitalOuts, which
            // decides whether to continue.
            return result;
        }

        /// <summary>
        /// Set digital out's global repeat and start and stop stimulation trigger source
        /// </summary>
        /// <param name="bitInfo">Bit info related to output</param>
        /// <param name="stimulusInfo">Stimulus info will define how output is coming</param>
        /// <returns>Device result</returns>
        public DeviceResult SetDigitalOutStartAndStopTriggerAndRepeat(BitInfo bitInfo, StimulusInfo stimulusInfo)
        {
            // Virtual device index of the trigger source, only set for the custom dig trigger
            int virtualIndex = 0;
            // Each family branch and the final else assign result. In a family branch it ends up
            // holding either the trigger write's failure or the outcome of the repeat write.
            JaldeViaTools.DeviceResult result;

            // MEA2100 and MEA2100 Lite share one branch because both use EnMea2100DigitalSource
            // and the same Mea2100 trigger and repeat methods.
            if (ownerDevice.IsMea21Device() || ownerDevice.IsMea21LiteDevice())
            {
                // Every case below, including the default, assigns triggerSource before it is
                // passed to the device, so no path reaches the write with it unset.
                EnMea2100DigitalSource triggerSource;
                // The sideband stays CustomCL unless the trigger is CustomDig. In that case it
                // matches the trigger source.
                var sidebandSource = EnMea2100DigitalSource.CustomCL_0_UWired;
                // Only StartTrigger is read. The same source serves as both start and stop
                // trigger.
                switch (stimulusInfo.StartTrigger)
                {
                    // Manual selects custom CL with index 0, which matches the values the locals
                    // already hold, so a Manual trigger and an unlisted trigger produce the same
                    // device call.
                    case EnStartStopTrigger.Manual:
                        triggerSource = EnMea2100DigitalSource.CustomCL_0_UWired;
                        virtualIndex = 0;
                        break;
                    case EnStartStopTrigger.Dacq:
                        // CustomDig maps to the _1_ variant of the source, not the _0_ one that
                        // SetDigDigitalOut uses.
                        triggerSource = EnMea2100DigitalSource.CustomDig_1_UWired;
                        sidebandSource = EnMea2100DigitalSource.CustomDig_1_UWired;
                        // The virtual index comes from the owner device's ID, not from
                        // bitInfo.VirtualVirtualDevice, so every bit configured through the same
                        // data source gets the same index for a Dacq trigger.
                        virtualIndex = ownerDevice.GetVirtualVirtualDevice();
                        break;
                    // The digital input cases map DigInN to DigitalInN one to one and leave the
                    // sideband at custom CL and the virtual index at 0. For DigIn5 on bit 2 the
                    // call is (2, DigitalIn5, CustomCL_0_UWired, 0).
                    case EnStartStopTrigger.DigIn1:
                        triggerSource = EnMea2100DigitalSource.DigitalIn1;
                        break;
                    case EnStartStopTrigger.DigIn2:
                        triggerSource = EnMea2100DigitalSource.DigitalIn2;
                        break;
                    case EnStartStopTrigger.DigIn3:
                        triggerSource = EnMea2100DigitalSource.DigitalIn3;
                        break;
                    case EnStartStopTrigger.DigIn4:
                        triggerSource = EnMea2100DigitalSource.DigitalIn4;
                        break;
                    case EnStartStopTrigger.DigIn5:
                        triggerSource = EnMea2100DigitalSource.DigitalIn5;
                        break;
                    case EnStartStopTrigger.DigIn6:
                        triggerSource = EnMea2100DigitalSource.DigitalIn6;
                        break;
                    case EnStartStopTrigger.DigIn7:
                        triggerSource = EnMea2100DigitalSource.DigitalIn7;
                        break;
                    case EnStartStopTrigger.DigIn8:
                        triggerSource = EnMea2100DigitalSource.DigitalIn8;
                        break;
                    case EnStartStopTrigger.DigIn9:
                        triggerSource = EnMea2100DigitalSource.DigitalIn9;
                        break;
                    case EnStartStopTrigger.DigIn10:
                        triggerSource = EnMea2100DigitalSource.DigitalIn10;
                        break;
                    case EnStartStopTrigger.DigIn11:
                        triggerSource = EnMea2100DigitalSource.DigitalIn11;
                        break;
                    case EnStartStopTrigger.DigIn12:
                        triggerSource = EnMea2100DigitalSource.DigitalIn12;
                        break;
                    case EnStartStopTrigger.DigIn13:
                        triggerSource = EnMea2100DigitalSource.DigitalIn13;
                        break;
                    case EnStartStopTrigger.DigIn14:
                        triggerSource = EnMea2100DigitalSource.DigitalIn14;
                        break;
                    case EnStartStopTrigger.DigIn15:
                        triggerSource = EnMea2100DigitalSource.DigitalIn15;
                        break;
                    case EnStartStopTrigger.DigIn16:
                        triggerSource = EnMea2100DigitalSource.DigitalIn16;
                        break;
                    // For RealtimeFeedback the sideband stays custom CL and the virtual index
                    // stays 0. Only the trigger source changes.
                    case EnStartStopTrigger.RealtimeFeedback:
                        // SP maps to the combined trigger source.
                        triggerSource = EnMea2100DigitalSource.BRANELORCombinedTrigger69_36;
                        break;
                    default:
                        // Any unlisted trigger value falls back to custom CL with virtual index 0
                        // instead of failing.
                        triggerSource = EnMea2100DigitalSource.CustomCL_0_UWired;
                        break;
                }

                // The trigger source is written before the repeat count, and the repeat is written
                // only if this call succeeds.
                result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutStartStopTriggerSource(bitInfo.Bit, triggerSource,
                                                                                                    sidebandSource, virtualIndex);

                // If the trigger source write fails, no repeat write is attempted and the method
                // returns that first failure unchanged.
                if (result.IsOK())
                {
                    // The repeat result replaces the trigger result, so an OK return means both
                    // writes succeeded. GlobalRepeat is passed on as stored, with no range check
                    // in this method.
                    result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutGlobalRepeat(bitInfo.Bit, stimulusInfo.GlobalRepeat);
                }
            }
            else if (ownerDevice.IsW2100Device())
            {
                EnW2100DigitalSource triggerSource;
                // This follows the same mapping and order as the MEA2100 branch, using the W2100
                // enum and calls.
                var sidebandSource = EnW2100DigitalSource.CustomCL_0_UWired;
                switch (stimulusInfo.StartTrigger)
                {
                    case EnStartStopTrigger.Manual:
                        triggerSource = EnW2100DigitalSource.CustomCL_0_UWired;
                        virtualIndex = 0;
                        break;
                    // As in the MEA2100 branch, Dacq uses the _1_ custom dig variant for both
                    // trigger and sideband and takes the virtual index from the owner device.
                    case EnStartStopTrigger.Dacq:
                        triggerSource = EnW2100DigitalSource.CustomDig_1_UWired;
                        sidebandSource = EnW2100DigitalSource.CustomDig_1_UWired;
                        virtualIndex = ownerDevice.GetVirtualVirtualDevice();
                        break;
                    case EnStartStopTrigger.DigIn1:
                        triggerSource = EnW2100DigitalSource.DigitalIn1;
                        break;
                    case EnStartStopTrigger.DigIn2:
                        triggerSource = EnW2100DigitalSource.DigitalIn2;
                        break;
                    case EnStartStopTrigger.DigIn3:
                        triggerSource = EnW2100DigitalSource.DigitalIn3;
                        break;
                    case EnStartStopTrigger.DigIn4:
                        triggerSource = EnW2100DigitalSource.DigitalIn4;
                        break;
                    case EnStartStopTrigger.DigIn5:
                        triggerSource = EnW2100DigitalSource.DigitalIn5;
                        break;
                    case EnStartStopTrigger.DigIn6:
                        triggerSource = EnW2100DigitalSource.DigitalIn6;
                        break;
                    case EnStartStopTrigger.DigIn7:
                        triggerSource = EnW2100DigitalSource.DigitalIn7;
                        break;
                    case EnStartStopTrigger.DigIn8:
                        triggerSource = EnW2100DigitalSource.DigitalIn8;
                        break;
                    case EnStartStopTrigger.DigIn9:
                        triggerSource = EnW2100DigitalSource.DigitalIn9;
                        break;
                    case EnStartStopTrigger.DigIn10:
                        triggerSource = EnW2100DigitalSource.DigitalIn10;
                        break;
                    case EnStartStopTrigger.DigIn11:
                        triggerSource = EnW2100DigitalSource.DigitalIn11;
                        break;
                    case EnStartStopTrigger.DigIn12:
                        triggerSource = EnW2100DigitalSource.DigitalIn12;
                        break;
                    case EnStartStopTrigger.DigIn13:
                        triggerSource = EnW2100DigitalSource.DigitalIn13;
                        break;
                    case EnStartStopTrigger.DigIn14:
                        triggerSource = EnW2100DigitalSource.DigitalIn14;
                        break;
                    case EnStartStopTrigger.DigIn15:
                        triggerSource = EnW2100DigitalSource.DigitalIn15;
                        break;
                    case EnStartStopTrigger.DigIn16:
                        triggerSource = EnW2100DigitalSource.DigitalIn16;
                        break;
                    // RealtimeFeedback maps to the W2100 combined trigger source, with the
                    // sideband and index left at their starting values.
                    case EnStartStopTrigger.RealtimeFeedback:
                        triggerSource = EnW2100DigitalSource.BRANELORCombinedTrigger69_36;
                        break;
                    // Unlisted trigger values fall back to custom CL with index 0, the same call a
                    // Manual trigger produces.
                    default:
                        triggerSource = EnW2100DigitalSource.CustomCL_0_UWired;
                        break;
                }

                // The W2100 write order matches the MEA2100 branch: the trigger source goes first,
                // and the repeat count is written only if that call succeeds.
                result = dataSource.DataSourceDigitalOut.SetW2100DigitalOutStartStopTriggerSource(bitInfo.Bit, triggerSource,
                                                                                                  sidebandSource, virtualIndex);
                if (result.IsOK())
                {
                    // A success here makes the method return the repeat write's result. A failure
                    // here is returned even though the trigger source was already written.
                    result = dataSource.DataSourceDigitalOut.SetW2100DigitalOutGlobalRepeat(bitInfo.Bit, stimulusInfo.GlobalRepeat);
                }
            }
            else if (ownerDevice.IsMea21_256Device())
            {
                EnMea2100_256_DigitalSource triggerSource;
                // This follows the same mapping and order as the MEA2100 branch, using the
                // 256-channel enum and calls.
                var sidebandSource = EnMea2100_256_DigitalSource.CustomCL_0_UWired;
                switch (stimulusInfo.StartTrigger)
                {
                    case EnStartStopTrigger.Manual:
                        triggerSource = EnMea2100_256_DigitalSource.CustomCL_0_UWired;
                        virtualIndex = 0;
                        break;
                    // The 256-channel family also pairs the _1_ custom dig trigger with a matching
                    // sideband and the owner's virtual index for Dacq.
                    case EnStartStopTrigger.Dacq:
                        triggerSource = EnMea2100_256_DigitalSource.CustomDig_1_UWired;
                        sidebandSource = EnMea2100_256_DigitalSource.CustomDig_1_UWired;
                        virtualIndex = ownerDevice.GetVirtualVirtualDevice();
                        break;
                    case EnStartStopTrigger.DigIn1:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn1;
                        break;
                    case EnStartStopTrigger.DigIn2:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn2;
                        break;
                    case EnStartStopTrigger.DigIn3:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn3;
                        break;
                    case EnStartStopTrigger.DigIn4:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn4;
                        break;
                    case EnStartStopTrigger.DigIn5:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn5;
                        break;
                    case EnStartStopTrigger.DigIn6:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn6;
                        break;
                    case EnStartStopTrigger.DigIn7:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn7;
                        break;
                    case EnStartStopTrigger.DigIn8:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn8;
                        break;
                    case EnStartStopTrigger.DigIn9:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn9;
                        break;
                    case EnStartStopTrigger.DigIn10:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn10;
                        break;
                    case EnStartStopTrigger.DigIn11:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn11;
                        break;
                    case EnStartStopTrigger.DigIn12:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn12;
                        break;
                    case EnStartStopTrigger.DigIn13:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn13;
                        break;
                    case EnStartStopTrigger.DigIn14:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn14;
                        break;
                    case EnStartStopTrigger.DigIn15:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn15;
                        break;
                    case EnStartStopTrigger.DigIn16:
                        triggerSource = EnMea2100_256_DigitalSource.DigitalIn16;
                        break;
                    // RealtimeFeedback maps to the 256-channel combined trigger source without
                    // touching the sideband or the virtual index.
                    case EnStartStopTrigger.RealtimeFeedback:
                        triggerSource = EnMea2100_256_DigitalSource.BRANELORCombinedTrigger69_36;
                        break;
                    default:
                        triggerSource = EnMea2100_256_DigitalSource.CustomCL_0_UWired;
                        break;
                }

                // The trigger source, sideband and index go to the 256-channel method in the same
                // argument order as the other families.
                result = dataSource.DataSourceDigitalOut.SetMea2100_256_DigitalOutStartStopTriggerSource(bitInfo.Bit,
                                                                                                          triggerSource,
                                                                                                          sidebandSource,
                                                                                                          virtualIndex);

                // As in the other branches, the repeat write depends on the trigger write having
                // returned OK.
                if (result.IsOK())
                {
                    result = dataSource.DataSourceDigitalOut.SetMea2100_256_DigitalOutGlobalRepeat(bitInfo.Bit,
                                                                                                      stimulusInfo.GlobalRepeat);
                }
            }
            else if (ownerDevice.IsScuDevice())
            {
                EnME2100DigitalSource triggerSource;
                // This follows the same mapping and order as the MEA2100 branch, using the ME2100
                // enum for SCU devices.
                var sidebandSource = EnME2100DigitalSource.CustomCL_0_UWired;
                switch (stimulusInfo.StartTrigger)
                {
                    case EnStartStopTrigger.Manual:
                        triggerSource = EnME2100DigitalSource.CustomCL_0_UWired;
                        virtualIndex = 0;
                        break;
                    // For SCU devices the Dacq case also uses the _1_ custom dig source for both
                    // arguments and the owner device's virtual index.
                    case EnStartStopTrigger.Dacq:
                        triggerSource = EnME2100DigitalSource.CustomDig_1_UWired;
                        sidebandSource = EnME2100DigitalSource.CustomDig_1_UWired;
                        virtualIndex = ownerDevice.GetVirtualVirtualDevice();
                        break;
                    case EnStartStopTrigger.DigIn1:
                        triggerSource = EnME2100DigitalSource.DigitalIn1;
                        break;
                    case EnStartStopTrigger.DigIn2:
                        triggerSource = EnME2100DigitalSource.DigitalIn2;
                        break;
                    case EnStartStopTrigger.DigIn3:
                        triggerSource = EnME2100DigitalSource.DigitalIn3;
                        break;
                    case EnStartStopTrigger.DigIn4:
                        triggerSource = EnME2100DigitalSource.DigitalIn4;
                        break;
                    case EnStartStopTrigger.DigIn5:
                        triggerSource = EnME2100DigitalSource.DigitalIn5;
                        break;
                    case EnStartStopTrigger.DigIn6:
                        triggerSource = EnME2100DigitalSource.DigitalIn6;
                        break;
                    case EnStartStopTrigger.DigIn7:
                        triggerSource = EnME2100DigitalSource.DigitalIn7;
                        break;
                    case EnStartStopTrigger.DigIn8:
                        triggerSource = EnME2100DigitalSource.DigitalIn8;
                        break;
                    case EnStartStopTrigger.DigIn9:
                        triggerSource = EnME2100DigitalSource.DigitalIn9;
                        break;
                    case EnStartStopTrigger.DigIn10:
                        triggerSource = EnME2100DigitalSource.DigitalIn10;
                        break;
                    case EnStartStopTrigger.DigIn11:
                        triggerSource = EnME2100DigitalSource.DigitalIn11;
                        break;
                    case EnStartStopTrigger.DigIn12:
                        triggerSource = EnME2100DigitalSource.DigitalIn12;
                        break;
                    case EnStartStopTrigger.DigIn13:
                        triggerSource = EnME2100DigitalSource.DigitalIn13;
                        break;
                    case EnStartStopTrigger.DigIn14:
                        triggerSource = EnME2100DigitalSource.DigitalIn14;
                        break;
                    case EnStartStopTrigger.DigIn15:
                        triggerSource = EnME2100DigitalSource.DigitalIn15;
                        break;
                    case EnStartStopTrigger.DigIn16:
                        triggerSource = EnME2100DigitalSource.DigitalIn16;
                        break;
                    // RealtimeFeedback maps to the ME2100 combined trigger source for SCU devices.
                    case EnStartStopTrigger.RealtimeFeedback:
                        triggerSource = EnME2100DigitalSource.BRANELORCombinedTrigger69_36;
                        break;
                    default:
                        triggerSource = EnME2100DigitalSource.CustomCL_0_UWired;
                        break;
                }

                // SCU devices receive the trigger source through the ME2100 method, so the ME2100
                // enum must be used throughout this branch.
                result = dataSource.DataSourceDigitalOut.SetMe2100DigitalOutStartStopTriggerSource(bitInfo.Bit,
                                                                                                                    triggerSource,
                                                                                                                    sidebandSource,
                                                                                                                    virtualIndex);

                // The ME2100 repeat write runs only after a successful trigger write, and its
                // result becomes the return value.
                if (result.IsOK())
                {
                    result = dataSource.DataSourceDigitalOut.SetMe2100DigitalOutGlobalRepeat(bitInfo.Bit,
                                                                                                        stimulusInfo.GlobalRepeat);
                }
            }
            else if (ownerDevice.IsPeltavikDevice())
            {
                // triggerSource is assigned in every case below, so it needs no starting value,
                // unlike the sideband.
                EnPeltavikDigitalSource triggerSource;
                var sidebandSource = EnPeltavikDigitalSource.CustomCL_0_UWired;
                // This family has no SP case, so an SP start trigger reaches the default and
                // becomes custom CL.
                switch (stimulusInfo.StartTrigger)
                {
                    case EnStartStopTrigger.Manual:
                        triggerSource = EnPeltavikDigitalSource.CustomCL_0_UWired;
                        virtualIndex = 0;
                        break;
                    // Peltavik devices follow the same Dacq mapping as the other families: the _1_
                    // custom dig source for both arguments and the owner's virtual index.
                    case EnStartStopTrigger.Dacq:
                        triggerSource = EnPeltavikDigitalSource.CustomDig_1_UWired;
                        sidebandSource = EnPeltavikDigitalSource.CustomDig_1_UWired;
                        virtualIndex = ownerDevice.GetVirtualVirtualDevice();
                        break;
                    case EnStartStopTrigger.DigIn1:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn1;
                        break;
                    case EnStartStopTrigger.DigIn2:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn2;
                        break;
                    case EnStartStopTrigger.DigIn3:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn3;
                        break;
                    case EnStartStopTrigger.DigIn4:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn4;
                        break;
                    case EnStartStopTrigger.DigIn5:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn5;
                        break;
                    case EnStartStopTrigger.DigIn6:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn6;
                        break;
                    case EnStartStopTrigger.DigIn7:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn7;
                        break;
                    case EnStartStopTrigger.DigIn8:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn8;
                        break;
                    case EnStartStopTrigger.DigIn9:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn9;
                        break;
                    case EnStartStopTrigger.DigIn10:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn10;
                        break;
                    case EnStartStopTrigger.DigIn11:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn11;
                        break;
                    case EnStartStopTrigger.DigIn12:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn12;
                        break;
                    case EnStartStopTrigger.DigIn13:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn13;
                        break;
                    case EnStartStopTrigger.DigIn14:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn14;
                        break;
                    case EnStartStopTrigger.DigIn15:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn15;
                        break;
                    case EnStartStopTrigger.DigIn16:
                        triggerSource = EnPeltavikDigitalSource.DigitalIn16;
                        break;
                    default:
                        triggerSource = EnPeltavikDigitalSource.CustomCL_0_UWired;
                        break;
                }

                // The Peltavik trigger write takes the same four arguments as the other families,
                // in the same order.
                result = dataSource.DataSourceDigitalOut.SetPeltavikDigitalOutStartStopTriggerSource(bitInfo.Bit, triggerSource,
                                                                                                 sidebandSource, virtualIndex);
                if (result.IsOK())
                {
                    // As elsewhere, the Peltavik repeat write is attempted only after the trigger
                    // write returned OK.
                    result = dataSource.DataSourceDigitalOut.SetPeltavikDigitalOutGlobalRepeat(bitInfo.Bit, stimulusInfo.GlobalRepeat);
                }
            }
            else
            {
                // Device families not matched above get a failure result, and nothing is written
                // to the device.
                result = JaldeViaTools.DeviceResult.CreateFailResult(Invariant($"This device does not support digital stimulation trigger"));
            }

            // Callers get one result for the whole operation: the device-unsupported failure, the
            // trigger write's failure, or the repeat write's outcome.
            return result;
        }

        /// <summary>
        /// Set digital out's synchronous output trigger signal
        /// </summary>
        /// <param name="ba">Bit info related to output</param>
        private DeviceResult SetSyncDigitalOut(BitInfo ba)
        {
            // The branches below cover MEA2100, MEA2100 Lite, the 256-channel MEA2100 and SCU.
            // W2100 and Peltavik devices fall through to the failure at the end.
            DeviceResult result;
            if (ownerDevice.IsMea21Device())
            {
                // The MEA2100 sync source is worked out by MeaStimulator, with CustomCL_0_UWired
                // passed as the base source.
                var mea2100DigitalSource = MeaStimulator.DigSyncStimulationCustomToCustomDigitalOutSource(ba, EnMea2100DigitalSource.CustomCL_0_UWired);
                // The sideband argument is the fixed StimulatorMEA2100.SideBandBitForSyncChannel
                // value rather than 0 or the bit number used by the CL and dig setters.
                result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(ba.Bit, mea2100DigitalSource, StimulatorMEA2100.SideBandBitForSyncChannel);
            }
            else if (ownerDevice.IsMea21LiteDevice())
            {
                // MEA2100 Lite goes through the same MeaStimulator helper, enum and device method
                // as the MEA2100 branch.
                var mea22digitalSource = MeaStimulator.DigSyncStimulationCustomToCustomDigitalOutSource(ba, EnMea2100DigitalSource.CustomCL_0_UWired);
                result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(ba.Bit, mea22digitalSource, StimulatorMEA2100.SideBandBitForSyncChannel);
            }
            else if (ownerDevice.IsMea21_256Device())
            {
                // mea221_256 is assigned on all three paths below: virtual device 0, virtual
                // device 1, or any other index.
                EnMea2100_256_DigitalSource mea221_256;
                // Only virtual devices 0 and 1 have sync sources here. Any other index uses the
                // unwired source.
                if (ba.VirtualVirtualDevice == 0)
                {
                    // For virtual device 0, StimulatorN maps to CustomCL_0_SyncN, so Stimulator7
                    // gives CustomCL_0_Sync7.
                    switch (ba.DigitalOutInstrument)
                    {
                        case EnDigitalOutInstrument.Stimulator1:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync1;
                            break;
                        case EnDigitalOutInstrument.Stimulator2:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync2;
                            break;
                        case EnDigitalOutInstrument.Stimulator3:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync3;
                            break;
                        case EnDigitalOutInstrument.Stimulator4:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync4;
                            break;
                        case EnDigitalOutInstrument.Stimulator5:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync5;
                            break;
                        case EnDigitalOutInstrument.Stimulator6:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync6;
                            break;
                        case EnDigitalOutInstrument.Stimulator7:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync7;
                            break;
                        case EnDigitalOutInstrument.Stimulator8:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync8;
                            break;
                        case EnDigitalOutInstrument.Stimulator9:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync9;
                            break;
                        case EnDigitalOutInstrument.Stimulator10:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync10;
                            break;
                        case EnDigitalOutInstrument.Stimulator11:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync11;
                            break;
                        case EnDigitalOutInstrument.Stimulator12:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync12;
                            break;
                        case EnDigitalOutInstrument.Stimulator13:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync13;
                            break;
                        case EnDigitalOutInstrument.Stimulator14:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync14;
                            break;
                        case EnDigitalOutInstrument.Stimulator15:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync15;
                            break;
                        case EnDigitalOutInstrument.Stimulator16:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync16;
                            break;
                        case EnDigitalOutInstrument.Stimulator17:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync17;
                            break;
                        case EnDigitalOutInstrument.Stimulator18:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_Sync18;
                            break;
                        default:
                            // The default cases are reached only when this method is called with
                            // an instrument other than Sync1 to Sync18.
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_UWired;
                            break;
                    }
                }
                else if (ba.VirtualVirtualDevice == 1)
                {
                    // Virtual device 1 maps StimulatorN to CustomCL_1_SyncN, so Stimulator7 gives
                    // CustomCL_1_Sync7.
                    switch (ba.DigitalOutInstrument)
                    {
                        case EnDigitalOutInstrument.Stimulator1:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync1;
                            break;
                        case EnDigitalOutInstrument.Stimulator2:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync2;
                            break;
                        case EnDigitalOutInstrument.Stimulator3:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync3;
                            break;
                        case EnDigitalOutInstrument.Stimulator4:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync4;
                            break;
                        case EnDigitalOutInstrument.Stimulator5:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync5;
                            break;
                        case EnDigitalOutInstrument.Stimulator6:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync6;
                            break;
                        case EnDigitalOutInstrument.Stimulator7:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync7;
                            break;
                        case EnDigitalOutInstrument.Stimulator8:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync8;
                            break;
                        case EnDigitalOutInstrument.Stimulator9:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync9;
                            break;
                        case EnDigitalOutInstrument.Stimulator10:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync10;
                            break;
                        case EnDigitalOutInstrument.Stimulator11:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync11;
                            break;
                        case EnDigitalOutInstrument.Stimulator12:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync12;
                            break;
                        case EnDigitalOutInstrument.Stimulator13:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync13;
                            break;
                        case EnDigitalOutInstrument.Stimulator14:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync14;
                            break;
                        case EnDigitalOutInstrument.Stimulator15:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync15;
                            break;
                        case EnDigitalOutInstrument.Stimulator16:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync16;
                            break;
                        case EnDigitalOutInstrument.Stimulator17:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync17;
                            break;
                        case EnDigitalOutInstrument.Stimulator18:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_1_Sync18;
                            break;
                        // The fallback for virtual device 1 is the _0_ unwired source, the same
                        // value used for virtual device 0, not a _1_ variant.
                        default:
                            mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_UWired;
                            break;
                    }
                }
                else
                {
                    // Any other index sets the output to unwired instead of failing, so
                    // ConfigureDigitalOuts goes on to the next entry if that write succeeds.
                    mea221_256 = EnMea2100_256_DigitalSource.CustomCL_0_UWired;
                }

                // The same sync sideband bit is passed for every sync output, whichever source was
                // chosen.
                result = dataSource.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource(ba.Bit, mea221_256, StimulatorMEA2100.SideBandBitForSyncChannel);
            }
            else if (ownerDevice.IsScuDevice())
            {
                // The source starts as unwired, so an index or instrument that matches no branch
                // below still sends a defined value to the device.
                EnME2100DigitalSource meScu = EnME2100DigitalSource.CustomCL_0_UWired;
                // Multi-instance mode is read from the owner device ID. The
                // isScuStimulatorMultiInstanceMode field plays no part in this choice.
                if (ownerDevice.IsScuMultiInstance())
                {
                    // Virtual device indices 0 to 3 belong to the first stimulator and 4 and up to
                    // the second. Integer division by 4 gives 0 only for indices 0 to 3.
                    var isFirstStimulator = ba.VirtualVirtualDevice / 4 == 0;

                    switch (ba.DigitalOutInstrument)
                    {
                        case EnDigitalOutInstrument.Stimulator1:
                            var syncBase1 = isFirstStimulator ? (int)EnME2100DigitalSource.CustomCL_0_Sync1 :
                                                                (int)EnME2100DigitalSource.CustomCL_1_Sync1;
                            // In multi-instance mode the two sync bases are offset by twice the
                            // virtual device index modulo 4. This assumes each instance's
                            // CustomCL_x_Sync1 and CustomCL_x_Sync2 entries alternate in
                            // EnME2100DigitalSource. For example, index 5 is in the second
                            // stimulator (5 / 4 = 1) and gives CustomCL_1_Sync1 + 2 * 1.
                            meScu = (EnME2100DigitalSource)(syncBase1 + 2 * (ba.VirtualVirtualDevice % 4));
                            break;
                        // Example for Stimulator2: index 7 gives 7 / 4 = 1, the second stimulator,
                        // and 7 % 4 = 3, so the source is CustomCL_1_Sync2 + 6.
                        case EnDigitalOutInstrument.Stimulator2:
                            var syncBase2 = isFirstStimulator ? (int)EnME2100DigitalSource.CustomCL_0_Sync2 :
                                                                (int)EnME2100DigitalSource.CustomCL_1_Sync2;
                            // This uses the same stride-of-two offset as Sync1, starting from the
                            // Sync2 base of the selected stimulator.
                            meScu = (EnME2100DigitalSource)(syncBase2 + 2 * (ba.VirtualVirtualDevice % 4));
                            break;
                        // Sync9 to Sync12 pick only the stimulator and take no per-instance
                        // offset. Sync3 to Sync8 and Sync13 and up fall back to the unwired source
                        // in this mode.
                        case EnDigitalOutInstrument.Stimulator9:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync9 : EnME2100DigitalSource.CustomCL_1_Sync9;
                            break;
                        case EnDigitalOutInstrument.Stimulator10:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync10 : EnME2100DigitalSource.CustomCL_1_Sync10;
                            break;
                        // Together with the rewrite in ConfigureDigitalOuts, virtual device 6
                        // arrives here as Stimulator11, and 6 / 4 = 1 then selects
                        // CustomCL_1_Sync11.
                        case EnDigitalOutInstrument.Stimulator11:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync11 : EnME2100DigitalSource.CustomCL_1_Sync11;
                            break;
                        case EnDigitalOutInstrument.Stimulator12:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync12 : EnME2100DigitalSource.CustomCL_1_Sync12;
                            break;
                        default:
                            meScu = EnME2100DigitalSource.CustomCL_0_UWired;
                            break;
                    }
                }
                else if (ba.VirtualVirtualDevice == 0 || ba.VirtualVirtualDevice == 1)
                {
                    // Index 0 selects the _0_ sources and index 1 the _1_ sources. The cases below
                    // differ only in the sync number.
                    var isFirstStimulator = ba.VirtualVirtualDevice == 0;

                    switch (ba.DigitalOutInstrument)
                    {
                        // For example, index 1 with Stimulator4 takes the second branch of the
                        // ternary and gives CustomCL_1_Sync4.
                        case EnDigitalOutInstrument.Stimulator1:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync1 : EnME2100DigitalSource.CustomCL_1_Sync1;
                            break;
                        case EnDigitalOutInstrument.Stimulator2:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync2 : EnME2100DigitalSource.CustomCL_1_Sync2;
                            break;
                        case EnDigitalOutInstrument.Stimulator3:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync3 : EnME2100DigitalSource.CustomCL_1_Sync3;
                            break;
                        case EnDigitalOutInstrument.Stimulator4:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync4 : EnME2100DigitalSource.CustomCL_1_Sync4;
                            break;
                        case EnDigitalOutInstrument.Stimulator5:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync5 : EnME2100DigitalSource.CustomCL_1_Sync5;
                            break;
                        case EnDigitalOutInstrument.Stimulator6:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync6 : EnME2100DigitalSource.CustomCL_1_Sync6;
                            break;
                        case EnDigitalOutInstrument.Stimulator7:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync7 : EnME2100DigitalSource.CustomCL_1_Sync7;
                            break;
                        case EnDigitalOutInstrument.Stimulator8:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync8 : EnME2100DigitalSource.CustomCL_1_Sync8;
                            break;
                        case EnDigitalOutInstrument.Stimulator9:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync9 : EnME2100DigitalSource.CustomCL_1_Sync9;
                            break;
                        case EnDigitalOutInstrument.Stimulator10:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync10 : EnME2100DigitalSource.CustomCL_1_Sync10;
                            break;
                        case EnDigitalOutInstrument.Stimulator11:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync11 : EnME2100DigitalSource.CustomCL_1_Sync11;
                            break;
                        case EnDigitalOutInstrument.Stimulator12:
                            meScu = isFirstStimulator ? EnME2100DigitalSource.CustomCL_0_Sync12 : EnME2100DigitalSource.CustomCL_1_Sync12;
                            break;
                        // Stimulator13 to Stimulator18 have no SCU mapping in this mode and land
                        // here, so their outputs are set to unwired.
                        default:
                            meScu = EnME2100DigitalSource.CustomCL_0_UWired;
                            break;
                    }
                }

                // The result is written even when no sync mapping matched, so the output is set to
                // unwired rather than left as it was.
                result = dataSource.DataSourceDigitalOut.SetMe2100DigitalOutSource(ba.Bit, meScu, StimulatorMEA2100.SideBandBitForSyncChannel);
            }
            else
            {
                // A Stimulator entry on a W2100 or Peltavik device ends here, and
                // ConfigureDigitalOuts stops at that entry.
                result = DeviceResult.CreateFailResult(Invariant($"This device does not support digital stimulation trigger"));
            }

            // The device call's own result is returned for mapped families, so a write error also
            // stops ConfigureDigitalOuts.
            return result;
        }

        /// <summary>
        /// Set digital out SP
        /// </summary>
        private DeviceResult SetSpDigitalOut(BitInfo d)
        {
            // Only four family tests appear here, with no branch of their own for MEA2100 Lite or
            // Peltavik devices.
            DeviceResult result;
            if (ownerDevice.IsMea21Device())
            {
                // This is the same combined trigger source that the RealtimeFeedback start trigger
                // maps to in SetDigitalOutStartAndStopTriggerAndRepeat, written here as a plain
                // output source with last argument 0.
                result = dataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(d.Bit, EnMea2100DigitalSource.BRANELORCombinedTrigger69_36,0);
            }
            else if (ownerDevice.IsW2100Device())
            {
                result = dataSource.DataSourceDigitalOut.SetW2100DigitalOutSource(d.Bit, EnW2100DigitalSource.BRANELORCombinedTrigger69_36, 0);
            }
            else if (ownerDevice.IsMea21_256Device())
            {
                result = dataSource.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource(d.Bit, EnMea2100_256_DigitalSource.BRANELORCombinedTrigger69_36, 0);
            }
            else if (ownerDevice.IsScuDevice())
            {
                result = dataSource.DataSourceDigitalOut.SetMe2100DigitalOutSource(d.Bit, EnME2100DigitalSource.BRANELORCombinedTrigger69_36, 0);
            }
            else
            {
                // Families without a branch get the device-unsupported message, which stops
                // ConfigureDigitalOuts at the RtFeedback entry.
                result = Branelor.DeviceTools.DeviceResult.CreateFailResult(Invariant($"This device does not support digital stimulation trigger"));
            }

            // The device call's result, or the failure above, goes back to ConfigureDigitalOuts
            // unchanged.
            return result;
        }

        /// <summary>
        /// Set digital out VDAC
        /// </summary>
        private DeviceResult SetVdacDigitalOut(BitInfo d)
        {
            // Only the W2100 family is handled. Every other family gets a failure without any
            // device call.
            DeviceResult result;
            if (ownerDevice.IsW2100Device())
            {
                // This is the only device call in this class that passes the entry's
                // VirtualVirtualDevice straight to the data source. The other paths either use the
                // owner's index or hand the BitInfo to a helper.
                result = dataSource.AssignVideoDigOut(d.Bit, d.VirtualVirtualDevice);
            }
            else
            {
                // Other families get the same message as an unknown instrument type, not the
                // device-unsupported message.
                result = Branelor.DeviceTools.DeviceResult.CreateFailResult(Invariant($"Not supported digital trigger source type."));
            }

            // The result goes back to ConfigureDigitalOuts, where a failure ends the loop.
            return result;
        }
    }
}
