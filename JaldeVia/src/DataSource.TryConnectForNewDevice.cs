/*
 * Configures a newly opened acquisition device through the shared meaDevice handle and reports the
 * channel layout it will stream. TryConnectForNewDevice writes settings in a fixed sequence:
 * configuration, trigger, checksum, digital inputs, timestamps, voltage range, then a data mode
 * and channel or group selection chosen by device family and by the "-A"/"-B" serial suffix. Only
 * then does it read the resolution, set the electrode conversion factor and query the channel
 * layout. It writes shared DataSource state (Property, RawDataType, PhysicalUnitFactorsElectrodes,
 * WpaSettings) and reports failures through the DeviceResult out parameter.
 */
using System;
using Branelor.Usb;
using Branelor.DataStream;
using Branelor.DeviceTools;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO.Compression;
using System.Windows;


namespace JaldeVia
{
    public partial class DataSource: IDisposable
    {
        // ----------- private methods -------------
        #region initialization
        private (int, int, int) TryConnectForNewDevice(bool initalValuesShouldBeTakenFromDevice, bool busScan, out DeviceResult deviceResult)
        {
            // The count read from the hardware is stored first; the USB-ME and MC card branches
            // further down overwrite it, and the final else branch passes whatever value it holds
            // to SetNumberOfChannels.
            Trace.TraceInformation("Ci64: GetNumberOfHWADCChannels");
            uint retVal = meaDevice.HWInfo.GetNumberOfHWADCChannels(out int numberOfHWADCChannels);
            Property.NumberOfHardwareChannels = numberOfHWADCChannels;

            // The configuration reported by the device is compared, after subtracting one, with
            // the configured virtual-device count, and SetConfiguration runs only on a mismatch,
            // so a device that already matches is left untouched; e.g. a reported 2 against a
            // configured 1 makes no call.
            if (DeviceID.IsMea21Device() || DeviceID.IsMea21LiteDevice() || DeviceID.IsUsbMe128Device() || DeviceID.IsUsbMe256Device() || DeviceID.IsScuDevice())
                if ((byte)(meaDevice.GetConfiguration() - 1) != DeviceID.PropDeviceConfig.NumVirtualDevicesConfiguration)
                    meaDevice.SetConfiguration((byte)DeviceID.PropDeviceConfig.NumVirtualDevicesConfiguration);

           // For these families trigger mask and trigger period are reset to 0 on the virtual
           // device or headstage connector this DataSource is bound to; most device calls in this
           // method target that same index.
           if (DeviceID.IsMea21Device() || DeviceID.IsMea21LiteDevice() || DeviceID.IsMea21_256Device() || DeviceID.IsUsbMe256Device() || DeviceID.IsUsbMe128Device() || DeviceID.IsUsbMe64Device() || DeviceID.IsMcCardDevice() || DeviceID.IsScuDevice() || (DeviceID.IsPeltavikDevice()))
            {
                meaDevice.SetTriggerMaskValue(0, 0, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                meaDevice.SetTriggerPeriod(0, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
            }

            // Checksums are switched on before the layout is read at the end, where the checksum
            // channel count reported by GetChannelLayout is handed to
            // ChannelBlock.SetCheckChecksum.
            Trace.TraceInformation("Ci64: EnableChecksum");
            meaDevice.EnableChecksum(true, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());

            if (DeviceID.IsMea21Device() || DeviceID.IsMea21LiteDevice() || DeviceID.IsMea21_256Device() || DeviceID.IsPeltavikDevice())
            {
                // enable Ai01 (TTL), ioeu_vcmd, trigger line
                DigitalDatastreamEnableEnumNet digitalDatastreamEnable = DigitalDatastreamEnableEnumNet.IOEU_TTL_INPUT_ENABLE;
                // Which VCMD digital input is enabled depends on the serial number suffix: "-A"
                // enables CH1, "-B" enables CH2. For MEA21 and PELTAVIK the bit is only set for
                // connector index 0 or 1. A serial number with neither suffix gets only the TTL
                // and trigger bits.
                if (DeviceID.SerialNumber.EndsWith("-A"))
                {
                    if (DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() == 0)
                        digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.MEAUP_VCMD_IF_DIGITAL_INPUT_CH1_ENABLE;
                    else if (DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() == 1)
                        digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.MEAUP_VCMD_IF_DIGITAL_INPUT_CH1_ENABLE;
                }
                else if (DeviceID.SerialNumber.EndsWith("-B"))
                {
                    if (DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() == 0)
                        digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.MEAUP_IOEU_VCMD_IF_DIGITAL_INPUT_CH2_ENABLE;
                    else if (DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() == 1)
                        digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.MEAUP_IOEU_VCMD_IF_DIGITAL_INPUT_CH2_ENABLE;
                }
                // The trigger input bit is added only when DeviceID reports real-time feedback;
                // without it the device streams just TTL plus the VCMD input picked by the serial
                // suffix.
                if (DeviceID.IsRealtimeFeedbackAvailable())
                    digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.TRIGGER_INPUT_ENABLE;
                meaDevice.EnableDigitalIn(digitalDatastreamEnable, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
            }
            else if (DeviceID.IsScuDevice())
            {
                // enable Ai01 (TTL), ioeu_vcmd, trigger line
                DigitalDatastreamEnableEnumNet digitalDatastreamEnable = DigitalDatastreamEnableEnumNet.IOEU_TTL_INPUT_ENABLE;
                // Unlike the MEA21 branch above, the SCU branch sets the VCMD bit from the serial
                // suffix alone, whatever the connector index is.
                if (DeviceID.SerialNumber.EndsWith("-A"))
                    digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.MEAUP_VCMD_IF_DIGITAL_INPUT_CH1_ENABLE;
                else if (DeviceID.SerialNumber.EndsWith("-B"))
                    digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.MEAUP_IOEU_VCMD_IF_DIGITAL_INPUT_CH2_ENABLE;
                if (DeviceID.IsRealtimeFeedbackAvailable())
                    digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.TRIGGER_INPUT_ENABLE;
                meaDevice.EnableDigitalIn(digitalDatastreamEnable, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
            }
            else if (!DeviceID.IsW2100Device())
                meaDevice.EnableDigitalIn(true, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());

            // Timestamps are disabled here, so the timestamp channel count that GetChannelLayout
            // returns later, and that goes to SetCheckChecksum, reflects this setting.
            Trace.TraceInformation("Ci64: EnableTimestamp");
            meaDevice.EnableTimestamp(false, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());

            // get AbstractDevice.HWInfo.GetAvailableVoltageRangesInMilliVolt, AvailableVoltageRanges , sort it, take maximum available range and set it
            if (DeviceID.IsMcCardDevice())
            {
                // For MC card, USB-ME256 and USB-ME128 the hardware count read at the start is
                // replaced by totalNumElectrodeChannels; each of these branches then selects the
                // largest voltage range.
                Property.NumberOfHardwareChannels = totalNumElectrodeChannels;
                SetMaximumVoltageRangeByIndex();
            }
            else if (DeviceID.IsUsbMe256Device())
            {
                Property.NumberOfHardwareChannels = totalNumElectrodeChannels;
                SetMaximumVoltageRangeByIndex();
            }
            else if (DeviceID.IsUsbMe128Device())
            {
                Property.NumberOfHardwareChannels = totalNumElectrodeChannels;
                SetMaximumVoltageRangeByIndex();
            }
            else if (DeviceID.IsUsbMe64Device())
            {
                // The smaller USB-ME models use fixed counts one above the model number (64 gives
                // 65, 32 gives 33, 16 gives 17); a device reaching the final else branch passes
                // this count to SetNumberOfChannels.
                Property.NumberOfHardwareChannels = 65;
                SetMaximumVoltageRangeByIndex();
            }
            else if (DeviceID.IsUsbMe32Device())
            {
                Property.NumberOfHardwareChannels = 33;
                SetMaximumVoltageRangeByIndex();
            }
            else if (DeviceID.IsUsbMe16Device())
            {
                Property.NumberOfHardwareChannels = 17;
                SetMaximumVoltageRangeByIndex();
            }

            // enable ADC channels 0 to 63 (enable TTL, enable trigger and enable ioeu_vcmd)
            if (DeviceID.IsMea21Device() || DeviceID.IsMea21LiteDevice())
            {
                // FB_DATA_MODE makes the layout step at the end scale the analog count by two
                // thirds before channel groups are configured; this family delivers Int samples,
                // while only the final else branch uses UShort.
                meaDevice.SetDataMode(DataModeEnumNet.FB_DATA_MODE, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                RawDataType = enRawDataType.Int;
                // During a bus scan the HS1, HS2 and IF counts are summed into the third count
                // argument with the first two set to zero, and the feedback analog sources get the
                // HS1 count for ADC and the IF count for IOEU; e.g. HS1 60, HS2 0, IF 4 gives
                // SetNumberOfAnalogChannels(0, 0, 64, 0, index). Without a scan the four counts
                // are passed separately.
                if (busScan)
                {
                    meaDevice.SetNumberOfAnalogChannels(0, 0, (uint)(DeviceID.PropDeviceConfig.ChannelCountHS1 + DeviceID.PropDeviceConfig.ChannelCountHS2 + DeviceID.PropDeviceConfig.ChannelCountIF), 0, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                    meaDevice.MeaFeedbackFunctionNet.FeedbackSetAnalogSource(AnalogSourceEnumNet.ADCAnalogSource, (uint)DeviceID.PropDeviceConfig.ChannelCountHS1, 0);
                    meaDevice.MeaFeedbackFunctionNet.FeedbackSetAnalogSource(AnalogSourceEnumNet.IOEUAnalogSource, (uint)DeviceID.PropDeviceConfig.ChannelCountIF, 0);
                }
                else
                {
                    meaDevice.SetNumberOfAnalogChannels((uint)DeviceID.PropDeviceConfig.ChannelCountHS1, (uint)DeviceID.PropDeviceConfig.ChannelCountHS2, (uint)DeviceID.PropDeviceConfig.ChannelCountDSP, (uint)DeviceID.PropDeviceConfig.ChannelCountIF, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                }
            }
            else if (DeviceID.IsMea21_256Device() || DeviceID.IsPeltavikDevice())
            {
                // MEA21_256 and PELTAVIK use the same data mode and per-group counts as a non-scan
                // MEA21 connect; they have no bus-scan variant.
                meaDevice.SetDataMode(DataModeEnumNet.FB_DATA_MODE, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                RawDataType = enRawDataType.Int;
                meaDevice.SetNumberOfAnalogChannels((uint)DeviceID.PropDeviceConfig.ChannelCountHS1, (uint)DeviceID.PropDeviceConfig.ChannelCountHS2, (uint)DeviceID.PropDeviceConfig.ChannelCountDSP, (uint)DeviceID.PropDeviceConfig.ChannelCountIF, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
            }
            else if (DeviceID.IsScuDevice())
            {
                // The connector index is computed once and reused for the data mode and for every
                // group selection call in this branch.
                uint virtualDevice = (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

                // set data mode
                // BetaSCREEN is a special one which has a new datamode (72) that is absolutely the same as normal mode (74), only that all samples are delivered to the host (for developers only)
                meaDevice.SetDataMode(DeviceID.IsBetaScreenDevice() ? DataModeEnumNet.SCU_ALLTYPE_DATA_MODE : DataModeEnumNet.SCU_DATA_MODE, virtualDevice);
                RawDataType = enRawDataType.Int;

                // enable groups of ADCs to save
                CSCUFunctionNet scuFunctionNet = new CSCUFunctionNet(meaDevice);
                // Legacy acquisition mode is switched off before any group channel selection is
                // written through dacqGroupChannelSelectionNet.
                scuFunctionNet.SetDacqLegacyMode(false);

                CSCUDacqGroupChannelSelectionNet dacqGroupChannelSelectionNet = new CSCUDacqGroupChannelSelectionNet(meaDevice);

                // "-A" devices enable the internal impedance variants of groups A, B, C and F,
                // "-B" devices the external ones, each with configurationIndex 0 to 3 passed to
                // the EnableChannelsInGroup helper; a serial with neither suffix goes straight to
                // the IF group below.
                if (DeviceID.SerialNumber.EndsWith("-A"))
                {
                    int ChannnelCountInternalACA = 0;
                    {
                        // Each block scopes its own configurationIndex, so the same name can be
                        // declared again with the next value.
                        int configurationIndex = 0;
                        ChannnelCountInternalACA += EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_TypeA_Int_Impedance, configurationIndex, DeviceID, dacqGroupChannelSelectionNet, virtualDevice);
                    }
                    {
                        int configurationIndex = 1;
                        ChannnelCountInternalACA += EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_TypeB_Int_Impedance, configurationIndex, DeviceID, dacqGroupChannelSelectionNet, virtualDevice);
                    }
                    {
                        int configurationIndex = 2;
                        ChannnelCountInternalACA += EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_TypeC_Int_Impedance, configurationIndex, DeviceID, dacqGroupChannelSelectionNet, virtualDevice);
                    }
                    {
                        int configurationIndex = 3;
                        EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_TypeF_Int_Impedance, configurationIndex, DeviceID, dacqGroupChannelSelectionNet, virtualDevice);
                    }
                }
                else if (DeviceID.SerialNumber.EndsWith("-B"))
                {
                    {
                        int configurationIndex = 0;
                        EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_TypeA_Ext_Impedance, configurationIndex, DeviceID, dacqGroupChannelSelectionNet, virtualDevice);
                    }
                    {
                        int configurationIndex = 1;
                        EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_TypeB_Ext_Impedance, configurationIndex, DeviceID, dacqGroupChannelSelectionNet, virtualDevice);
                    }
                    {
                        int configurationIndex = 2;
                        EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_TypeC_Ext_Impedance, configurationIndex, DeviceID, dacqGroupChannelSelectionNet, virtualDevice);
                    }
                    {
                        int configurationIndex = 3;
                        EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_TypeF_Ext_Impedance, configurationIndex, DeviceID, dacqGroupChannelSelectionNet, virtualDevice);
                    }
                }

                // one group for the IF module
                List<bool> enableFlags = new List<bool>();
                // One true flag per IF channel; with ChannelCountIF of 0 an empty list is passed
                // to the IF group.
                for (int index = 0; index < DeviceID.PropDeviceConfig.ChannelCountIF; index++)
                    enableFlags.Add(true);
                dacqGroupChannelSelectionNet.EnableChannelsInGroup(SCUDacqGroupChannelEnumNet.Group_IOEU_VCMD_IF, enableFlags, virtualDevice);
            }
            else if (DeviceID.IsW2100Device())
            {
                // enable Ai01 (TTL), ioeu_vcmd, realtime input, feedback, features
                DigitalDatastreamEnableEnumNet digitalDatastreamEnable = DigitalDatastreamEnableEnumNet.IOEU_TTL_INPUT_ENABLE;
                // W2100 devices skip the digital input setup near the top of the method, so TTL,
                // plus the trigger input when real-time feedback exists, is enabled here instead.
                if (DeviceID.IsRealtimeFeedbackAvailable())
                    digitalDatastreamEnable |= DigitalDatastreamEnableEnumNet.TRIGGER_INPUT_ENABLE;
                meaDevice.EnableDigitalIn(digitalDatastreamEnable, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());

                // These eight lists collect absolute channel positions for each group kind and are
                // filled by CorrectIndexList in the loop below.
                List<int> hwAdcGroup1Indices = new List<int>();
                List<int> hwAdcGroup2Indices = new List<int>();
                List<int> groupIndices1 = new List<int>();
                List<int> groupIndices2 = new List<int>();
                List<int> groupIndices3 = new List<int>();
                List<int> groupIndices4 = new List<int>();
                List<int> groupIndices5 = new List<int>();
                List<int> groupIndices6 = new List<int>();

                RawDataType = enRawDataType.Int;
                // The combined data mode is set on virtual device 0 rather than on the connector
                // index; it later makes the layout step halve the analog count.
                meaDevice.SetDataMode(DataModeEnumNet.W2100_COMBINED_MODE, 0);
                // The flag list sizes fix how many channels each group enables:
                // ElectrodeChannelsPerHS electrode ADCs, 2 local control, 3 primary IO, 3
                // secondary IO, 2 DSP and 8 event channels.
                List<bool> enableFlagsHWADCGroup1 = new List<bool>();
                for (int index = 0; index < W2100ChannelConfiguration.ElectrodeChannelsPerHS; index++)
                    enableFlagsHWADCGroup1.Add(true);
                List<bool> enableFlagsHWADCGroup2 = new List<bool>();
                for (int index = 0; index < 2; index++)
                    enableFlagsHWADCGroup2.Add(true);
                List<bool> enableFlagsGroup2 = new List<bool>();
                for (int index = 0; index < 3; index++)
                    enableFlagsGroup2.Add(true);
                List<bool> enableFlagsGroup3 = new List<bool>();
                for (int index = 0; index < 3; index++)
                    enableFlagsGroup3.Add(true);
                List<bool> enableFlagsGroup4 = new List<bool>();
                for (int index = 0; index < 2; index++)
                    enableFlagsGroup4.Add(true);
                List<bool> enableFlagsEvent = new List<bool>();
                for (int index = 0; index < 8; index++)
                    enableFlagsEvent.Add(true);
                CW2100DacqGroupChannelSelectionNet dacqGroupChannelSelectionNet = new CW2100DacqGroupChannelSelectionNet(meaDevice);

                // Each configuration block advances the offset by ElectrodeChannelsPerHS + 1 + 1 +
                // 3 + 3 + 2; with 32 electrode channels that is 42 per block, so after four blocks
                // the offset is 168.
                int acccumulatedGroupChannelOffset = 0;
                for (int configurationIndex = 0; configurationIndex < 4; configurationIndex++)
                {
                    // CorrectIndexList appends to the lists, so across the four passes each list
                    // gathers indices from all four configuration blocks, e.g. hwAdcGroup1Indices
                    // holds 0..31, 42..73, 84..115 and 126..157.
                    CorrectIndexList(hwAdcGroup1Indices, acccumulatedGroupChannelOffset, enableFlagsHWADCGroup1.Count);
                    acccumulatedGroupChannelOffset += enableFlagsHWADCGroup1.Count;

                    // groupIndices2 and groupIndices3 take a single position per block; in block 0
                    // they get 32 and 33, and groupIndices4 to 6 then take 34..36, 37..39 and
                    // 40..41.
                    CorrectIndexList(groupIndices2, acccumulatedGroupChannelOffset, 1);
                    acccumulatedGroupChannelOffset += 1;

                    CorrectIndexList(groupIndices3, acccumulatedGroupChannelOffset, 1);
                    acccumulatedGroupChannelOffset += 1;

                    CorrectIndexList(groupIndices4, acccumulatedGroupChannelOffset, enableFlagsGroup2.Count);
                    acccumulatedGroupChannelOffset += enableFlagsGroup2.Count;

                    CorrectIndexList(groupIndices5, acccumulatedGroupChannelOffset, enableFlagsGroup3.Count);
                    acccumulatedGroupChannelOffset += enableFlagsGroup3.Count;

                    CorrectIndexList(groupIndices6, acccumulatedGroupChannelOffset, enableFlagsGroup4.Count);
                    acccumulatedGroupChannelOffset += enableFlagsGroup4.Count;
                }

                // The event and final single positions follow the last block: with the offset of
                // 168 from above, hwAdcGroup2Indices gets 168..175 and groupIndices1 gets 176.
                CorrectIndexList(hwAdcGroup2Indices, acccumulatedGroupChannelOffset, enableFlagsEvent.Count);
                acccumulatedGroupChannelOffset += enableFlagsEvent.Count;

                CorrectIndexList(groupIndices1, acccumulatedGroupChannelOffset, 1);

                // The same flag lists are reused for every group, and the DSP groups alternate
                // between HSI1 and HSI2 (block 0 HSI1 group 0, block 1 HSI2 group 0, block 2 HSI1
                // group 1, block 3 HSI2 group 1); a serial with neither suffix enables only the
                // digital input group below.
                if (DeviceID.SerialNumber.EndsWith("-A"))
                {
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ElectrodeADC_Group_0, enableFlagsHWADCGroup1);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_Ctrl_Local_Group_0, enableFlagsHWADCGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_IO_Primary_Group_0, enableFlagsGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_IO_Secondary_Group_0, enableFlagsGroup3);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SAHSI1_AnalogChannelDSP_Group_0, enableFlagsGroup4);

                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ElectrodeADC_Group_1, enableFlagsHWADCGroup1);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_Ctrl_Local_Group_1, enableFlagsHWADCGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_IO_Primary_Group_1, enableFlagsGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_IO_Secondary_Group_1, enableFlagsGroup3);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SAHSI2_AnalogChannelDSP_Group_0, enableFlagsGroup4);

                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ElectrodeADC_Group_2, enableFlagsHWADCGroup1);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_Ctrl_Local_Group_2, enableFlagsHWADCGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_IO_Primary_Group_2, enableFlagsGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_IO_Secondary_Group_2, enableFlagsGroup3);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SAHSI1_AnalogChannelDSP_Group_1, enableFlagsGroup4);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ElectrodeADC_Group_3, enableFlagsHWADCGroup1);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_Ctrl_Local_Group_3, enableFlagsHWADCGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_IO_Primary_Group_3, enableFlagsGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SA_ADU_IO_Secondary_Group_3, enableFlagsGroup3);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SAHSI2_AnalogChannelDSP_Group_1, enableFlagsGroup4);
                }
                else if (DeviceID.SerialNumber.EndsWith("-B"))
                {
                    // "-B" mirrors the "-A" sequence group for group with the SB identifiers.
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ElectrodeADC_Group_0, enableFlagsHWADCGroup1);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_Ctrl_Local_Group_0, enableFlagsHWADCGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_IO_Primary_Group_0, enableFlagsGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_IO_Secondary_Group_0, enableFlagsGroup3);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SBHSI1_AnalogChannelDSP_Group_0, enableFlagsGroup4);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ElectrodeADC_Group_1, enableFlagsHWADCGroup1);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_Ctrl_Local_Group_1, enableFlagsHWADCGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_IO_Primary_Group_1, enableFlagsGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_IO_Secondary_Group_1, enableFlagsGroup3);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SBHSI2_AnalogChannelDSP_Group_0, enableFlagsGroup4);

                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ElectrodeADC_Group_2, enableFlagsHWADCGroup1);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_Ctrl_Local_Group_2, enableFlagsHWADCGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_IO_Primary_Group_2, enableFlagsGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_IO_Secondary_Group_2, enableFlagsGroup3);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SBHSI1_AnalogChannelDSP_Group_1, enableFlagsGroup4);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ElectrodeADC_Group_3, enableFlagsHWADCGroup1);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_Ctrl_Local_Group_3, enableFlagsHWADCGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_IO_Primary_Group_3, enableFlagsGroup2);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SB_ADU_IO_Secondary_Group_3, enableFlagsGroup3);
                    dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.SBHSI2_AnalogChannelDSP_Group_1, enableFlagsGroup4);
                }

                // The IOEU digital input group gets its eight flags on every W2100, whatever the
                // serial suffix.
                dacqGroupChannelSelectionNet.EnableChannelsInGroup(W2100DacqGroupChannelEnumNet.Group_IOEU_Digital_In, enableFlagsEvent);
            }
            else
            {
                // Devices outside the MEA21, SCU and W2100 families stream unsigned 16-bit samples
                // and are configured by a plain channel count taken from
                // Property.NumberOfHardwareChannels as set above.
                RawDataType = enRawDataType.UShort;
                meaDevice.SetNumberOfChannels(Property.NumberOfHardwareChannels, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
            }

            // GetResolution supplies the per-digit resolution used for the conversion factor; if
            // it fails, deviceResult keeps that failure but the layout is still queried and
            // returned, so callers must check deviceResult as well as the tuple.
            deviceResult = GetResolution();
            if (deviceResult.IsOK())
            {
                decimal userDefinedGainForElectrodes;
                // A stored gain of 0 counts as not set, so the gain is fetched from
                // GetUserDefinedGainForElectrodes; any non-zero stored value takes precedence.
                if (Property.UserDefinedGainElectrodeGroup == 0)
                    userDefinedGainForElectrodes = GetUserDefinedGainForElectrodes(true);
                else
                    userDefinedGainForElectrodes = Property.UserDefinedGainElectrodeGroup;
                // The factor combines the chosen gain with the picovolt-per-digit resolution,
                // which is why the unit is volt with exponent -12, so converted electrode values
                // come out in picovolts.
                PhysicalUnitFactorsElectrodes.SetUserDefinedGainAndUpdateConversionFactor(userDefinedGainForElectrodes, Property.ResolutionPerDigitInPicoVoltElectrodeGroup);
                PhysicalUnitFactorsElectrodes.Unit = "V";
                PhysicalUnitFactorsElectrodes.Exponent = -12; // also the value the CMOS presenter works with
            }

            try
            {
                // The layout is read only after all settings above were written, so it reflects
                // the data mode and channel selection just applied; a CUsbExceptionNet from any
                // call in this block outside the inner try jumps to the catch below.
                meaDevice.GetChannelLayout(out int analogChannels, out int digitalChannels, out int checksumChannels, out int timestampChannels, out int channelsInBlock, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                meaDevice.ChannelBlock.SetCheckChecksum((uint)checksumChannels, (uint)timestampChannels);
                DataModeEnumNet dataMode = meaDevice.GetDataMode((uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                int numberOfAdcChannels = analogChannels;
                // Analog counts become ADC counts by data mode: W2100 combined mode halves them
                // (200 gives 100) and FB mode keeps two thirds (96 gives 64); multiplying before
                // dividing matters because 2 / 3 in integer arithmetic is 0. Other modes use the
                // count unchanged.
                if (dataMode == DataModeEnumNet.W2100_COMBINED_MODE)
                    numberOfAdcChannels /= 2;
                else if (dataMode == DataModeEnumNet.FB_DATA_MODE)
                    numberOfAdcChannels = numberOfAdcChannels * 2 / 3;

                // Channel groups are rebuilt from the device only when initial values should come
                // from it; otherwise the existing groups are kept.
                if (initalValuesShouldBeTakenFromDevice)
                    ConfigureChannelGroups(numberOfAdcChannels, digitalChannels);

                if (DeviceID.IsWirelessDevice())
                {
                    // On the first wireless connect the settings only adopt the DeviceID and
                    // headstage 0; on later connects the electrode group either initialises the
                    // channel selection, when values come from the device, or overwrites it.
                    if (WpaSettings.DeviceID is null)
                    {
                        WpaSettings.DeviceID = DeviceID;
                        WpaSettings.SelectedHeadstageIndex = 0;
                    }
                    else if (initalValuesShouldBeTakenFromDevice)
                        WpaSettings.InitializeChannelSelection(AdcChannelGroups.ElectrodeChannelGroup);
                    else
                        WpaSettings.SetChannelSelection(AdcChannelGroups.ElectrodeChannelGroup);

                    // A CUsbExceptionNet from pushing the selected channels to the hardware is
                    // swallowed, so the layout is still returned.
                    try
                    {
                        meaDevice.WClassicFunctionNet.SetHWSelectedChannels(WpaSettings.GetSelectedChannels(), (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
                    }
                    catch (CUsbExceptionNet)
                    {
                    }
                }
                // The tuple carries the raw analog count from the layout, not the halved or
                // two-thirds ADC count that went to ConfigureChannelGroups.
                return (channelsInBlock, analogChannels, digitalChannels);
            }
            catch (CUsbExceptionNet e)
            {
                // This failure replaces any result from GetResolution, and the zero tuple marks
                // that no layout is known; the message carries the USB status and the exception
                // message.
                deviceResult = DeviceResult.CreateFailResult(string.Format("Could not call GetChannelLayout. Error: {0}: {1}", e.Status, e.Message));
                return (0, 0, 0);
            }
        }

        // uses the maximum avaialbke range by default
        private void SetMaximumVoltageRangeByIndex()
        {
            // The largest entry is found by value and its first position used as the range index,
            // e.g. ranges [2000, 4000, 1000] select index 1; equal maxima pick the earliest, and
            // an empty list makes Max throw InvalidOperationException.
            List<int> availableRanges = meaDevice.HWInfo.GetAvailableVoltageRangesInMicroVolt(1_000);
            int availableRangesOffset = availableRanges.IndexOf(availableRanges.Max());
            meaDevice.SetVoltageRangeByIndex(availableRangesOffset, (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
        }

        // data needs to be converted with this factor (ADCCounts * factor) to get microVolt, alwas returns the same value or 1 (special devices) 
        private decimal GetDefaultGainForElectrodes()
        {
            // Devices without a user-defined gain get 1; MC card and USB-ME256, 128 and 64 get
            // 1200, and every other device, USB-ME32 and USB-ME16 included, gets 100.
            if (!DeviceID.IsDeviceWithUserDefinedGain())
                return 1;
            if (DeviceID.IsMcCardDevice())
                return 1200;
            else if (DeviceID.IsUsbMe256Device())
                return 1200;
            else if (DeviceID.IsUsbMe128Device())
                return 1200;
            else if (DeviceID.IsUsbMe64Device())
                return 1200;
            else if (DeviceID.IsUsbMe32Device())
                return 100;
            else if (DeviceID.IsUsbMe16Device())
                return 100;
            else
                return 100;
        }
        #endregion // initialization

            /// <summary>
            /// Picks the group channel selection wrapper matching the device family (SCU, W2100 or
            /// MEA21_256) and enumerates the group channel infos of virtual device 0; other
            /// families make no device call.
            /// </summary>
            private void GetConfigAndSetDataSourceProperties()
        {
            if (DeviceID.IsScuDevice())
            {
                foreach (CDeviceGroupChannelInfoSCUNet info in new CSCUDacqGroupChannelSelectionNet(meaDevice).GetDeviceGroupChannelInfos(0))
                {
                }
            }
            else if (DeviceID.IsW2100Device())
            {
                foreach (CDeviceGroupChannelInfoW2100Net info in new CW2100DacqGroupChannelSelectionNet(meaDevice).GetDeviceGroupChannelInfos(0))
                {
                }
            }
            else if (DeviceID.IsMea21_256Device())
            {
                foreach (CDeviceGroupChannelInfoNet info in new CDacqGroupChannelSelectionNet(meaDevice).GetDeviceGroupChannelInfos(0))
                {
                }
            }
        }

    }
}
