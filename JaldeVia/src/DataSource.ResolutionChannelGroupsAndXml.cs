/*
 * Reads the connected device's calibration values for the electrode and analog groups into
 * Property: resolution per digit, unit, ADC zero, data format, bit count, hardware ranges and
 * driver version. It works out per-family channel counts and passes them to AdcChannelGroups. It
 * also offers small headstage-power and IO-voltage queries that open the device connection only
 * when needed, and it writes and reads the settings objects as XML. The shared state is meaDevice,
 * DeviceID, Property, AdcChannelGroups and the settings objects. FromXmlAttributes replaces all of
 * those settings objects before it parses.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Branelor.Usb;
using Branelor.DeviceTools;
using Branelor.DeviceList;

namespace JaldeVia
{
    public partial class DataSource : IDisposable
    {
        /// <summary>
        /// Queries the electrode group first, then the analog group, each in the order resolution,
        /// unit, ADC zero, and stores each result in Property as it arrives. Only a failed
        /// electrode resolution with no usable fallback ends the method early with a fail result.
        /// The return codes of the unit, zero, format and bit calls are not checked. The method
        /// reaches the OK result even when the range calls report nonzero codes.
        /// </summary>
        private DeviceResult GetResolution()
        {
            // Both units are passed by ref further down, so they must be definitely assigned; they
            // start at the enum's default value.
            AnalogUnitEnumNet analogGroupAnalogUnitEnumNet = default(AnalogUnitEnumNet);
            AnalogUnitEnumNet electrodeAnalogUnitEnumNet = default(AnalogUnitEnumNet);
            int analogGroupNumerator;
            int analogGroupDenominator;
            // A nonzero return code means failure; the electrode resolution decides whether the
            // method can go on at all.
            uint res = meaDevice.GetResolutionPerDigit(
                (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ELECTRODE,
                out analogGroupNumerator, out analogGroupDenominator);
            if (res != 0)
            {
                // For the USB-ME family the analog group's resolution is taken for the electrode
                // group as well, and a second failure ends the method.
                if (DeviceID.IsUsbMeDevice())
                {
                    res = meaDevice.GetResolutionPerDigit(
                        (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG,
                        out analogGroupNumerator, out analogGroupDenominator);
                    if (res != 0)
                    {
                        return DeviceResult.CreateFailResult("Failed to get resolution per digit. Unit: "
                            + analogGroupDenominator.ToString());
                    }
                }
                // At the moment ME2100 does not provide a correct DLL value.
                // We hardcode value, until fw is updated.
                else if (DeviceID.IsMe2100Device() || DeviceID.IsBetaScreenDevice())
                {
                    // The numerator and denominator are stored unchanged as a pair by
                    // SetResolutionPerDigitElectrodeGroup below, just as if they had come from the
                    // device.
                    analogGroupNumerator = 27418136;
                    analogGroupDenominator = 15;
                }
                else
                {
                    return DeviceResult.CreateFailResult("Failed to get resolution per digit. Unit: "
                        + analogGroupDenominator.ToString());
                }
            }
            // Every trace line in this method carries the same "Ci64: " prefix, so one filter
            // finds the whole calibration sequence.
            string info = String.Format("GetResolutionPerDigit: {0} {1}", analogGroupNumerator, analogGroupDenominator);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            // The electrode unit read here is used twice: with the resolution just below, and
            // later with the electrode hardware ranges in SetRangesElectrodeGroup, so it must be
            // read before the range section.
            meaDevice.GetAnalogValueUnit(
                (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(),
                DacqGroupChannelEnumNet.SINGLE_ELECTRODE,
                ref electrodeAnalogUnitEnumNet);
            info = String.Format("GetAnalogValueUnit: {0}", electrodeAnalogUnitEnumNet);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            // The resolution pair and its unit are stored together; the variables are reused for
            // the analog group afterwards, so this store has to come first.
            Property.SetResolutionPerDigitElectrodeGroup(analogGroupNumerator, analogGroupDenominator, electrodeAnalogUnitEnumNet);
            int adcZeroElectrodeGroup;
            meaDevice.GetAdcZero(
                (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(),
                DacqGroupChannelEnumNet.SINGLE_ELECTRODE,
                out adcZeroElectrodeGroup);
            info = String.Format("GetAdcZero: {0}", adcZeroElectrodeGroup);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            Property.AdcZeroElectrodeGroup = adcZeroElectrodeGroup;

            // Analog Group
            meaDevice.GetResolutionPerDigit((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out analogGroupNumerator, out analogGroupDenominator);
            // The numerator and denominator variables now hold the analog group's values, and the
            // return code of that call is ignored. The electrode values were already stored above,
            // so overwriting them here does not change the electrode group in Property.
            info = String.Format("Anaolog: GetResolutionPerDigit: {0} {1}", analogGroupNumerator, analogGroupDenominator);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            meaDevice.GetAnalogValueUnit(
                (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(),
                DacqGroupChannelEnumNet.SINGLE_ANALOG,
                ref analogGroupAnalogUnitEnumNet);
            info = String.Format("Analog GetAnalogValueUnit: {0}", analogGroupAnalogUnitEnumNet);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            // The analog unit is kept in its own variable because SetRangesAnalogGroup needs it
            // again after the electrode ranges are handled.
            Property.SetResolutionPerDigitAnalogGroup(analogGroupNumerator, analogGroupDenominator, analogGroupAnalogUnitEnumNet);
            int adcZeroAnalogGroup;
            meaDevice.GetAdcZero(
                (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(),
                DacqGroupChannelEnumNet.SINGLE_ANALOG,
                out adcZeroAnalogGroup);
            info = String.Format("Analog GetAdcZero: {0}", adcZeroAnalogGroup);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            Property.AdcZeroAnalogGroup = adcZeroAnalogGroup;

            // Get data format
            int dataFormat;
            // The same dataFormat variable is reused for the analog group further down, so each
            // value is stored in Property straight after it is read.
            meaDevice.GetDataFormat((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ELECTRODE, out dataFormat);
            info = String.Format("GetDataFormat HS: {0}", dataFormat);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            Property.DataFormatElectrodeGroup = dataFormat;
            int numberOfDataBits;
            meaDevice.GetNumberOfDataBits((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ELECTRODE, out numberOfDataBits);
            info = String.Format("GetNumberOfDataBits HS: {0}", numberOfDataBits);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            // On MC card devices the value stored as the electrode bit count is the data format
            // just read, not numberOfDataBits; all other devices store the reported bit count.
            Property.NumberOfDataBitsElectrodeGroup = DeviceID.IsMcCardDevice() ? dataFormat : numberOfDataBits;     // Bugfix for MC Card Long/Int data.
            meaDevice.GetDataFormat((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out dataFormat);
            info = String.Format("GetDataFormat IFB: {0}", dataFormat);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            Property.DataFormatAnalogGroup = dataFormat;
            meaDevice.GetNumberOfDataBits((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out numberOfDataBits);
            info = String.Format("GetNumberOfDataBits IFB: {0}", numberOfDataBits);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            // The same MC card substitution applies to the analog group.
            Property.NumberOfDataBitsAnalogGroup = DeviceID.IsMcCardDevice() ? dataFormat : numberOfDataBits;   // Bugfix for MC Card Long/Int data.

            // Electrode and analog ranges.
            uint res1, res2;
            // Each range call fills an electrode-side and an analog-side value at once. These four
            // variables are reused for both groups, and the electrode results are stored before
            // the analog queries overwrite them.
            int electrodeHardwareRangeMin, electrodeHardwareRangeMax, analogHardwareRangeMin, analogHardwareRangeMax;
            // Electrode range.
            res1 = meaDevice.GetHardwareMinRange((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ELECTRODE, out electrodeHardwareRangeMin, out analogHardwareRangeMin);
            // res1 and res2 keep separate status codes so that the minimum and the maximum can
            // each fall back on their own.
            res2 = meaDevice.GetHardwareMaxRange((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ELECTRODE, out electrodeHardwareRangeMax, out analogHardwareRangeMax);
            // If ranges could not be determined, use HW Channel ID for analog unit.
            // SCU HS 2 or 4/8 respectively.
            if (res1 != 0 && DeviceID.IsUsbMeDevice())
            {
                // The retry asks the SINGLE_ANALOG group on USB-ME devices, and res1 then reflects
                // that retry rather than the first call.
                res1 = meaDevice.GetHardwareMinRange((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out electrodeHardwareRangeMin, out analogHardwareRangeMin);
            }
            if (res2 != 0 && DeviceID.IsUsbMeDevice())
            {
                res2 = meaDevice.GetHardwareMaxRange((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out electrodeHardwareRangeMax, out analogHardwareRangeMax);
            }
            // GetHardwareMinRange/GetHardwareMaxRange might not deliver good results for W2100. We scale the values then.
            if (DeviceID.IsW2100Device())
            {
                // Scaling is applied only to values the call delivered successfully. Integer
                // division truncates toward zero: 1000 / 256 gives 3 and -1000 / 256 gives -3. The
                // analog-side values are left unscaled.
                if (res1 == 0)
                {
                    // Convert HW ADU to uV using the electrode resolution.
                    electrodeHardwareRangeMin = electrodeHardwareRangeMin / 256;
                }
                if (res2 == 0)
                {
                    // Convert HW ADU to uV using the electrode resolution.
                    electrodeHardwareRangeMax = electrodeHardwareRangeMax / 256;
                }
            }
            info = String.Format("GetHardwareMinRange, GetHardwareMaxRange HS: {0} {1} {2} {3}", electrodeHardwareRangeMin, analogHardwareRangeMin, electrodeHardwareRangeMax, analogHardwareRangeMax);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            // The electrode unit read earlier goes in with the four range values.
            Property.SetRangesElectrodeGroup(electrodeHardwareRangeMin, analogHardwareRangeMin, electrodeHardwareRangeMax, analogHardwareRangeMax, electrodeAnalogUnitEnumNet);
            // Analog range.
            res1 = meaDevice.GetHardwareMinRange((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out electrodeHardwareRangeMin, out analogHardwareRangeMin);
            res2 = meaDevice.GetHardwareMaxRange((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out electrodeHardwareRangeMax, out analogHardwareRangeMax);
            // If ranges could not be determined, use adapter.
            // SCU Adapter or IF-Board Analog port.
            if (res1 != 0 && DeviceID.IsUsbMe64Device() && DeviceID.IsUsbMeDevice())      // Fix for USB-ME64-DG; it delivered valid ranges for the adapter now (Software Revision > 2.8.14429).
            {
                // The retries below request the same SINGLE_ANALOG group as the first call. The
                // minimum is retried only when the device is both USB-ME64 and USB-ME, while the
                // maximum is retried for any USB-ME device.
                res1 = meaDevice.GetHardwareMinRange((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out electrodeHardwareRangeMin, out analogHardwareRangeMin);
            }
            if (res2 != 0 && DeviceID.IsUsbMeDevice())
            {
                res2 = meaDevice.GetHardwareMaxRange((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex(), DacqGroupChannelEnumNet.SINGLE_ANALOG, out electrodeHardwareRangeMax, out analogHardwareRangeMax);
            }
            info = String.Format("GetHardwareMinRange, GetHardwareMaxRange IFB: {0} {1} {2} {3}", electrodeHardwareRangeMin, analogHardwareRangeMin, electrodeHardwareRangeMax, analogHardwareRangeMax);
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            // The analog unit read earlier goes in here, so the two groups can carry different
            // units.
            Property.SetRangesAnalogGroup(electrodeHardwareRangeMin, analogHardwareRangeMin, electrodeHardwareRangeMax, analogHardwareRangeMax, analogGroupAnalogUnitEnumNet);
            // Driver version
            DriverVersionNet driverVersion = meaDevice.GetVersion();
            info = "GetVersion";
            System.Diagnostics.Trace.TraceInformation("Ci64: " + info);
            // Only the version string for FIRMWARE_DESTINATION_DL is kept in Property.
            Property.DriverVersion = driverVersion.GetVersionString(CFirmwareDestinationNet.FIRMWARE_DESTINATION_DL);
            // Reached whenever the electrode resolution was obtained, whatever codes the later
            // queries returned.
            return DeviceResult.CreateOkResult();
        }

        /// <summary>
        /// Configures the ADC channel groups.
        /// </summary>
        /// <param name="totAdcChan">Total number of ADC channels.</param>
        /// <param name="numHwChan">Total number of hw channels.</param>
        private void ConfigureChannelGroups(int totAdcChan,int numHwChan)
        {
            // The realtime feedback flag decides whether families that reserve a digital channel
            // set numDigAdcChan to 1 or 0; it is also passed to ChannelGroupData.
            bool rt = DeviceID.IsRealtimeFeedbackAvailable();

            // Default split used when a branch below does not override it: the IF channel count
            // goes to the analog group and the rest to the electrode group. For example,
            // totAdcChan 64 with ChannelCountIF 4 gives 60 electrode and 4 analog channels.
            int numElecAdcChan = totAdcChan - DeviceID.PropDeviceConfig.ChannelCountIF;
            int numAnalogAdcChan = DeviceID.PropDeviceConfig.ChannelCountIF;
            // These three counts are assigned in every branch below, including the final else,
            // which lets the compiler accept their use in ChannelGroupData.
            int numHwElecChan;
            int numDigAdcChan;
            int numInAdcChan;
            // Counts set to zero here stay zero for every family that does not assign them.
            int numIfbAdcChan = 0;

            int numStgnAdcChan = 0;
            int numStgmAdcChan = 0;
            int numStgmInAdcChan = 0;
            int numAuxAdcChan = 0;
            //handle dynamic hws
            if (DeviceID.IsMea21Device() || DeviceID.IsMea21LiteDevice() )
            {
                numInAdcChan = 3;
                numDigAdcChan = rt ? 1 : 0;
                // The electrode hardware channels are whatever remains after the digital and input
                // channels; for example numHwChan 8 with realtime feedback gives 8 - 1 - 3 = 4.
                numHwElecChan = numHwChan - numDigAdcChan - numInAdcChan;
            }
            else if (DeviceID.IsMea21_256Device())
            {
                // The input count comes from matching numHwChan - 1 against fixed values, and any
                // unmatched count keeps 2. With realtime feedback, numHwChan 14 matches 13, giving
                // 12 inputs, 1 digital channel and 14 - 1 - 12 = 1 electrode hardware channel.
                // Without it, numHwChan 13 matches 12, giving 12 inputs and 1 electrode hardware
                // channel.
                if (rt)
                {
                    numDigAdcChan = 1;
                    numInAdcChan = 2;
                    if (numHwChan - 1 == 3)
                        numInAdcChan = 2;
                    if (numHwChan - 1 == 13)
                        numInAdcChan = 12;
                    if (numHwChan - 1 == 19)
                        numInAdcChan = 18;
                }
                else
                {
                    numDigAdcChan = 0;
                    numInAdcChan = 2;
                    if (numHwChan - 1 == 2)
                        numInAdcChan = 2;
                    if (numHwChan - 1 == 12)
                        numInAdcChan = 12;
                    if (numHwChan - 1 == 18)
                        numInAdcChan = 18;
                }
                numHwElecChan = numHwChan - numDigAdcChan - numInAdcChan;
            }
            else if (DeviceID.IsScuDevice())
            {
                numInAdcChan = 8;
                numIfbAdcChan = 4;
                numDigAdcChan = rt ? 1 : 0;
                // The IF board channels are also subtracted; for example numHwChan 14 with
                // realtime feedback leaves 14 - 1 - 8 - 4 = 1.
                numHwElecChan = numHwChan - numDigAdcChan - numInAdcChan - numIfbAdcChan;
            }
            else if (DeviceID.IsMcCardDevice())
            {
                // Fixed counts of 60 electrode and 3 analog channels are used regardless of
                // totAdcChan.
                numElecAdcChan = 60;
                numAnalogAdcChan = 3;
                numHwElecChan = numHwChan;
                numDigAdcChan = 0;
                numInAdcChan = 0;
            }
            else if (DeviceID.IsWirelessDevice())
            {
                // Every ADC channel is counted as an electrode channel and no analog group is
                // created.
                numElecAdcChan = totAdcChan;//wpa dont have additional digital or analog channels
                numAnalogAdcChan = 0;
                numHwElecChan = numHwChan;
                numDigAdcChan = 0;
                numInAdcChan = 0;
            }
            else if (DeviceID.IsUsbMeDevice())
            {
                // USB-ME models other than those named below keep the default electrode/analog
                // split computed at the top.
                numHwElecChan = numHwChan;
                numDigAdcChan = 0;
                numInAdcChan = 0;
                if ( DeviceID.IsUsbMe256Device() || DeviceID.IsUsbMe128Device() || DeviceID.IsUsbMe64Device() )
                {
                    // These counts come from the class-level totalNumElectrodeChannels and
                    // numAnalogChannels rather than from totAdcChan.
                    numElecAdcChan = totalNumElectrodeChannels - numAnalogChannels;
                    numAnalogAdcChan = numAnalogChannels;
                }
                else if ( DeviceID.IsUsbMe32Device() )
                {
                    numElecAdcChan = 32;
                    numAnalogAdcChan = 0;
                }
                else if (DeviceID.IsUsbMe16Device())
                {
                    numElecAdcChan = 16;
                    numAnalogAdcChan = 0;
                }
            }
            else if (DeviceID.IsCi4600VDIDevice())
            {
                numElecAdcChan = totAdcChan;
                numAnalogAdcChan = 0;
                numHwElecChan = numHwChan;
                numDigAdcChan = 0;
                numInAdcChan = 0;
            }
            else if (DeviceID.IsW2100Device())
            {
                // With totAdcChan 128 this gives 128 - 40 - 8 = 80 electrode channels; the
                // remaining counts are fixed per family.
                numElecAdcChan = totAdcChan - 40 - 8;//128 - 40 - 8;
                numAnalogAdcChan = 8;
                numHwElecChan = 1;
                numDigAdcChan = rt ? 1 : 0;
                numInAdcChan = 4;
                numIfbAdcChan = 0;

                numStgnAdcChan = 4;
                numStgmAdcChan = 12;
                numStgmInAdcChan = 12;
                numAuxAdcChan = 8;

                // Hardware channel IDs are set here before InitAllGroups runs, with totAdcChan -
                // 40 as the first count rather than numElecAdcChan.
                AdcChannelGroups.SetHwChannelIDs(totAdcChan - 40, 8, 1, DeviceID.IsRealtimeFeedbackAvailable() ? 1 : 0, 4, 0, 4, 12, 12, 8, 0);
            }
            else if ( DeviceID.IsMea256Device() )
            {
                numElecAdcChan = totAdcChan;
                numAnalogAdcChan = 0;
                numHwElecChan = numHwChan;
                numDigAdcChan = 0;
                numInAdcChan = 0;
            }
            else
            {
                // Unrecognized families keep the default electrode/analog split and get no
                // hardware, digital or input channels.
                numHwElecChan = 0;
                numDigAdcChan = 0;
                numInAdcChan = 0;
            }

            // The arguments are positional and must follow the constructor's order. The stg and
            // aux counts are nonzero only in the W2100 branch.
            ChannelGroupData cgd = new ChannelGroupData(
                numElecAdcChan,
                numAnalogAdcChan,
                numHwElecChan,
                rt,
                numDigAdcChan,
                numInAdcChan,
                numIfbAdcChan,
                numStgnAdcChan,
                numStgmAdcChan,
                numStgmInAdcChan,
                numAuxAdcChan);

            // The group collection is rebuilt from the counts in ChannelGroupData; SetHsChannelIds
            // reads its electrode group size, so it has to run afterwards.
            AdcChannelGroups.InitAllGroups(this.AdcChannelGroups, cgd);

            // deviceID info for handling recording of a second hs (handling only implemented for storyboard2)
            if (DeviceID.IsScuDevice())
                SetHsChannelIds(rt);
        }

        /// <summary>
        /// Copies the electrode group size into one of the headstage channel counts. With realtime
        /// feedback it always goes to HS1; otherwise a serial number ending in "-B" selects HS2 and
        /// any other serial selects HS1. It reads the group built by InitAllGroups, so it must be
        /// called after that.
        /// </summary>
        void SetHsChannelIds(bool rt)
        {
            if (rt)
            {
                DeviceID.PropDeviceConfig.ChannelCountHS1 = this.AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels;
                return;
            }

            if (DeviceID.SerialNumber.EndsWith("-B"))
                DeviceID.PropDeviceConfig.ChannelCountHS2 = this.AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels;
            else
                DeviceID.PropDeviceConfig.ChannelCountHS1 = this.AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels;
        }
        /// <summary>
        /// Sets the HW channel ids at once, without loops. For debugging purposes.
        /// </summary>
        /// <param name="totAdcChan">Total number of ADC channels.</param>
        /// <param name="numHwChan">Total number of hw channels.</param>
        private void SetHwChannelIds(int totAdcChan, int numHwChan)
        {
            // Applies the same per-family rules as ConfigureChannelGroups, but passes the counts
            // straight to SetHwChannelIDs as eleven positional integers. The MEA21 case subtracts
            // the 3 inputs and, with realtime feedback, the digital channel, so numHwChan 8 gives
            // 4 electrode hardware channels.
            if (DeviceID.IsMea21Device() || DeviceID.IsMea21LiteDevice())
            {
                if (DeviceID.IsRealtimeFeedbackAvailable())
                    AdcChannelGroups.SetHwChannelIDs(totAdcChan, DeviceID.PropDeviceConfig.ChannelCountIF, numHwChan - 1 - 3, 1, 3, 0, 0, 0, 0, 0, 0);
                else
                    AdcChannelGroups.SetHwChannelIDs(totAdcChan, DeviceID.PropDeviceConfig.ChannelCountIF, numHwChan - 3, 0, 3, 0, 0, 0, 0, 0, 0);
            }
            else if (DeviceID.IsMea21_256Device())
            {
                // The number of ADCs is derived exactly as the input count is in
                // ConfigureChannelGroups, and any unmatched hardware count keeps 2.
                int numberOfAdcs;
                if (DeviceID.IsRealtimeFeedbackAvailable())
                {
                    numberOfAdcs = 2;
                    if (numHwChan - 1 == 3)
                        numberOfAdcs = 2;
                    if (numHwChan - 1 == 13)
                        numberOfAdcs = 12;
                    if (numHwChan - 1 == 19)
                        numberOfAdcs = 18;
                    // For example numHwChan 20 with realtime feedback matches 19 and gives 18
                    // ADCs, leaving 20 - 1 - 18 = 1 electrode hardware channel.
                    AdcChannelGroups.SetHwChannelIDs(totAdcChan, DeviceID.PropDeviceConfig.ChannelCountIF, numHwChan - 1 - numberOfAdcs, 1, numberOfAdcs, 0, 0, 0, 0, 0, 0);
                }
                else
                {
                    numberOfAdcs = 2;
                    if (numHwChan - 1 == 2)
                        numberOfAdcs = 2;
                    if (numHwChan - 1 == 12)
                        numberOfAdcs = 12;
                    if (numHwChan - 1 == 18)
                        numberOfAdcs = 18;

                    AdcChannelGroups.SetHwChannelIDs(totAdcChan, DeviceID.PropDeviceConfig.ChannelCountIF, numHwChan - numberOfAdcs, 0, numberOfAdcs, 0, 0, 0, 0, 0, 0);
                }
            }
            else if (DeviceID.IsScuDevice())
            {
                //changed compareportNUmber to searialnumber suffix matching due to max port number of W2100
                if (DeviceID.IsRealtimeFeedbackAvailable())
                {
                    // The electrode group size is read straight after SetHwChannelIDs, so HS1
                    // receives the count this call produced.
                    AdcChannelGroups.SetHwChannelIDs(totAdcChan, DeviceID.PropDeviceConfig.ChannelCountIF, numHwChan - 1 - 8 - 4, 1, 8, 4, 0, 0, 0, 0, 0);
                    DeviceID.PropDeviceConfig.ChannelCountHS1 = this.AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels;
                }
                else
                {
                    AdcChannelGroups.SetHwChannelIDs(totAdcChan, DeviceID.PropDeviceConfig.ChannelCountIF, numHwChan - 8 - 4, 0, 8, 4, 0, 0, 0, 0, 0);
                    // Without realtime feedback, the serial suffix chooses between HS2 and HS1, as
                    // in SetHsChannelIds.
                    if (DeviceID.SerialNumber.EndsWith("-B"))
                        DeviceID.PropDeviceConfig.ChannelCountHS2 = this.AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels;
                    else
                        DeviceID.PropDeviceConfig.ChannelCountHS1 = this.AdcChannelGroups.ElectrodeChannelGroup.NumberOfChannels;
                }
            }
            else if (DeviceID.IsMcCardDevice())
            {
                // MC card devices use a fixed total of 63 channels with 3 analog, whatever
                // totAdcChan is.
                AdcChannelGroups.SetHwChannelIDs(63, 3, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            else if (DeviceID.IsWirelessDevice())
            {
                AdcChannelGroups.SetHwChannelIDs(totAdcChan, 0, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            else if ( DeviceID.IsUsbMe256Device() )
            {
                // The USB-ME256, 128 and 64 branches all take their counts from the class-level
                // fields rather than from totAdcChan.
                AdcChannelGroups.SetHwChannelIDs(DataSource.totalNumElectrodeChannels, numAnalogChannels, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            else if ( DeviceID.IsUsbMe128Device() )
            {
                AdcChannelGroups.SetHwChannelIDs(DataSource.totalNumElectrodeChannels, numAnalogChannels, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            else if ( DeviceID.IsUsbMe64Device() )
            {
                AdcChannelGroups.SetHwChannelIDs(DataSource.totalNumElectrodeChannels, numAnalogChannels, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            else if ( DeviceID.IsUsbMe32Device() )
            {
                AdcChannelGroups.SetHwChannelIDs(32, 0, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            else if (DeviceID.IsUsbMe16Device())
            {
                AdcChannelGroups.SetHwChannelIDs(16, 0, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            else if (DeviceID.IsCi4600VDIDevice())
            {
                AdcChannelGroups.SetHwChannelIDs(totAdcChan, 0, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            else if (DeviceID.IsW2100Device())
            {
                // The arguments are the same literal counts used in the W2100 branch of
                // ConfigureChannelGroups.
                AdcChannelGroups.SetHwChannelIDs(totAdcChan - 40,
                    8,
                    1,
                    DeviceID.IsRealtimeFeedbackAvailable() ? 1 : 0,
                    4,
                    0,
                    4,
                    12,
                    12,
                    8,
                    0);
            }
            else if (DeviceID.IsMea256Device())
            {
                this.AdcChannelGroups.SetHwChannelIDs(totAdcChan, 0, numHwChan, 0, 0, 0, 0, 0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns the voltage of the IO Board.
        /// </summary>
        /// <returns>Voltage of the IO Board.</returns>
        public string GetIfbIOVoltage()
        {
            // "3.3 V" is also what is returned when the device reports a voltage matching neither
            // case; "N/A" is returned when there is no connected device or any exception is
            // raised.
            string result = "3.3 V";
            // The flag returned here is handed back to DisconnectIfNecessary at the end. No path
            // returns early, so the method always reaches that call, including after an exception
            // is caught.
            bool disconnect = ConnectIfNecessary();
            if (meaDevice != null && meaDevice.IsConnected())
            {
                try
                {
                    // A new interface-board function object is created per call around the current
                    // meaDevice; none is kept between calls.
                    var iob2 = new CInterfaceboard2FunctionNet(meaDevice);
                    var voltage = iob2.GetIoVoltage();
                    switch (voltage)
                    {
                        case IoVoltageEnumNet.Five_Volt:
                            result = "5 V";
                            break;
                        case IoVoltageEnumNet.Three3_Volt:
                            result = "3.3 V";
                            break;
                        default:
                            break;
                    }
                }
                catch(Exception)
                {
                    result = "N/A";
                }
            }
            else
            {
                result = "N/A";
            }
            DisconnectIfNecessary(disconnect);
            return result;
        }

        #region XML

        /// <summary>
        /// Produces indented XML without an XML declaration. The writer is disposed by the using
        /// block before the builder is read, which flushes any buffered output into sb.
        /// </summary>
        public string GetXmlString()
        {
            var sb = new StringBuilder();
            var settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = true
            };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                WriteXmlAttributes(writer);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one DataSource root holding DeviceID, Property, WpaSettings, W2100Settings and
        /// Me2100Settings in that order. FromXmlAttributes matches these elements by name, so their
        /// order is not needed for reading.
        /// </summary>
        private void WriteXmlAttributes(XmlWriter writer)
        {
            writer.WriteStartElement("DataSource");
            DeviceID.Write(writer);
            this.Property.Write(writer);
            this.WpaSettings.Write(writer);
            this.W2100Settings.Write(writer);
            this.Me2100Settings.Write(writer);
            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// All four SCU headstage methods follow the same pattern. The result is OK unless a
        /// CUsbExceptionNet is caught, so a missing or disconnected device still yields OK with the
        /// out value false. Exceptions of other types propagate out of the method without reaching
        /// DisconnectIfNecessary.
        /// </summary>
        public DeviceResult HasScuHsPowerSwitch(out bool hasPowerSwitch)
        {
            DeviceResult result = DeviceResult.CreateOkResult();
            bool disconnect = ConnectIfNecessary();
            // The out value is set before the connection check so it is assigned on every path,
            // including when no device is connected.
            hasPowerSwitch = false;
            if (meaDevice != null && meaDevice.IsConnected())
            {
                try
                {
                    CSCUFunctionNet scu = new CSCUFunctionNet(meaDevice);
                    hasPowerSwitch = scu.HasHSPowerSwitch();
                }
                catch (CUsbExceptionNet exc)
                {
                    result = DeviceResult.CreateFailResult("Error HasScuHsPowerSwitch: " + exc.Message);
                }
            }
            DisconnectIfNecessary(disconnect);
            return result;
        }

        public DeviceResult PowerScuHs(int hsIndex, bool power)
        {
            DeviceResult result = DeviceResult.CreateOkResult();
            bool disconnect = ConnectIfNecessary();
            if (meaDevice != null && meaDevice.IsConnected())
            {
                try
                {
                    CSCUFunctionNet scu = new CSCUFunctionNet(meaDevice);
                    // hsIndex is cast to uint, so a negative index becomes a large value; for
                    // example -1 becomes 4294967295.
                    scu.PowerHS((uint)hsIndex, power);
                }
                catch (CUsbExceptionNet exc)
                {
                    result = DeviceResult.CreateFailResult("Error PowerScuHs: " + exc.Message);
                }
            }
            DisconnectIfNecessary(disconnect);
            return result;
        }

        public DeviceResult IsScuHsPowered(int hsIndex, out bool isPowered)
        {
            DeviceResult result = DeviceResult.CreateOkResult();
            bool disconnect = ConnectIfNecessary();
            // Set to false first so that a disconnected device or a caught exception reports the
            // headstage as unpowered.
            isPowered = false;
            if (meaDevice != null && meaDevice.IsConnected())
            {
                try
                {
                    CSCUFunctionNet scu = new CSCUFunctionNet(meaDevice);
                    isPowered = scu.IsHSPowered((uint)hsIndex);
                }
                catch (CUsbExceptionNet exc)
                {
                    result = DeviceResult.CreateFailResult("Error IsScuHsPowered: " + exc.Message);
                }
            }
            DisconnectIfNecessary(disconnect);
            return result;
        }

        public DeviceResult IsScuHsAvailable(int hsIndex, out bool isAvailable)
        {
            DeviceResult result = DeviceResult.CreateOkResult();
            bool disconnect = ConnectIfNecessary();
            // Set to false first so that a disconnected device or a caught exception reports the
            // headstage as unavailable.
            isAvailable = false;
            if (meaDevice != null && meaDevice.IsConnected())
            {
                try
                {
                    CSCUFunctionNet scu = new CSCUFunctionNet(meaDevice);
                    isAvailable = scu.IsHeadstageAvailable((uint)hsIndex);
                }
                catch (CUsbExceptionNet exc)
                {
                    result = DeviceResult.CreateFailResult("Error IsScuHsAvailable: " + exc.Message);
                }
            }
            DisconnectIfNecessary(disconnect);
            return result;
        }

        #region FromXmlString
        /// <summary>
        /// The string is encoded to UTF-8 bytes and parsed from a memory stream, so the whole
        /// document is held in memory.
        /// </summary>
        public void FromXmlString(string xmlString)
        {
            XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xmlString)));
            FromXmlAttributes(reader);
        }

        void FromXmlAttributes(XmlReader reader)
        {
            // All five settings objects are replaced before parsing, so any element missing from
            // the XML leaves a fresh default object. Me2100Settings is built from the new
            // DeviceID's name before any DeviceID element has been read.
            this.DeviceID = new DeviceID();
            this.Property = new PropertyDataSource();
            this.WpaSettings = new WpaSettings();
            this.W2100Settings = new W2100Settings();
            this.Me2100Settings = new Me2100ScuSettings(this.DeviceID.DeviceName);
            
            // Parse the file.
            reader.MoveToContent();
            // Every node is visited, but only non-empty start elements with one of the five names
            // below are passed to a Read method; other node types and names are skipped.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Empty elements such as <DeviceID/> are skipped, so the matching object
                        // keeps its defaults.
                        if (!reader.IsEmptyElement && reader.IsStartElement())
                        {
                            if (reader.Name == "DeviceID")
                                this.DeviceID.Read(reader);

                            if (reader.Name == "PropertyDataSource")
                                this.Property.Read(reader);

                            if (reader.Name == "WPASettings")
                                this.WpaSettings.Read(reader);

                            if (reader.Name == "W2100Settings")
                                this.W2100Settings.Read(reader);

                            if (reader.Name == "Me2100Settings")
                            {
                                this.Me2100Settings.Read(reader);
                                // DeviceID receives a Copy of the settings only when a
                                // Me2100Settings element is present; otherwise
                                // DeviceID.Me2100Settings is not assigned here.
                                this.DeviceID.Me2100Settings = this.Me2100Settings.Copy();
                            }
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
