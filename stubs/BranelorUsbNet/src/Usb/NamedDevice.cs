// Stand-in for one device on the USB bus (the device side, not rebuilt): what it reports about
// itself and the headstages it was given, the samples it was handed to deliver, and what was
// downloaded to it.
namespace Branelor.Usb
{
    using System.Collections.Generic;
    using System.Linq;

    public class NamedDevice
    {
        // The ADC of the stand-in device: 24 bit signed samples over +-262144 uV, i.e. 31250 pV per
        // digit.
        internal const int AdcBits = 24;
        internal const int RangeInMicroVolt = 262144;
        internal const int ResolutionInPicoVolt = 31250;

        public NamedDevice(ushort vendorId, ushort productId, string serialNumber)
        {
            VendorId = vendorId;
            ProductId = productId;
            SerialNumber = serialNumber;
            DeviceName = "Device " + productId.ToString("X4");
            Manufacturer = string.Empty;
            Product = DeviceName;
            HwVersion = string.Empty;
            FirmwareVersion = string.Empty;
            Samples = new int[0][];
            ChannelData = new Dictionary<(uint Channel, STG_DestinationEnumNet Target), (int[] Amplitude, ulong[] Duration)>();
            DigitalOutData = new Dictionary<int, (int[] Value, ulong[] Duration)>();
            DigitalSources = new Dictionary<(DigitalTargetEnumNet Target, int Channel), (object Source, int Offset)>();
            DigitalOutGlobalRepeat = new Dictionary<int, bool>();
        }

        public ushort VendorId { get; }

        public ushort ProductId { get; }

        public ushort BcdDevice { get; set; }

        public string SerialNumber { get; }

        public string DeviceName { get; set; }

        public string Manufacturer { get; set; }

        public string Product { get; set; }

        public string HwVersion { get; set; }

        /// <summary>
        /// Version of the firmware in the device's main destination.
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// The adapter or headstage the device reports.
        /// </summary>
        public AdapterTypeEnumNet AdapterType { get; set; } = AdapterTypeEnumNet.NoHeadstage;

        /// <summary>
        /// Number of ADC channels (electrodes and analog inputs), besides the electrodes of the
        /// SCU headstages.
        /// </summary>
        public int AnalogChannels { get; set; }

        /// <summary>
        /// Number of digital words per frame that follow the analog channels.
        /// </summary>
        public int DigitalChannels { get; set; }

        /// <summary>
        /// The samples the device delivers while acquiring, one array per channel of the frame:
        /// the analog channels first (FrameAnalogChannels), then the digital words. Missing
        /// channels deliver zeros.
        /// </summary>
        public int[][] Samples { get; set; }

        /// <summary>
        /// Stimulus and sideband data downloaded to the stimulators, by stimulator channel and
        /// destination.
        /// </summary>
        public Dictionary<(uint Channel, STG_DestinationEnumNet Target), (int[] Amplitude, ulong[] Duration)> ChannelData { get; }

        /// <summary>
        /// Pulse patterns downloaded to the digital out stimulators, by digital output.
        /// </summary>
        public Dictionary<int, (int[] Value, ulong[] Duration)> DigitalOutData { get; }

        /// <summary>
        /// The sources set for the digital targets (digital outputs and their start and stop
        /// triggers), by target and channel: a DigitalSource of the device family's source enum
        /// and the bit offset.
        /// </summary>
        public Dictionary<(DigitalTargetEnumNet Target, int Channel), (object Source, int Offset)> DigitalSources { get; }

        /// <summary>
        /// Whether the digital out stimulator of a digital output repeats its pattern, by output.
        /// </summary>
        public Dictionary<int, bool> DigitalOutGlobalRepeat { get; }

        /// <summary>
        /// The trigger source and the retrigger modes (outside and in list mode) set for each
        /// stimulator trigger, by trigger.
        /// </summary>
        public Dictionary<uint, TriggerSourceEnumNet> TriggerSources { get; } = new Dictionary<uint, TriggerSourceEnumNet>();

        public Dictionary<uint, (RetriggerActionEnumNet Action, RetriggerActionEnumNet ListModeAction)> RetriggerModes { get; } =
            new Dictionary<uint, (RetriggerActionEnumNet Action, RetriggerActionEnumNet ListModeAction)>();

        internal bool W2100MultiHeadstageMode { get; set; }

        internal StimulationLayoutConfigurationEnumNet StimulationLayout { get; set; }

        internal Dictionary<uint, (int Vds, int Vgs)> GrapheneVoltages { get; } = new Dictionary<uint, (int Vds, int Vgs)>();

        /// <summary>
        /// Mode and port of each W2100 pulse generator, and whether the realtime feedback's sample
        /// timer runs.
        /// </summary>
        internal Dictionary<int, (PulseGenerator_Mode_EnumNet Mode, int Port)> PulseGeneratorModes { get; } = new Dictionary<int, (PulseGenerator_Mode_EnumNet, int)>();

        internal bool FeedbackTimerRunning { get; set; }

        /// <summary>
        /// Trigger mask of the last start request.
        /// </summary>
        public uint StartedTriggers { get; internal set; }

        internal int Sample(int channel, int frame)
        {
            int[][] samples = Samples;
            return channel < samples.Length && frame < samples[channel].Length ? samples[channel][frame] : 0;
        }

        internal int NumberOfFrames()
        {
            int frames = 0;
            foreach (int[] channel in Samples)
            {
                frames = System.Math.Max(frames, channel.Length);
            }

            return frames;
        }

        // The W2100 receiver and its wireless headstages: the receiver's first 4 x 42 channels
        // are those of the headstages, 42 per time slot (32 electrodes and 10 side channels).
        internal const ushort W2100ProductId = 0xC588;
        internal const int W2100ChannelsPerTimeSlot = 42;
        internal const int W2100ElectrodesPerTimeSlot = 32;
        internal const int W2100TimeSlots = 4;

        /// <summary>
        /// The wireless headstages a W2100 receiver finds; a headstage's entry is its place here.
        /// </summary>
        public List<W2100Headstage> W2100Headstages { get; } = new List<W2100Headstage>();

        /// <summary>
        /// Gives a W2100 receiver a headstage of 32 electrodes: its ID, type, serial number and the
        /// time slot it is selected in (-1: found, not selected). The stimulating types have two
        /// stimulators. A headstage in a time slot above 0 puts the receiver in multi-headstage
        /// mode.
        /// </summary>
        public W2100Headstage AddW2100Headstage(int id, HeadStageIDType.HeadstageTypeEnum type, string serialNumber, int timeSlot)
        {
            bool stimulating = type == HeadStageIDType.HeadstageTypeEnum.VOLTAGE_STIMULATION_HS
                || type == HeadStageIDType.HeadstageTypeEnum.CURRENT_STIMULATION_HS
                || type == HeadStageIDType.HeadstageTypeEnum.OPTO_WITH_CURRENT_HS;
            var headstage = new W2100Headstage(new HeadStageIDType
            {
                ID = id,
                HeadstageType = type,
                SN = serialNumber,
                Entry = (uint)W2100Headstages.Count,
                NumberOfAnalogChannels = W2100ElectrodesPerTimeSlot,
                NumberOfStimulationChannels = stimulating ? 2 : 0,
                HasOptoCurrentMessurement = type == HeadStageIDType.HeadstageTypeEnum.OPTO_WITH_CURRENT_HS
            }, timeSlot);
            W2100Headstages.Add(headstage);
            W2100MultiHeadstageMode |= timeSlot > 0;
            return headstage;
        }

        /// <summary>
        /// The headstages on the connectors of a signal collector unit (ME2100, MEA2100-Lp,
        /// GE2100): connector, ID, serial number and number of electrodes.
        /// </summary>
        public List<(uint Connector, SCU_HeadstageIdEnumNet Id, string SerialNumber, int AnalogChannels)> ScuHeadstages { get; } =
            new List<(uint, SCU_HeadstageIdEnumNet, string, int)>();

        /// <summary>
        /// The connectors whose headstage's electrodes the program enabled.
        /// </summary>
        internal HashSet<uint> ScuConnectorsEnabled { get; } = new HashSet<uint>();

        /// <summary>
        /// The analog channels of a frame: on a signal collector unit the electrodes of the
        /// headstages the program enabled come first, in connector order, then AnalogChannels.
        /// </summary>
        internal int FrameAnalogChannels => AnalogChannels + ScuHeadstages.Where(h => ScuConnectorsEnabled.Contains(h.Connector)).Sum(h => h.AnalogChannels);

        internal W2100Headstage W2100HeadstageInSlot(int timeSlot) => timeSlot < 0 ? null : W2100Headstages.Find(h => h.TimeSlot == timeSlot);

        /// <summary>
        /// The sample a channel delivers: on a W2100 receiver the channels of a time slot carry
        /// their samples only while a headstage selected in it samples, and zeros otherwise.
        /// </summary>
        internal int DeliveredSample(int channel, int frame)
        {
            bool silent = ProductId == W2100ProductId && channel < W2100TimeSlots * W2100ChannelsPerTimeSlot
                && W2100HeadstageInSlot(channel / W2100ChannelsPerTimeSlot)?.IsSampling != true;
            return silent ? 0 : Sample(channel, frame);
        }
    }
}
