/*
 * Holds the digital-out configuration for one device: output mode, a per-bit list and a
 * per-stimulus list, a layout choice used only by the Mea21_256 family, and optional generator
 * display settings, all written to and read from XML through YAXLib. A new instance starts with
 * empty lists, so InitInfos must run once with the target DeviceID to fill them. The static
 * helpers take a DeviceID and return the instruments, virtual devices and start triggers that fit
 * that device, testing device families in a fixed order where the first match wins.
 * GetAvailableDigitalOutInstruments copies one of the static tables before filtering it, so the
 * tables themselves stay unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static JaldeVia.DataSource;
using Branelor.DeviceTools;
using Branelor.Tools;
using BranelorDisplayControls.DigitalOutGeneratorDisplay;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using YAXLib;

namespace AlnoTra.SysaLio.DigitalOut
{
    /// <summary>
    /// Derives from the accessories Settings base and overrides its GetXmlString, so the whole
    /// object, including both lists, serializes as one XML document.
    /// </summary>
    public class DigitalOutSettings : NorneMex.Core.Instruments.Accessories.Settings
    {
        /// <summary>
        /// Loop count for InitInfos, so each call adds 16 entries to StimulusInfos and, for a
        /// recognized device, 16 to BitInfos.
        /// </summary>
        private const int NumOfBits = 16;
        /// <summary>
        /// The Zero value is labelled "None" in every instrument table below.
        /// </summary>
        public const EnDigitalOutInstrument DefaultDigitalOutInstrument = EnDigitalOutInstrument.Zero;

        /// <summary>
        /// Label table for Mea21, also used for Mea21Lite. Like every table here it is a
        /// SortedDictionary, so enumeration follows the enum's numeric order, not the order
        /// written. Every table starts with Zero and DigitalOutStimulator and, except the W2100
        /// table, ends with RtFeedback.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsMea21 = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.Stimulator1, "Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator2, "Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator3, "Stimulator 3" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// W2100 table; it is the only one that offers VideoSync and has no stimulator entries.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsW2100 = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" },
            { EnDigitalOutInstrument.VideoSync, "Video Sync" }
        };

        /// <summary>
        /// Chosen for the Mea21_256 SingleWell layout; it has Stimulator1 and Stimulator2 but not
        /// Stimulator3.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsMea21_256_Layout1_2Wells = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.Stimulator1, "Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator2, "Stimulator 2" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// Chosen for the Mea21_256 SixWell layout; it offers no stimulators.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsMea21_256_Layout3_6Wells = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// Chosen for the Mea21_256 NineWell layout; its entries are the same as the SixWell table.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsMea21_256_Layout4_4_Hilbert = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// SCU table used when the device is neither multi-instance nor in MCC mode. Stimulator1 to
        /// Stimulator8 are labelled as two stimulators on each of four headstages, and Stimulator9
        /// to Stimulator12 as four SCU stimulators.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsScu = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.Stimulator1, "HS1 Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator2, "HS1 Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator3, "HS2 Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator4, "HS2 Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator5, "HS3 Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator6, "HS3 Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator7, "HS4 Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator8, "HS4 Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator9, "SCU Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator10, "SCU Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator11, "SCU Stimulator 3" },
            { EnDigitalOutInstrument.Stimulator12, "SCU Stimulator 4" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// SCU table used when the device is not multi-instance but in MCC mode; it keeps only the
        /// four SCU stimulators, Stimulator9 to Stimulator12.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsScuHs = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.Stimulator9, "SCU Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator10, "SCU Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator11, "SCU Stimulator 3" },
            { EnDigitalOutInstrument.Stimulator12, "SCU Stimulator 4" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// Multi-instance, not MCC mode, with the SCU stimulator as a single combined entry: two
        /// stimulators plus ScuStimulatorMultiInstanceMode.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsScuMultiInstanceHS = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.Stimulator1, "Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator2, "Stimulator 2" },
            { EnDigitalOutInstrument.ScuStimulatorMultiInstanceMode, "SCU Stimulator" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// Multi-instance, MCC mode, combined: only the single ScuStimulatorMultiInstanceMode entry
        /// besides the common ones.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsScuMultiInstanceMCC = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.ScuStimulatorMultiInstanceMode, "SCU Stimulator" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// Multi-instance, not MCC mode, separate: Stimulator1 and Stimulator2 plus the four SCU
        /// stimulators listed one by one instead of the combined entry.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsScuMultiInstanceHSSeparate = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.Stimulator1, "Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator2, "Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator9, "SCU Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator10, "SCU Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator11, "SCU Stimulator 3" },
            { EnDigitalOutInstrument.Stimulator12, "SCU Stimulator 4" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// Multi-instance, MCC mode, separate: the four SCU stimulators listed one by one, without
        /// Stimulator1 and Stimulator2.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsScuMultiInstanceMCCSeparate = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.Stimulator9, "SCU Stimulator 1" },
            { EnDigitalOutInstrument.Stimulator10, "SCU Stimulator 2" },
            { EnDigitalOutInstrument.Stimulator11, "SCU Stimulator 3" },
            { EnDigitalOutInstrument.Stimulator12, "SCU Stimulator 4" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// Peltavik table; no stimulators, only the generator and RtFeedback.
        /// </summary>
        private readonly static SortedDictionary<EnDigitalOutInstrument, string> AvailableDigitalOutInstrumentsPeltavik = new SortedDictionary<EnDigitalOutInstrument, string>
        {
            { EnDigitalOutInstrument.Zero, "None" },
            { EnDigitalOutInstrument.DigitalOutStimulator, "Digital Out Generator" },
            { EnDigitalOutInstrument.RtFeedback, "RT Feedback" }
        };

        /// <summary>
        /// Returns true only for the eight product IDs in the case list; any other value, zero
        /// included, falls to default and returns false.
        /// </summary>
        public static bool IsDigOutAvailable(ushort productID)
        {
            switch (productID)
            {
                case 0xC541:
                case 0xC543:
                case 0xC545:
                case 0xC546:
                case 0xC548:
                case 0xC549:
                case 0xC54E:
                case 0xC588:
                    return true;
                default:
                    return false;
            }
        }

        public DigitalOutSettings()
        {
            // Sets the Version value inherited from the base settings class.
            Version = 1;

            OutputMode = EnOutputMode.Ifb;

            // Both lists start empty; InitInfos fills them, and a deserialized object gets its
            // lists from the XML instead.
            BitInfos = new List<BitInfo>();
            StimulusInfos = new List<StimulusInfo>();
            DigitalOutGeneratorDisplaySettings = new DigitalOutGeneratorDisplaySettings();
            StimulationLayoutConfigurationForMea21_256 = EnStimulationLayoutConfiguration.SingleWell; // the first layout is default
        }

        /// <summary>
        /// Passed by callers to GetAvailableStartSources, where it picks the description text of
        /// each trigger.
        /// </summary>
        public EnOutputMode OutputMode { get; set; }

        /// <summary>
        /// After InitInfos the entry at index i was created for bit i, 0 to 15.
        /// </summary>
        public List<BitInfo> BitInfos { get; set; }

        /// <summary>
        /// InitInfos adds one entry here for each bit, in the same order as BitInfos.
        /// </summary>
        public List<StimulusInfo> StimulusInfos { get; set; }

        /// <summary>
        /// A missing element is ignored when loading, so XML saved without this property still
        /// loads and keeps the constructor default, SingleWell.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public EnStimulationLayoutConfiguration StimulationLayoutConfigurationForMea21_256 { get; set; }

        /// <summary>
        /// Can be null
        /// </summary>
        public DigitalOutGeneratorDisplaySettings DigitalOutGeneratorDisplaySettings { get; set; }

        /// <summary>
        /// Appends and never clears, so a second call leaves 32 entries in each list. For each bit
        /// i the second BitInfo argument is i divided by a per-family divisor with integer
        /// division. For bit 13 that is 13 / 4 = 3 on Mea21, 13 / 8 = 1 on the families using 8,
        /// and 13 / 2 = 6 on SCU multi-instance. If no family test matches, no BitInfo is added,
        /// yet a StimulusInfo still is, so the lists end up 0 and 16 long.
        /// </summary>
        public void InitInfos(DeviceID deviceID)
        {
            for (int i = 0; i < NumOfBits; i++)
            {
                if (deviceID.IsMea21Device())
                {
                    // Divisor 4 gives the values 0 to 3, one for every four bits, the same range
                    // as the four ids GetAvailableVirtualVirtualDevices returns for Mea21.
                    BitInfos.Add(new BitInfo(i, i / 4, EnDigitalOutInstrument.Zero));
                }
                else if (deviceID.IsMea21LiteDevice())
                {
                    BitInfos.Add(new BitInfo(i, i / 8, EnDigitalOutInstrument.Zero));
                }
                else if (deviceID.IsPeltavikDevice())
                {
                    BitInfos.Add(new BitInfo(i, i / 8, EnDigitalOutInstrument.Zero));
                }
                else if (deviceID.IsW2100Device() || deviceID.IsMea21_256Device())
                {
                    // W2100 and Mea21_256 share divisor 8, giving 0 for bits 0 to 7 and 1 for bits
                    // 8 to 15, the two ids listed for each of them.
                    BitInfos.Add(new BitInfo(i, i / 8, EnDigitalOutInstrument.Zero));
                }
                else if (deviceID.IsScuDevice())
                {
                    if (deviceID.IsScuMultiInstance())
                    {
                        // Divisor 2 gives values 0 to 7, two bits each, matching the eight
                        // multi-instance ids, which the comment in
                        // GetAvailableVirtualVirtualDevices ties to the unique bit.
                        BitInfos.Add(new BitInfo(i, i / 2, EnDigitalOutInstrument.Zero));
                    }
                    else
                    {
                        BitInfos.Add(new BitInfo(i, i / 8, EnDigitalOutInstrument.Zero));
                    }
                }
                // Runs for every bit whatever the device. Each stimulus starts with two empty
                // pulse lines, no groups, no global repeat, and Dacq as the start trigger, which
                // is also in the list GetAvailableStartSources returns.
                StimulusInfos.Add(new StimulusInfo
                {
                    DigitalOutPulseLines = new List<DigitalOutPulseLine> { new DigitalOutPulseLine(), new DigitalOutPulseLine() },
                    Groups = new List<GroupInfo>(),
                    GlobalRepeat = false,
                    StartTrigger = EnStartStopTrigger.Dacq,
                });
            }
        }

        /// <summary>
        /// Returns only the valid Input sources for the currently selected device. Valid meaning:
        /// 1. the currently selected device does support the input source
        /// 2. there is only one input source per card / headstage (a4 firmware supporst both of the stimulus
        ///    inputs to be used per headstage, but this will not be supported, having only one over-all
        ///    common input (that may also be the same for more than one headstage).     
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public static List<Tuple<int, string>> GetAvailableVirtualVirtualDevices(DeviceID deviceID)
        {
            // Families are tested in a fixed order and the first true test picks the list, so a
            // device matching several tests gets the earlier one.
            if (deviceID.IsMea21Device())
            {
                return new List<Tuple<int, string>>
                {
                    Tuple.Create(0, "1 A"),
                    Tuple.Create(1, "1 B"),
                    Tuple.Create(2, "2 A"),
                    Tuple.Create(3, "2 B"),
                };
            }
            else if (deviceID.IsMea21LiteDevice())
            {
                // Mea21Lite offers a single id, 0.
                return new List<Tuple<int, string>>
                {
                    Tuple.Create(0, "1 A"),
                };
            }
            else if (deviceID.IsW2100Device())
            {
                // W2100 uses ids 0 and 1 with labels that put the letter first, unlike Mea21.
                return new List<Tuple<int, string>>
                {
                    Tuple.Create(0, "A 1"),
                    Tuple.Create(1, "B 2"),
                };
            }
            else if (deviceID.IsMea21_256Device())
            {
                return new List<Tuple<int, string>>
                {
                    Tuple.Create(0, "1"),
                    Tuple.Create(1, "2"),
                };
            }
            else if (deviceID.IsScuDevice())
            {
                if (deviceID.IsScuMultiInstance())
                {
                    // multi instance ids must match the unique bit, since the same card can have
                    // multiple stim inputs with same bit ID (which would otherwise result in desc conflicts.
                    return new List<Tuple<int, string>>
                    {
                        Tuple.Create(0, "1"),
                        Tuple.Create(1, "2"),
                        Tuple.Create(2, "3"),
                        Tuple.Create(3, "4"),
                        Tuple.Create(4, "5"),
                        Tuple.Create(5, "6"),
                        Tuple.Create(6, "7"),
                        Tuple.Create(7, "8"),
                    };
                }
                else
                {
                    // Single-instance SCU offers two ids, the same count as the two values its
                    // divisor of 8 gives in InitInfos.
                    return new List<Tuple<int, string>>
                    {
                        Tuple.Create(0, "1"),
                        Tuple.Create(1, "2"),
                    };
                }
            }
            else if (deviceID.IsPeltavikDevice())
            {
                return new List<Tuple<int, string>>
                {
                    Tuple.Create(0, "1"),
                    Tuple.Create(1, "2"),
                };
            }
            else
            {
                // Unrecognized devices get an empty list, not null.
                return new List<Tuple<int, string>>();
            }
        }

        /// <summary>
        /// Chooses one static table by device family, and for Mea21_256 also by layout, copies it
        /// with the SortedDictionary copy constructor, then removes entries the device cannot use.
        /// Because the Remove calls act on the copy, the static tables are the same on every call.
        /// The result is never null; an unknown device returns an empty dictionary at once, before
        /// the filters.
        /// </summary>
        public static SortedDictionary<EnDigitalOutInstrument, string> GetAvailableDigitalOutInstruments(DeviceID deviceID, int virtualVirtualDevice, EnStimulationLayoutConfiguration stimulationLayoutConfiguration, bool isScuStimulatorMultiInstanceMode)
        {
            SortedDictionary<EnDigitalOutInstrument, string> availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>();

            // Mea21 and Mea21Lite both copy the Mea21 table; they differ only through the firmware
            // filter below, which applies to both.
            if (deviceID.IsMea21Device())
            {
                availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>
                (AvailableDigitalOutInstrumentsMea21);
            }
            else if (deviceID.IsMea21LiteDevice())
            {
                availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>
                (AvailableDigitalOutInstrumentsMea21);
            }
            else if (deviceID.IsW2100Device())
            {
                availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>
                (AvailableDigitalOutInstrumentsW2100);
                   
            }
            else if (deviceID.IsMea21_256Device())
            {
                // Only the three listed layouts set a table. For any other value, such as Unknown,
                // the empty dictionary from the top of the method is returned.
                if (stimulationLayoutConfiguration == EnStimulationLayoutConfiguration.SingleWell)
                {
                    availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>
                        (AvailableDigitalOutInstrumentsMea21_256_Layout1_2Wells);
                }
                else if (stimulationLayoutConfiguration == EnStimulationLayoutConfiguration.SixWell)
                {
                    availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>
                       (AvailableDigitalOutInstrumentsMea21_256_Layout3_6Wells);
                }
                else if (stimulationLayoutConfiguration == EnStimulationLayoutConfiguration.NineWell)
                {
                    availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>
                       (AvailableDigitalOutInstrumentsMea21_256_Layout4_4_Hilbert);
                }
            }
            else if (deviceID.IsScuDevice())
            {
                // Each headstage with a valid serial number overwrites this flag, so the last
                // valid one in the dictionary's enumeration order decides it. With no valid
                // headstage it stays false.
                bool isMccMode = false;

                foreach (var item in deviceID.Me2100Settings.HeadstageSettings)
                    if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(item.Value.SerialNumber))
                        isMccMode = item.Value.ScuHeadstageId == DeviceID.EnScuHeadstageId.Scu; 
                
                // isScuStimulatorMultiInstanceMode is read only on multi-instance devices: true
                // picks a combined table, false a separate one. Single-instance devices choose by
                // MCC mode alone.
                if (deviceID.IsScuMultiInstance())
                {
                    if (isMccMode)
                    {
                        availableInstruments = isScuStimulatorMultiInstanceMode ? 
                            new SortedDictionary<EnDigitalOutInstrument, string>(AvailableDigitalOutInstrumentsScuMultiInstanceMCC) :
                            new SortedDictionary<EnDigitalOutInstrument, string>(AvailableDigitalOutInstrumentsScuMultiInstanceMCCSeparate);
                    }
                    else
                    {
                        availableInstruments = isScuStimulatorMultiInstanceMode ? 
                            new SortedDictionary<EnDigitalOutInstrument, string>(AvailableDigitalOutInstrumentsScuMultiInstanceHS) :
                            new SortedDictionary<EnDigitalOutInstrument, string>(AvailableDigitalOutInstrumentsScuMultiInstanceHSSeparate);
                    }
                }
                else if (isMccMode)
                {
                    availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>(AvailableDigitalOutInstrumentsScuHs);
                }
                else
                {
                    availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string>(AvailableDigitalOutInstrumentsScu);
                }
            }
            else if (deviceID.IsPeltavikDevice())
            {
                availableInstruments = new SortedDictionary<EnDigitalOutInstrument, string> (AvailableDigitalOutInstrumentsPeltavik);
            }
            else
            {
                return availableInstruments;
            }

            //We dont support this feature with this device
            if ((deviceID.IsMea21Device() || deviceID.IsMea21LiteDevice()) && deviceID.BcdDevice < 0x0300)
            {
                // Mea21 and Mea21Lite with a BcdDevice below 0x0300 lose the generator entry:
                // 0x0250 drops it, 0x0300 keeps it. Remove on a missing key returns false and does
                // not throw.
                availableInstruments.Remove(EnDigitalOutInstrument.DigitalOutStimulator);
            }

            // Runs for every family that reaches this point, so RtFeedback is present only when
            // the device reports realtime feedback as available. On a Mea21_256 device with an
            // unlisted layout the dictionary is already empty and both Remove calls do nothing.
            if (!deviceID.IsRealtimeFeedbackAvailable())
            {
                availableInstruments.Remove(EnDigitalOutInstrument.RtFeedback);
            }

            return availableInstruments;
        }

        /// <summary>
        /// Builds a fixed list of start triggers and pairs each with its description text. The
        /// device only matters through the Mea21 test.
        /// </summary>
        public static List<Tuple<EnStartStopTrigger, string>> GetAvailableStartSources(EnOutputMode outputMode, DeviceID deviceID)
        {
            // DigIn15 sits third, straight after Manual and Dacq, ahead of DigIn1 to DigIn14 and
            // then DigIn16; this order carries through to the returned list.
            List<EnStartStopTrigger> availableStartSources = new List<EnStartStopTrigger> { EnStartStopTrigger.Manual, EnStartStopTrigger.Dacq, EnStartStopTrigger.DigIn15,
                                                                                            EnStartStopTrigger.DigIn1,EnStartStopTrigger.DigIn2,EnStartStopTrigger.DigIn3,EnStartStopTrigger.DigIn4,
                                                                                            EnStartStopTrigger.DigIn5,EnStartStopTrigger.DigIn6,EnStartStopTrigger.DigIn7,EnStartStopTrigger.DigIn8,
                                                                                            EnStartStopTrigger.DigIn9,EnStartStopTrigger.DigIn10,EnStartStopTrigger.DigIn11,EnStartStopTrigger.DigIn12,
                                                                                            EnStartStopTrigger.DigIn13,EnStartStopTrigger.DigIn14,EnStartStopTrigger.DigIn16      
            };
            if (deviceID.IsMea21Device())
            {
                // Only Mea21 gets RealtimeFeedback, appended as the last entry.
                availableStartSources.Add(EnStartStopTrigger.RealtimeFeedback);
            }

            // Select keeps the list order. Each label comes from GetEnumDescription called on the
            // output mode with the trigger, so the same trigger can get different text under
            // different output modes.
            return availableStartSources.Select(availableStartTrigger => Tuple.Create(availableStartTrigger, outputMode.GetEnumDescription(availableStartTrigger))).ToList();
        }

        public void SetStimulationLayoutConfigurationForMea21_256(EnStimulationLayoutConfiguration stimulationLayoutConfiguration)
        {
            // Has the same effect as setting the public property directly.
            StimulationLayoutConfigurationForMea21_256 = stimulationLayoutConfiguration;
        }

        public string GetBitInfosXmlString()
        {
            // Serializes only the bit list, not the whole settings object.
            return YaxSerialization.ToXmlString(BitInfos);
        }

        public string GetStimulusInfosXmlString()
        {
            // Serializes only the stimulus list.
            return YaxSerialization.ToXmlString(StimulusInfos);
        }

        #region SettingsBase overrides
        public override string GetXmlString()
        {
            // Serializes every public property, including Version, both lists and the display
            // settings.
            return YaxSerialization.ToXmlString(this);
        }

        public static ResultTuple FromXmlString(string xmlString, out DigitalOutSettings settings)
        {
            // Uses ThrowWarningsAndErrors. The YAXErrorIfMissed Ignore attribute on
            // StimulationLayoutConfigurationForMea21_256 lets XML without that element load, and
            // the value from the constructor, SingleWell, remains. The parse outcome comes back as
            // the ResultTuple and the object through the out parameter.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }
        #endregion
    }
}
