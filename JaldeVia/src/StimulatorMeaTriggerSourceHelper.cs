/*
 * Converts a stimulator start mode into the trigger-source value that a recording device should
 * listen to, with one mapping for each of three device families. The three public Create methods
 * each hand the device identity and mode to one internal mapper. Two of them cast the family's own
 * enum result to TriggerSourceEnumNet. Each mapper starts from an "undefined" value and switches
 * on the mode. Digital inputs and feedback triggers map by a fixed table. AmplifierTriggerIn is
 * resolved from the serial-number suffix and the index that DeviceID reports. No state is kept
 * between calls, so the methods can be called in any order.
 */
using System;
using System.Xml.Serialization;
using Branelor.Usb;
using Branelor.DeviceTools;

namespace JaldeVia
{
    /// <summary>
    /// All members are static and stateless, so each result depends only on the arguments and on
    /// what the DeviceID queries return at call time.
    /// </summary>
    public static class StimulatorMeaTriggerSourceHelper
    {
        /// <summary>
        /// No cast is needed here, because this mapper already produces TriggerSourceEnumNet
        /// values.
        /// </summary>
        public static TriggerSourceEnumNet CreateTriggerSourceMea2100(DeviceID deviceId, StimulatorMEA2100.enStartMode mode) =>
            Mea2100TriggerSourceFromStimulationStartMode(deviceId, mode);

        /// <summary>
        /// The flag is passed on as the mapper's isArtifactSuppressionTrigger argument. The cast
        /// between two enum types keeps the underlying number, not the member name. The caller
        /// therefore receives a TriggerSourceEnumNet whose numeric value equals the chosen
        /// SCUDigitalSourceEnumNet value.
        /// </summary>
        public static TriggerSourceEnumNet CreateTriggerSourceScu(DeviceID deviceId, StimulatorMEA2100.enStartMode mode, bool isScuStimulator) =>
            (TriggerSourceEnumNet)ScuDigitalSourceFromStimulationStartMode(deviceId, mode, isScuStimulator);

        /// <summary>
        /// As with the SCU path, the cast reinterprets the numeric value of the
        /// MEA2100_256DigitalSourceEnumNet result as a TriggerSourceEnumNet. deviceId is only
        /// consulted when the mode is AmplifierTriggerIn.
        /// </summary>
        public static TriggerSourceEnumNet CreateTriggerSourceBetaScreen(DeviceID deviceId, StimulatorMEA2100.enStartMode mode) =>
            (TriggerSourceEnumNet)Mea2100_256DigitalSourceFromStimulationStartMode(deviceId, mode);

        /// <summary>
        /// Returns enUndefinedTrigger for any mode or device combination that no case below
        /// assigns, so callers must be ready to receive that value.
        /// </summary>
        internal static TriggerSourceEnumNet Mea2100TriggerSourceFromStimulationStartMode(DeviceID deviceId, StimulatorMEA2100.enStartMode mode)
        {
            // This default stays in place for ScuHeadstageOrControllerTrigger, for modes with no
            // case, and for AmplifierTriggerIn when the serial or virtual-device checks below find
            // no match.
            TriggerSourceEnumNet result = TriggerSourceEnumNet.enUndefinedTrigger;

            switch (mode)
            {
                // The amplifier trigger has no fixed source. It depends on which half of the
                // device this serial names and which virtual device is configured.
                case StimulatorMEA2100.enStartMode.AmplifierTriggerIn:

                    // A serial ending in neither "-A" nor "-B" matches neither branch, and the
                    // result stays undefined.
                    if(deviceId.SerialNumber.EndsWith("-A"))
                    {
                        // Only virtual devices 0 and 1 are mapped, and any other value leaves the
                        // result undefined. For example, "-A" with virtual device 1 yields
                        // enSCULandmark_B.
                        if(deviceId.GetDeviceConfigVirtualDevice() == 0)
                        {
                            result = TriggerSourceEnumNet.enSCULandmark;
                        }
                        else if(deviceId.GetDeviceConfigVirtualDevice() == 1)
                        {
                            result = TriggerSourceEnumNet.enSCULandmark_B;
                        }

                    }
                    else if (deviceId.SerialNumber.EndsWith("-B"))
                    {
                        // On the "-B" side the landmark names are crossed over relative to "-A":
                        // virtual device 0 gives enSCULandmark_A and virtual device 1 gives
                        // enSCULandmark_B_B.
                        if(deviceId.GetDeviceConfigVirtualDevice() == 0)
                        {
                            result = TriggerSourceEnumNet.enSCULandmark_A;
                        }
                        else if (deviceId.GetDeviceConfigVirtualDevice() == 1)
                        {
                            result = TriggerSourceEnumNet.enSCULandmark_B_B;
                        }
                    }
                        

                    break;

                // Start modes count digital inputs from 0, while this target enum counts them from
                // 1. Each input therefore moves up by one, e.g. DigitalIn0 becomes enDigitalIn1
                // and DigitalIn31 becomes enDigitalIn32.
                case StimulatorMEA2100.enStartMode.DigitalIn0:
                    result = TriggerSourceEnumNet.enDigitalIn1;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn1:
                    result = TriggerSourceEnumNet.enDigitalIn2;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn2:
                    result = TriggerSourceEnumNet.enDigitalIn3;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn3:
                    result = TriggerSourceEnumNet.enDigitalIn4;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn4:
                    result = TriggerSourceEnumNet.enDigitalIn5;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn5:
                    result = TriggerSourceEnumNet.enDigitalIn6;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn6:
                    result = TriggerSourceEnumNet.enDigitalIn7;
                    break;
                

                // The same plus-one shift continues here: DigitalIn7 maps to enDigitalIn8.
                case StimulatorMEA2100.enStartMode.DigitalIn7:
                    result = TriggerSourceEnumNet.enDigitalIn8;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn8:
                    result = TriggerSourceEnumNet.enDigitalIn9;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn9:
                    result = TriggerSourceEnumNet.enDigitalIn10;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn10:
                    result = TriggerSourceEnumNet.enDigitalIn11;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn11:
                    result = TriggerSourceEnumNet.enDigitalIn12;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn12:
                    result = TriggerSourceEnumNet.enDigitalIn13;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn13:
                    result = TriggerSourceEnumNet.enDigitalIn14;
                    break;

                // The plus-one shift still holds: DigitalIn14 maps to enDigitalIn15.
                case StimulatorMEA2100.enStartMode.DigitalIn14:
                    result = TriggerSourceEnumNet.enDigitalIn15;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn15:
                    result = TriggerSourceEnumNet.enDigitalIn16;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn16:
                    result = TriggerSourceEnumNet.enDigitalIn17;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn17:
                    result = TriggerSourceEnumNet.enDigitalIn18;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn18:
                    result = TriggerSourceEnumNet.enDigitalIn19;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn19:
                    result = TriggerSourceEnumNet.enDigitalIn20;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn20:
                    result = TriggerSourceEnumNet.enDigitalIn21;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn21:
                    result = TriggerSourceEnumNet.enDigitalIn22;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn22:
                    result = TriggerSourceEnumNet.enDigitalIn23;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn23:
                    result = TriggerSourceEnumNet.enDigitalIn24;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn24:
                    result = TriggerSourceEnumNet.enDigitalIn25;
                    break;

                // These cases close the 32-input range with the same plus-one numbering.
                case StimulatorMEA2100.enStartMode.DigitalIn25:
                    result = TriggerSourceEnumNet.enDigitalIn26;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn26:
                    result = TriggerSourceEnumNet.enDigitalIn27;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn27:
                    result = TriggerSourceEnumNet.enDigitalIn28;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn28:
                    result = TriggerSourceEnumNet.enDigitalIn29;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn29:
                    result = TriggerSourceEnumNet.enDigitalIn30;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn30:
                    result = TriggerSourceEnumNet.enDigitalIn31;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn31:
                    result = TriggerSourceEnumNet.enDigitalIn32;
                    break;
                // Eight feedback modes are mapped, and the numbering shifts up by one in the same
                // way as the digital inputs: Feedback0 becomes enFBTrig01 and Feedback7 becomes
                // enFBTrig08.
                case StimulatorMEA2100.enStartMode.Feedback0:
                    result = TriggerSourceEnumNet.enFBTrig01;
                    break;
                case StimulatorMEA2100.enStartMode.Feedback1:
                    result = TriggerSourceEnumNet.enFBTrig02;
                    break;
                case StimulatorMEA2100.enStartMode.Feedback2:
                    result = TriggerSourceEnumNet.enFBTrig03;
                    break;
                case StimulatorMEA2100.enStartMode.Feedback3:
                    result = TriggerSourceEnumNet.enFBTrig04;
                    break;

                case StimulatorMEA2100.enStartMode.Feedback4:
                    result = TriggerSourceEnumNet.enFBTrig05;
                    break;
                case StimulatorMEA2100.enStartMode.Feedback5:
                    result = TriggerSourceEnumNet.enFBTrig06;
                    break;
                case StimulatorMEA2100.enStartMode.Feedback6:
                    result = TriggerSourceEnumNet.enFBTrig07;
                    break;
                case StimulatorMEA2100.enStartMode.Feedback7:
                    result = TriggerSourceEnumNet.enFBTrig08;
                    break;

                // This mode is listed explicitly but shares the default path, so it yields the
                // undefined trigger in this family.
                case StimulatorMEA2100.enStartMode.ScuHeadstageOrControllerTrigger:
                default:
                    break;
            }
            // The value returned here is either one assigned by a case above or
            // enUndefinedTrigger.
            return result;
        }

        /// <summary>
        /// The AmplifierTriggerIn branches are tested in a fixed order. An SCU multi-instance
        /// device is checked first, but only when the flag is set. Next comes an ME2100 or
        /// MEA2100-LP multi-instance device, and last a plain "-A"/"-B" serial check. The first
        /// condition that holds decides the result.
        /// </summary>
        internal static SCUDigitalSourceEnumNet ScuDigitalSourceFromStimulationStartMode(
            DeviceID deviceId, 
            StimulatorMEA2100.enStartMode mode, 
            bool isArtifactSuppressionTrigger)
        {
            // This default survives for ScuHeadstageOrControllerTrigger, for Feedback2 and higher,
            // for unlisted modes, and for amplifier triggers that match no branch.
            SCUDigitalSourceEnumNet result = SCUDigitalSourceEnumNet.enSCUUndefined;
            switch (mode)
            {
                case StimulatorMEA2100.enStartMode.AmplifierTriggerIn:
                    // If the flag is set but the device is not an SCU multi-instance, control
                    // falls through to the later branches rather than returning undefined.
                    if (isArtifactSuppressionTrigger && deviceId.IsScuMultiInstance())
                    {
                        int headstageIndex = deviceId.GetScuMultiInstanceHeadstageConnectorIndex();
                        // Adding an int to an enum moves its underlying value by that many steps.
                        // Headstage connector index 2, for example, yields the member two places
                        // after enSCUHS1Trig1. The index is not range-checked here, so the result
                        // is simply whatever lies that far along.
                        result = SCUDigitalSourceEnumNet.enSCUHS1Trig1 + headstageIndex;
                    }
                    else if (deviceId.IsMe2100OrMea2100LpMultiInstance())
                    {
                        // The same SCU connector-index query is used for this device type too, and
                        // the index is combined with the serial suffix below.
                        int headstageIndex = deviceId.GetScuMultiInstanceHeadstageConnectorIndex();
                        if (deviceId.SerialNumber.EndsWith("-A"))
                        {
                            result = SCUDigitalSourceEnumNet.enSCUHS1Trig1 + headstageIndex;
                        }
                        else if (deviceId.SerialNumber.EndsWith("-B"))
                        {
                            // The "-B" half starts one full block of MaxNumberOfMe2100Headstages
                            // after the "-A" block. Headstage index 1 on "-B" therefore yields
                            // enSCUHS1Trig1 + 1 + MaxNumberOfMe2100Headstages. A serial ending in
                            // neither suffix leaves the value undefined.
                            result = SCUDigitalSourceEnumNet.enSCUHS1Trig1 + headstageIndex + Me2100ScuSettings.MaxNumberOfMe2100Headstages;
                        }
                    }
                    else if (deviceId.SerialNumber.EndsWith("-A"))
                    {
                        if (deviceId.GetDeviceConfigVirtualDevice() == 0)
                        {
                            result = SCUDigitalSourceEnumNet.enSCUHS1Trig1;
                        }
                    }
                    else if (deviceId.SerialNumber.EndsWith("-B"))
                    {
                        if (deviceId.GetDeviceConfigVirtualDevice() == 0)
                        {
                            // This uses the same block offset as the multi-instance "-B" case,
                            // with a headstage index of 0.
                            result = SCUDigitalSourceEnumNet.enSCUHS1Trig1 + Me2100ScuSettings.MaxNumberOfMe2100Headstages;
                        }
                    }
                    break;

                // Unlike the mapper above, the SCU enum counts inputs from 0, so each digital
                // input keeps its own number: DigitalIn5 becomes enSCUDigitalIn5.
                case StimulatorMEA2100.enStartMode.DigitalIn0:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn0;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn1:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn1;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn2:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn2;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn3:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn3;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn4:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn4;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn5:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn5;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn6:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn6;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn7:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn7;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn8:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn8;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn9:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn9;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn10:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn10;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn11:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn11;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn12:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn12;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn13:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn13;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn14:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn14;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn15:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn15;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn16:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn16;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn17:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn17;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn18:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn18;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn19:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn19;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn20:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn20;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn21:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn21;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn22:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn22;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn23:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn23;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn24:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn24;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn25:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn25;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn26:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn26;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn27:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn27;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn28:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn28;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn29:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn29;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn30:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn30;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn31:
                    result = SCUDigitalSourceEnumNet.enSCUDigitalIn31;
                    break;
                // Only two feedback modes have SCU counterparts. Feedback2 through Feedback7 reach
                // the default case and return enSCUUndefined.
                case StimulatorMEA2100.enStartMode.Feedback0:
                    result = SCUDigitalSourceEnumNet.enSCUFBTrig01;
                    break;
                case StimulatorMEA2100.enStartMode.Feedback1:
                    result = SCUDigitalSourceEnumNet.enSCUFBTrig02;
                    break;
                // Listed explicitly, but like the default it leaves enSCUUndefined in place.
                case StimulatorMEA2100.enStartMode.ScuHeadstageOrControllerTrigger:
                default:
                    break;
            }
            // After the cast in CreateTriggerSourceScu, an enSCUUndefined result reaches callers
            // as the matching number in TriggerSourceEnumNet.
            return result;
        }

        /// <summary>
        /// This mapper mirrors the SCU one, but its amplifier-trigger rule is stricter and it has
        /// no multi-instance or flag handling.
        /// </summary>
        internal static MEA2100_256DigitalSourceEnumNet Mea2100_256DigitalSourceFromStimulationStartMode(DeviceID deviceId, StimulatorMEA2100.enStartMode mode)
        {
            // The default is this enum's own enSCUUndefined member, which is returned whenever no
            // case assigns a value.
            MEA2100_256DigitalSourceEnumNet result = MEA2100_256DigitalSourceEnumNet.enSCUUndefined;

            switch (mode)
            {
                case StimulatorMEA2100.enStartMode.AmplifierTriggerIn:
                    // Only index 0 can produce a landmark. Any other headstage index or virtual
                    // device leaves the result undefined, whatever the serial suffix is.
                    if(deviceId.GetHeadstageIndexOrVirtualDevice() == 0)
                    {
                        // "-A" and "-B" select different landmark members, enSCULandmark1 and
                        // enSCULandmark3. A serial ending in neither stays undefined even at index
                        // 0.
                        if(deviceId.SerialNumber.EndsWith("-A"))
                        {
                            result = MEA2100_256DigitalSourceEnumNet.enSCULandmark1;
                        }
                        else if(deviceId.SerialNumber.EndsWith("-B"))
                        {
                            result = MEA2100_256DigitalSourceEnumNet.enSCULandmark3;
                        }

                    }
                    break;

                // Digital inputs keep their zero-based number, as in the SCU mapper: DigitalIn0
                // maps to enDigitalIn0.
                case StimulatorMEA2100.enStartMode.DigitalIn0:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn0;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn1:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn1; 
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn2:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn2;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn3:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn3;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn4:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn4;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn5:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn5;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn6:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn6;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn7:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn7;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn8:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn8;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn9:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn9;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn10:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn10;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn11:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn11;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn12:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn12;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn13:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn13;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn14:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn14;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn15:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn15;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn16:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn16;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn17:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn17;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn18:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn18;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn19:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn19;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn20:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn20;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn21:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn21;
                    break;

                // The zero-based one-to-one numbering continues through DigitalIn31.
                case StimulatorMEA2100.enStartMode.DigitalIn22:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn22;
                    break;              
                case StimulatorMEA2100.enStartMode.DigitalIn23:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn23;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn24:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn24;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn25:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn25;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn26:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn26;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn27:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn27;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn28:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn28;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn29:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn29;
                    break;
                case StimulatorMEA2100.enStartMode.DigitalIn30:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn30;
                    break;

                case StimulatorMEA2100.enStartMode.DigitalIn31:
                    result = MEA2100_256DigitalSourceEnumNet.enDigitalIn31;
                    break;
                // As in the SCU mapper, only the first two feedback modes are mapped, and the rest
                // fall to the default.
                case StimulatorMEA2100.enStartMode.Feedback0:
                    result = MEA2100_256DigitalSourceEnumNet.enSCUFBTrig01;
                    break;
                case StimulatorMEA2100.enStartMode.Feedback1:
                    result = MEA2100_256DigitalSourceEnumNet.enSCUFBTrig02;
                    break;


                // ScuHeadstageOrControllerTrigger has no case of its own here, but it still
                // reaches this default and returns undefined, like the other two mappers.
                default:
                    break;
            }
            // The CreateTriggerSourceBetaScreen caller casts this value numerically, so it becomes
            // the TriggerSourceEnumNet member with the same underlying value, if one exists.
            return result;
        }
    }
}
