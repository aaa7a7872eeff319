/*
 * Builds channel layouts and channel-state maps for the auxiliary data streams: quality,
 * gyroscope, accelerometer, opto-stim current, feedback, sideband and SCU stimulator. The
 * state-map methods first collect the hardware IDs of the selected W2100 headstages. Each ID is a
 * per-stream offset plus the headstage's time slot times the number of channels per headstage.
 * Those IDs are marked Selected and every other existing key Unavailable. The layout methods place
 * their channels after the sum of the HS1, HS2 and IF channel counts, in this order: feedback,
 * then sideband, then SCU stimulator. Each block is shifted by one when realtime feedback is
 * available, so the offsets here must stay consistent with each other.
 */
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using YAXLib;
using System.Windows;
using NorneMex.Core.Instruments;
using JaldeVia;
using NorneMex.Core.Instruments.Contracts;
using GalteLio.InstrumentManagement;
using Branelor.MeaConfigurations;
using System.Windows.Forms;
using Branelor.DeviceTools;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        private partial class DacqChannelStateMapHelper
        {
            /// <summary>
            /// Gives each selected W2100 headstage one quality channel at offset plus time slot;
            /// with an offset of 10 and slots 0 and 2, IDs 10 and 12 become Selected. On other
            /// devices the list stays empty, so every key becomes Unavailable. Unlike the gyro,
            /// accelerometer and opto-stim variants, this method neither sets DoesNotSendProgress
            /// nor touches an ADC channel group.
            /// </summary>
            internal void SetQualityChannelStateMap(SampledDataStreamSettings qualityDataStreamSettings)
            {
                List<int> enableHwIDs = new List<int>();
                if (m_deviceId.IsW2100Device())
                {
                    foreach (WpaSetting setting in m_dataSource.W2100Settings.GetSelectedW2100HeadstageSettings())
                    {
                        // The offset depends on whether realtime feedback is available, so the
                        // same time slot maps to a different ID on devices with a feedback
                        // channel.
                        enableHwIDs.Add(m_dataSource.GetW2100QualityChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()) + setting.W2100TimeSlotNumber);
                    }
                }

                // The existing keys define the full channel set; an enabled ID with no matching
                // key is ignored and no new key is added.
                var orderedHwIds = qualityDataStreamSettings.ChannelStateMap.ChannelIDs.Keys.ToList();
                // The final loop walks this separate dictionary rather than ChannelIDs, so
                // ChannelIDs is only written to, never enumerated, while its states are replaced.
                var newMap = new Dictionary<int, bool>();
                foreach (var hwId in qualityDataStreamSettings.ChannelStateMap.ChannelIDs.Keys)
                {
                    newMap.Add(hwId, false);
                }

                foreach (int hwId in orderedHwIds)
                {
                    if (enableHwIDs.Contains(hwId))
                    {
                        newMap[hwId] = true;
                    }
                }
                foreach (KeyValuePair<int, bool> hwIdEnableState in newMap)
                {
                    if (hwIdEnableState.Value)
                    {
                        qualityDataStreamSettings.ChannelStateMap.ChannelIDs[hwIdEnableState.Key] = ChannelStateMap.EnChannelState.Selected;
                    }
                    else
                    {
                        qualityDataStreamSettings.ChannelStateMap.ChannelIDs[hwIdEnableState.Key] = ChannelStateMap.EnChannelState.Unavailable;
                    }
                }
            }

            /// <summary>
            /// Gives each selected W2100 headstage that has an IMU three gyro channels at offset
            /// plus slot times 3 plus 0..2. With an offset of 40 and slot 2, IDs 46, 47 and 48 are
            /// enabled. Headstages without an IMU contribute nothing.
            /// </summary>
            internal void SetGyroChannelStateMap(SampledDataStreamSettings gyroDataStreamSettings)
            {
                List<int> enableHwIDs = new List<int>();
                if (m_deviceId.IsW2100Device())
                {
                    foreach (WpaSetting setting in m_dataSource.W2100Settings.GetSelectedW2100HeadstageSettings())
                    {
                        if (setting.HasIMU)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                enableHwIDs.Add(m_dataSource.GetW2100GyroChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()) + setting.W2100TimeSlotNumber * 3 + i);
                            }
                        }
                    }
                }

                // True whenever no channel is enabled, which includes every non-W2100 device and a
                // W2100 whose selected headstages all lack an IMU.
                gyroDataStreamSettings.DoesNotSendProgress = enableHwIDs.Count == 0;

                var orderedHwIds = gyroDataStreamSettings.ChannelStateMap.ChannelIDs.Keys.ToList();
                var newMap = new Dictionary<int, bool>();
                foreach (var hwId in gyroDataStreamSettings.ChannelStateMap.ChannelIDs.Keys)
                {
                    newMap.Add(hwId, false);
                }

                foreach (int hwId in orderedHwIds)
                {
                    if (enableHwIDs.Contains(hwId))
                    {
                        newMap[hwId] = true;
                    }
                }
                foreach (KeyValuePair<int, bool> hwIdEnableState in newMap)
                {
                    if (hwIdEnableState.Value)
                    {
                        // The gyro ADC channel group is switched in the same pass, so the group's
                        // enabled set always matches the Selected entries written to the stream
                        // settings.
                        gyroDataStreamSettings.ChannelStateMap.ChannelIDs[hwIdEnableState.Key] = ChannelStateMap.EnChannelState.Selected;
                        m_dataSource.AdcChannelGroups.GyroChannelGroup.EnableChannel(hwIdEnableState.Key, true);
                    }
                    else
                    {
                        gyroDataStreamSettings.ChannelStateMap.ChannelIDs[hwIdEnableState.Key] = ChannelStateMap.EnChannelState.Unavailable;
                        m_dataSource.AdcChannelGroups.GyroChannelGroup.EnableChannel(hwIdEnableState.Key, false);
                    }
                }
            }
            /// <summary>
            /// Same scheme as the gyro map, with three accelerometer channels per IMU headstage
            /// based on the accelerometer offset. Each state is also mirrored into the
            /// accelerometer ADC channel group.
            /// </summary>
            internal void SetAccChannelStateMap(SampledDataStreamSettings accDataStreamSettings)
            {
                List<int> enableHwIDs = new List<int>();
                if (m_deviceId.IsW2100Device())
                {
                    foreach (WpaSetting setting in m_dataSource.W2100Settings.GetSelectedW2100HeadstageSettings())
                    {
                        if (setting.HasIMU)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                enableHwIDs.Add(m_dataSource.GetW2100AccChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()) + setting.W2100TimeSlotNumber * 3 + i);
                            }
                        }
                    }
                }

                accDataStreamSettings.DoesNotSendProgress = enableHwIDs.Count == 0;

                var orderedHwIds = accDataStreamSettings.ChannelStateMap.ChannelIDs.Keys.ToList();
                var newMap = new Dictionary<int, bool>();
                foreach (var hwId in accDataStreamSettings.ChannelStateMap.ChannelIDs.Keys)
                {
                    newMap.Add(hwId, false);
                }

                foreach (int hwId in orderedHwIds)
                {
                    if (enableHwIDs.Contains(hwId))
                    {
                        newMap[hwId] = true;
                    }
                }
                foreach (KeyValuePair<int, bool> hwIdEnableState in newMap)
                {
                    if (hwIdEnableState.Value)
                    {
                        accDataStreamSettings.ChannelStateMap.ChannelIDs[hwIdEnableState.Key] = ChannelStateMap.EnChannelState.Selected;
                        m_dataSource.AdcChannelGroups.AccChannelGroup.EnableChannel(hwIdEnableState.Key, true);
                    }
                    else
                    {
                        accDataStreamSettings.ChannelStateMap.ChannelIDs[hwIdEnableState.Key] = ChannelStateMap.EnChannelState.Unavailable;
                        m_dataSource.AdcChannelGroups.AccChannelGroup.EnableChannel(hwIdEnableState.Key, false);
                    }
                }
            }
            /// <summary>
            /// Gives each selected headstage with an opto-stim current channel two IDs at offset
            /// plus slot times 2 plus 0..1. Slot 3 yields offset+6 and offset+7. States are
            /// mirrored into the opto-stim ADC channel group.
            /// </summary>
            internal void SetOptoStimChannelStateMap(SampledDataStreamSettings optoStimStreamSettings)
            {
                List<int> enableHwIDs = new List<int>();
                if (m_deviceId.IsW2100Device())
                {
                    foreach (WpaSetting setting in m_dataSource.W2100Settings.GetSelectedW2100HeadstageSettings())
                    {
                        if (setting.HasOptoStimCurrentChannel)
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                enableHwIDs.Add(m_dataSource.GetW2100OptoStimChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()) + setting.W2100TimeSlotNumber * 2 + i);
                            }
                        }
                    }
                }

                optoStimStreamSettings.DoesNotSendProgress = enableHwIDs.Count == 0;

                var orderedHwIds = optoStimStreamSettings.ChannelStateMap.ChannelIDs.Keys.ToList();
                var newMap = new Dictionary<int, bool>();
                foreach (var hwId in optoStimStreamSettings.ChannelStateMap.ChannelIDs.Keys)
                {
                    newMap.Add(hwId, false);
                }

                foreach (int hwId in orderedHwIds)
                {
                    if (enableHwIDs.Contains(hwId))
                    {
                        newMap[hwId] = true;
                    }
                }

                foreach (KeyValuePair<int, bool> hwIdEnableState in newMap)
                {
                    if (hwIdEnableState.Value)
                    {
                        optoStimStreamSettings.ChannelStateMap.ChannelIDs[hwIdEnableState.Key] = ChannelStateMap.EnChannelState.Selected;
                        m_dataSource.AdcChannelGroups.OptoStimChannelGroup.EnableChannel(hwIdEnableState.Key, true);
                    }
                    else
                    {
                        optoStimStreamSettings.ChannelStateMap.ChannelIDs[hwIdEnableState.Key] = ChannelStateMap.EnChannelState.Unavailable;
                        m_dataSource.AdcChannelGroups.OptoStimChannelGroup.EnableChannel(hwIdEnableState.Key, false);
                    }
                }
            }
            /// <summary>
            /// For MEA21, MEA21 Lite, MEA21 256, SCU and W2100 devices this builds a linear layout
            /// from the feedback channel group, or from a derived range when that group has no IDs.
            /// Every other device gets a wireless layout built from an empty multi-linear
            /// description.
            /// </summary>
            internal void SetFeedbackLayout(SampledDataStreamSettings feedbackDataStreamSettings, bool isW2100MultiWellMode)
            {
                if (m_dataSource.DeviceID.IsMea21Device() || m_dataSource.DeviceID.IsMea21LiteDevice() || m_dataSource.DeviceID.IsMea21_256Device() || m_dataSource.DeviceID.IsScuDevice() || m_dataSource.DeviceID.IsW2100Device())
                {
                    var channels = m_dataSource.AdcChannelGroups.FeedbackChannelGroup.GetAvailableHardwareIDs();
                    if (!channels.Any())
                    {
                        // Feedback follows directly after all headstage and interface channels.
                        // With HS1 60, HS2 60 and IF 8, maxHwId is 128 and the feedback ID is 129.
                        int maxHwId = m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF;
                        if (m_dataSource.DeviceID.IsMea21Device() || m_dataSource.DeviceID.IsMea21LiteDevice())
                        {
                            // MEA21 and MEA21 Lite always get one feedback ID, whether or not
                            // realtime feedback is available.
                            channels = Enumerable.Range(maxHwId + 1, 1).ToList();
                        }
                        else if (m_dataSource.DeviceID.IsMea21_256Device())
                        {
                            // A count of 0 gives an empty list when realtime feedback is
                            // unavailable.
                            channels = Enumerable.Range((maxHwId + 1), m_dataSource.DeviceID.IsRealtimeFeedbackAvailable() ? 1 : 0).ToList();
                        }
                        else if (m_dataSource.DeviceID.IsScuDevice())
                        {
                            // GetScuOffset supplies the count, so an SCU gets one feedback ID or
                            // none.
                            channels = Enumerable.Range((maxHwId + 1), GetScuOffset()).ToList();
                        }
                        else if (m_dataSource.DeviceID.IsW2100Device())
                        {
                            // W2100 uses a fixed start of 169 instead of the maxHwId-based
                            // position.
                            channels = Enumerable.Range(169, m_dataSource.DeviceID.IsRealtimeFeedbackAvailable() ? 1 : 0).ToList();
                        }
                    }

                    // Math.Max keeps the last argument at least 1 even when the channel list is
                    // empty.
                    feedbackDataStreamSettings.MeaLayout = MeaLayout
                        .GetStandardValidLinearLayout(channels, "Feedback", "Single", Math.Max(1, channels.Count));
                }
                else
                {
                    var multiLinearLayout = new MultiLinearLayoutInfo();

                    feedbackDataStreamSettings.MeaLayout = DataSourceMeaConfiguration
                        .GetDynamicWirelessLayout(true, "Wireless", "Feedback", multiLinearLayout, isW2100MultiWellMode);
                }
            }

            /// <summary>
            /// Builds the sideband layout per device family and returns as soon as one branch has
            /// set it. Devices outside the MEA21 family, W2100 and SCU leave MeaLayout unchanged.
            /// </summary>
            internal void SetSidebandLayout(SampledDataStreamSettings sidebandDataStreamSettings, SampledDataStreamSettings electrodeRawDataStreamSettings, bool isW2100MultiWellMode)
            {
                if (m_dataSource.DeviceID.IsMea21Device() || m_dataSource.DeviceID.IsMea21LiteDevice() || m_dataSource.DeviceID.IsMea21_256Device())
                {
                    // For MEA21 and MEA21 Lite the three sideband channels follow the feedback
                    // slot. With maxHwId 128 they are 130..132 when realtime feedback is
                    // available, otherwise 129..131.
                    int maxHwId = m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF;
                    if (m_dataSource.DeviceID.IsMea21Device() || m_dataSource.DeviceID.IsMea21LiteDevice())
                    {
                        var channels = m_dataSource.DeviceID.IsRealtimeFeedbackAvailable() ? Enumerable.Range(maxHwId + 1 + 1, 3).ToList() : Enumerable.Range(maxHwId + 1, 3).ToList();

                        sidebandDataStreamSettings.MeaLayout = MeaLayout.GetStandardValidLinearLayout(channels, "Sideband", "Single", Math.Max(1, channels.Count));
                        return;
                    }
                    else if (m_dataSource.DeviceID.IsMea21_256Device())
                    {
                        // The number of stimulation channels follows the array count of the raw
                        // electrode layout: 1 gives 2, 6 gives 12, 9 gives 18, and any other count
                        // keeps 2.
                        int nrArrays = electrodeRawDataStreamSettings.MeaLayout.GetNumberOfArrays();
                        int nrStimChannels = 2;
                        if (nrArrays == 1)
                        {
                            nrStimChannels = 2;
                        }
                        else if (nrArrays == 6)
                        {
                            nrStimChannels = 12;
                        }
                        else if (nrArrays == 9)
                        {
                            nrStimChannels = 18;
                        }

                        // The range starts after the feedback ID when one exists. With maxHwId
                        // 128, realtime feedback and 6 arrays, the IDs are 130..141.
                        var channels = Enumerable.Range((maxHwId + 1 + (m_dataSource.DeviceID.IsRealtimeFeedbackAvailable() ? 1 : 0)), nrStimChannels).ToList();

                        // This layout is assembled by hand: one electrode per channel, and one
                        // multi-linear group named Stim{p} per array.
                        sidebandDataStreamSettings.MeaLayout = new MeaLayout();
                        var multiLinearLayout = new Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>();
                        int i = 0;
                        MultiLinearLayoutInfo layout;
                        for (int p = 0; p < nrArrays; p++)
                        {
                            var channelInfos = new List<MultiLinearLayoutInfo.MultiLinearChannel>();
                            // Channels are split evenly with integer division. With 6 arrays and
                            // 12 channels each group gets 2, and i keeps running across groups, so
                            // array 1 holds channels[2] and channels[3]. An array count such as 4
                            // gives 2/4 = 0 channels per group.
                            for (int c = 0; c < nrStimChannels / nrArrays; c++)
                            {
                                channelInfos.Add(new MultiLinearLayoutInfo.MultiLinearChannel(channels[i], 0, channels[i].ToString(), MeaElectrode.EnElectrodeType.ADI));
                                // The electrode receives the running index i and the array index
                                // p. Its name and hardware ID both come from the sideband channel
                                // number.
                                var electrode = new MeaElectrode(i, p, $"CH{channels[i]}", 0, i, MeaElectrode.EnElectrodeType.ADI);
                                electrode.SetHardwareID(channels[i]);
                                sidebandDataStreamSettings.MeaLayout.electrodes.Add(electrode);
                                i++;
                            }
                            multiLinearLayout.Add($"Stim{p}", channelInfos);
                        }
                        layout = new MultiLinearLayoutInfo(multiLinearLayout);
                        // The multi-well information is derived from the Stim groups built above.
                        // The MeaID carries the electrode count, for example Sideband12.
                        sidebandDataStreamSettings.MeaLayout.MultiWellInfo = MultiWellInfo.GetInfoFromMultiLinear(layout, "SidebandDataStreamMeaLayout");
                        sidebandDataStreamSettings.MeaLayout.MeaID = $"Sideband{sidebandDataStreamSettings.MeaLayout.electrodes.Count}";
                        return;
                    }
                }

                if (m_deviceId.IsW2100Device())
                {
                    var multiLinearLayout = new MultiLinearLayoutInfo();
                    // W2100 sideband uses one channel per selected headstage, starting at the
                    // sideband offset for the current feedback setting.
                    CreateMultiLinearLayoutInfo(multiLinearLayout, m_dataSource.W2100Settings.GetSelectedW2100HeadstageSerialNumbers(), m_dataSource.GetW2100SidebandChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()), "Sideband Data", 1);
                    sidebandDataStreamSettings.MeaLayout = DataSourceMeaConfiguration
                        .GetDynamicWirelessLayout(true, "Wireless", "Sideband", multiLinearLayout, isW2100MultiWellMode);
                    return;
                }
                else if (m_dataSource.DeviceID.IsScuDevice())
                {
                    int maxHwId = m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF;
                    // The sideband start skips one linear stim slot and the optional feedback
                    // slot. With maxHwId 128 and realtime feedback it is 130.
                    int offset = maxHwId + 1 /* => Linear Stim */ + GetScuOffset();

                    if (m_dataSource.DeviceID.IsScuMultiInstance())
                    {
                        // In multi-instance mode only this instance's two channels are laid out,
                        // chosen by its connector index. Index 1 gives offset+2 and offset+3.
                        int nr = m_dataSource.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

                        var scuChannels = new List<int>();
                        for (int i = 0; i < 2; i++) // 2 SCU channels per headstage/instance
                        {
                            scuChannels.Add(offset + nr * 2 + i);
                        }

                        sidebandDataStreamSettings.MeaLayout = MeaLayout.GetStandardValidLinearLayout(scuChannels, "Sideband", $"Linear2", scuChannels.Count);
                    }
                    else
                    {
                        var multiLinearLayout = new MultiLinearLayoutInfo();
                        List<string> headstageSerialNumbers = new List<string>();
                        // Every connector position first gets an invalid placeholder serial
                        // number, so unconnected connectors still occupy their slot and the
                        // channel numbering of later headstages does not shift.
                        for (int i = 0; i < Me2100ScuSettings.MaxNumberOfMe2100Headstages; i++)
                        {
                            headstageSerialNumbers.Add(Me2100HeadstageSetting.MakeInvalidMe2100HeadstageSerialNumber(i + 1));
                        }
                        foreach (var pair in m_dataSource.DeviceID.Me2100Settings.HeadstageSettings)
                        {
                            // Configured headstages replace the placeholder at their connector
                            // index. An index outside 0..MaxNumberOfMe2100Headstages-1 makes the
                            // List indexer throw ArgumentOutOfRangeException.
                            headstageSerialNumbers[pair.Value.HeadstageConnectorIndex] = pair.Value.SerialNumber;
                        }
                        // Two channels per headstage are requested here.
                        CreateMultiLinearLayoutInfo(multiLinearLayout, headstageSerialNumbers, offset, "Sideband Data", 2 /*current sideband consists of voltage0 and current0*/);

                        sidebandDataStreamSettings.MeaLayout = DataSourceMeaConfiguration
                     .GetDynamicWirelessLayout(true, "Wireless", "Sideband", multiLinearLayout, isW2100MultiWellMode);
                    }

                    return;
                }
            }

            /// <summary>
            /// Only SCU devices are handled; for any other device MeaLayout stays unchanged. The
            /// stimulator channels follow the eight sideband channels.
            /// </summary>
            internal void SetScuDataStreamLayout(SampledDataStreamSettings scuDataStreamSettings, bool isScuStimulatorMultiInstanceMode)
            {
                if (m_dataSource.DeviceID.IsScuDevice())
                {
                    int maxHwId = m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF;
                    // With maxHwId 128 and realtime feedback, this is 129 + 1 + 8 = 138.
                    int offset = maxHwId + 1 /* => Linear Stim */ + GetScuOffset() + 8 /* sideband */;

                    // A single channel is used only when the device is a multi-instance SCU and
                    // the caller also asks for multi-instance stimulator mode. Otherwise one
                    // channel is laid out per possible headstage.
                    if (m_dataSource.DeviceID.IsScuMultiInstance() && isScuStimulatorMultiInstanceMode)
                    {
                        int nr = m_dataSource.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();
                        var channels = new List<int>()
                        {
                            offset + nr
                        };
                        scuDataStreamSettings.MeaLayout = MeaLayout.GetStandardValidLinearLayout(channels, "ScuStimulator", $"Linear1", channels.Count);
                    }
                    else
                    {
                        var channels = new List<int>();
                        // Channels are reserved for every possible headstage, connected or not.
                        // This matches the placeholder handling used for the sideband.
                        for (int i = 0; i < Me2100ScuSettings.MaxNumberOfMe2100Headstages; i++)
                        {
                            channels.Add(offset + i);
                        }

                        scuDataStreamSettings.MeaLayout = MeaLayout.GetStandardValidLinearLayout(channels, "ScuStimulator", $"Linear{channels.Count}", channels.Count);
                    }
                }
            }

            /// <summary>
            /// Uses the quality channel group's available IDs directly with no device check.
            /// Math.Max keeps the last argument at least 1 when the group is empty.
            /// </summary>
            internal void SetPeltavikQualityLayout(SampledDataStreamSettings peltavikQualityDataStreamSettings)
            {
                var channels = m_dataSource.AdcChannelGroups.PeltavikQualityChannelGroup.GetAvailableHardwareIDs();
                peltavikQualityDataStreamSettings.MeaLayout = MeaLayout.GetStandardValidLinearLayout(channels, "PELTAVIK Quality", "Single", Math.Max(1, channels.Count));
            }

            /// <summary>
            /// Uses one quality channel per selected W2100 headstage, matching
            /// SetQualityChannelStateMap. On other devices the empty description is still passed,
            /// and the multi-well flag is always false.
            /// </summary>
            internal void SetW2100QualityLayout(SampledDataStreamSettings qualityDataStreamSettings)
            {
                var multiLinearLayout = new MultiLinearLayoutInfo();

                if (m_deviceId.IsW2100Device())
                {
                    CreateMultiLinearLayoutInfo(multiLinearLayout, m_dataSource.W2100Settings.GetSelectedW2100HeadstageSerialNumbers(), m_dataSource.GetW2100QualityChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()), "Quality Data", 1);
                }

                qualityDataStreamSettings.MeaLayout = DataSourceMeaConfiguration
                    .GetDynamicWirelessLayout(true, "Wireless", "Quality", multiLinearLayout, false);
            }

            /// <summary>
            /// Uses three channels per headstage at the gyro offset, the same width
            /// SetGyroChannelStateMap uses when it derives IDs.
            /// </summary>
            internal void SetW2100GyroLayout(SampledDataStreamSettings gyroDataStreamSettings)
            {
                var multiLinearLayout = new MultiLinearLayoutInfo();

                if (m_deviceId.IsW2100Device())
                {
                    CreateMultiLinearLayoutInfo(multiLinearLayout, m_dataSource.W2100Settings.GetSelectedW2100HeadstageSerialNumbers(), m_dataSource.GetW2100GyroChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()), "Gyroscope Data", 3);
                }

                gyroDataStreamSettings.MeaLayout = DataSourceMeaConfiguration
                    .GetDynamicWirelessLayout(true, "Wireless", "Gyroscope", multiLinearLayout, false);
            }

            /// <summary>
            /// Uses three channels per headstage at the accelerometer offset, matching
            /// SetAccChannelStateMap.
            /// </summary>
            internal void SetW2100AccLayout(SampledDataStreamSettings accDataStreamSettings)
            {
                var multiLinearLayout = new MultiLinearLayoutInfo();

                if (m_deviceId.IsW2100Device())
                {
                    CreateMultiLinearLayoutInfo(multiLinearLayout, m_dataSource.W2100Settings.GetSelectedW2100HeadstageSerialNumbers(), m_dataSource.GetW2100AccChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()), "Accelerometer Data", 3);
                }

                accDataStreamSettings.MeaLayout = DataSourceMeaConfiguration
                    .GetDynamicWirelessLayout(true, "Wireless", "Accelerometer", multiLinearLayout, false);
            }
            /// <summary>
            /// Uses two channels per headstage at the opto-stim offset, matching
            /// SetOptoStimChannelStateMap.
            /// </summary>
            internal void SetW2100OptoStimLayout(SampledDataStreamSettings optoStimStreamSettings)
            {
                var multiLinearLayout = new MultiLinearLayoutInfo();

                if (m_deviceId.IsW2100Device())
                {
                    CreateMultiLinearLayoutInfo(multiLinearLayout, m_dataSource.W2100Settings.GetSelectedW2100HeadstageSerialNumbers(), m_dataSource.GetW2100OptoStimChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()), "Opto Stim Current Data", 2);
                }

                optoStimStreamSettings.MeaLayout = DataSourceMeaConfiguration
                    .GetDynamicWirelessLayout(true, "Wireless", "OptoStim", multiLinearLayout, false);
            }

            /// <summary>
            /// Returns 1 when realtime feedback is available and 0 otherwise. SetFeedbackLayout
            /// uses it as a channel count, while the sideband and SCU layouts use it as a shift, so
            /// all three move together.
            /// </summary>
            private int GetScuOffset()
            {
                int offset = m_dataSource.DeviceID.IsRealtimeFeedbackAvailable() ? 1 : 0; // Note that on SCU / linear chamber the first is a feedback channel
                return offset;
            }
        }
    }
}
