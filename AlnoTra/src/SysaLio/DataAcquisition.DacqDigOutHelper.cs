/*
 * Puts each configured stimulus output bit into a set digital-output source on the device. The
 * routine is chosen first by the instrument the bit belongs to and then by device family, found
 * through DeviceID checks. Commands go through the data source's digital-out interface in list
 * order. The loop stops at the first result that is not OK and leaves the remaining bits
 * unchanged. The error is shown to the user only when the call comes from a download.
 */
using System.Collections.Generic;
using System.Windows;
using JaldeVia;
using Branelor.DeviceTools;
using GalteLio.Parameter;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition
    {
        private partial class DacqDigOutHelper
        {
            /// <summary>
            /// Read from the data source once, at construction, and used for most device family
            /// checks.
            /// </summary>
            private readonly DeviceID m_DeviceId;
            private readonly DataSource m_DataSource;
            /// <summary>
            /// The caller's list is stored by reference. Changes the caller makes later are seen by
            /// the next SetBitToZero.
            /// </summary>
            private readonly List<BitInfo> m_StimOutputBitInfoList; 
            private readonly bool m_IsScuStimulatorMultiInstanceMode;

            /// <summary>
            /// 构造
            /// </summary>
            public DacqDigOutHelper(DataSource dataSource, bool isScuStimulatorMultiInstanceMode,
                List<BitInfo> settingsBitInfos)
            {
                m_DataSource = dataSource;
                m_IsScuStimulatorMultiInstanceMode = isScuStimulatorMultiInstanceMode;
                m_DeviceId = m_DataSource.DeviceID;
                m_StimOutputBitInfoList = settingsBitInfos;
            }

            /// <summary>
            /// SetBitToZero
            /// </summary>
            public void SetBitToZero(bool fromDownload)
            {
                // List order decides which bits have already been set when a failure ends the
                // loop.
                foreach (BitInfo b in m_StimOutputBitInfoList)
                {
                    DeviceResult deviceResult;
                    switch (b.DigitalOutInstrument)
                    {
                        case EnDigitalOutInstrument.FirstStim:
                            deviceResult = SetBitToDigitalOutFirstStim(b);
                            break;
                        case EnDigitalOutInstrument.PulseGenerator:
                            deviceResult = SetBitToDigitalOutPulseGenerator(b);
                            break;
                        // All eighteen numbered pulse generators share one routine, which gets the
                        // bit info unchanged.
                        case EnDigitalOutInstrument.PulseGenerator1:
                        case EnDigitalOutInstrument.PulseGenerator2:
                        case EnDigitalOutInstrument.PulseGenerator3:
                        case EnDigitalOutInstrument.PulseGenerator4:
                        case EnDigitalOutInstrument.PulseGenerator5:
                        case EnDigitalOutInstrument.PulseGenerator6:
                        case EnDigitalOutInstrument.PulseGenerator7:
                        case EnDigitalOutInstrument.PulseGenerator8:
                        case EnDigitalOutInstrument.PulseGenerator9:
                        case EnDigitalOutInstrument.PulseGenerator10:
                        case EnDigitalOutInstrument.PulseGenerator11:
                        case EnDigitalOutInstrument.PulseGenerator12:
                        case EnDigitalOutInstrument.PulseGenerator13:
                        case EnDigitalOutInstrument.PulseGenerator14:
                        case EnDigitalOutInstrument.PulseGenerator15:
                        case EnDigitalOutInstrument.PulseGenerator16:
                        case EnDigitalOutInstrument.PulseGenerator17:
                        case EnDigitalOutInstrument.PulseGenerator18:
                            deviceResult = SetBitToDigitalOutPulseGenerator1ToPulseGenerator19(b);
                            break;
                        case EnDigitalOutInstrument.StimulusGenerator:
                            deviceResult = SetBitToDigitalOutStimulusGenerator(b);
                            break;
                        case EnDigitalOutInstrument.DigitalOutStimulator:
                            deviceResult = SetBitToDigitalOutStimulator(b);
                            break;
                        case EnDigitalOutInstrument.Noise:
                            // Noise is routed through a numbered pulse generator chosen from the
                            // virtual device. For example, virtual device 6 gives 6 % 4 = 2, so
                            // the enum value PulseGenerator9 + 2 is used. For non-negative values
                            // the offset stays between 0 and 3.
                            var firstStimBitInfo = new BitInfo(b.Bit, b.VirtualVirtualDevice,
                                EnDigitalOutInstrument.PulseGenerator9 + (b.VirtualVirtualDevice % 4));
                            deviceResult = SetBitToDigitalOutPulseGenerator1ToPulseGenerator19(firstStimBitInfo);
                            break;
                        default:
                            // An instrument with no case gets a fail result, which stops the loop
                            // just like a device error does.
                            deviceResult = DeviceResult.CreateFailResult("SetBitToZero doesn't support this output type.");
                            break;
                    }

                    // Failures are not collected. The first one returns at once, and the bits
                    // after it are never sent.
                    if (!deviceResult.IsOK())
                    {
                        if (fromDownload)
                        {
                            // Outside a download the failure is silent, because the result is
                            // dropped on return.
                            MessageBox.Show(deviceResult.Message);
                        }
                        return;
                    }
                }
            }

            /// <summary>
            /// 设置一个比特位 SetBitToDigitalOutFirstStim
            /// </summary>
            private DeviceResult SetBitToDigitalOutFirstStim(BitInfo bitInfo)
            {
                DeviceResult deviceResult;
                // The families are tested in order and the first match wins. MEA2100 and its Lite
                // variant share one call.
                if (m_DeviceId.IsMea21Device() || m_DeviceId.IsMea21LiteDevice())
                {
                    // The Zero source is sent with 0 as the third argument.
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(bitInfo.Bit, EnMea2100DigitalSource.Zero, 0);
                }
                else if (m_DeviceId.IsW2100Device())
                {
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetW2100DigitalOutSource(bitInfo.Bit, EnW2100DigitalSource.Zero, 0);
                }
                else if (m_DeviceId.IsMea21_256Device())
                {
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource(bitInfo.Bit, EnMea2100_256_DigitalSource.Zero, 0);
                }
                else if (m_DeviceId.IsScuDevice())
                {
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetMe2100DigitalOutSource(bitInfo.Bit, EnME2100DigitalSource.Zero, 0);
                }
                else if (m_DataSource.DeviceID.IsPeltavikDevice())
                {
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetPeltavikDigitalOutSource(bitInfo.Bit, EnPeltavikDigitalSource.Zero, 0);
                }
                else
                {
                    // An unmatched device family gives a fail result, which ends SetBitToZero's
                    // loop.
                    deviceResult = DeviceResult.CreateFailResult("SetBitToZero doesn't support this device.");
                }
                return deviceResult;
            }

            /// <summary>
            /// 设置一个比特位 SetBitToDigitalOutPulseGenerator
            /// </summary>
            private DeviceResult SetBitToDigitalOutPulseGenerator(BitInfo bitInfo)
            {
                DeviceResult deviceResult;
                // The device families match the FirstStim branch, with PELTAVIK checked second instead
                // of last.
                if (m_DeviceId.IsMea21Device() || m_DeviceId.IsMea21LiteDevice())
                {
                    // The One source is sent with the bit number as the third argument. For
                    // example, bit 5 gives (5, One, 5), whereas the FirstStim routine sends (5,
                    // Zero, 0).
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetMea2100DigitalOutSource(bitInfo.Bit, EnMea2100DigitalSource.One, bitInfo.Bit);
                }
                else if (m_DeviceId.IsPeltavikDevice())
                {
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetPeltavikDigitalOutSource(bitInfo.Bit, EnPeltavikDigitalSource.One, bitInfo.Bit);
                }
                else if (m_DeviceId.IsW2100Device())
                {
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetW2100DigitalOutSource(bitInfo.Bit, EnW2100DigitalSource.One, bitInfo.Bit);
                }
                else if (m_DeviceId.IsMea21_256Device())
                {
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetMea2100_256_DigitalOutSource(bitInfo.Bit, EnMea2100_256_DigitalSource.One, bitInfo.Bit);
                }
                else if (m_DeviceId.IsScuDevice())
                {
                    deviceResult = m_DataSource.DataSourceDigitalOut.SetMe2100DigitalOutSource(bitInfo.Bit, EnME2100DigitalSource.One, bitInfo.Bit);
                }
                else
                {
                    // An unmatched family returns a fail result, which SetBitToZero treats like
                    // any other failure.
                    deviceResult = DeviceResult.CreateFailResult("SetBitToDigitalOutStimulator doesn't support this device.");
                }
                return deviceResult;
            }
        }
    }
}
