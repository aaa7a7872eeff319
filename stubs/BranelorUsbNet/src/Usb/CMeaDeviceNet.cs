// Stand-in for the device library's MEA data acquisition device (the device side, not rebuilt).
// Settings are taken and not kept; queries answer with the stand-in device's properties, and its
// interface reports the SCU when the device was given SCU headstages, else an unknown headstage.
namespace Branelor.Usb
{
    public class CMeaDeviceNet : CBranelorUsbDacqNet
    {
        public CMeaDeviceNet(BranelorBusTypeEnumNet busType)
            : this(null, null)
        {
        }

        public CMeaDeviceNet(OnChannelDataNet onChannelData, OnErrorNet onError)
            : base(onChannelData, onError)
        {
            MeaFeedbackFunctionNet = new MeaFeedbackFunctionNet(this);
            MeaAudioFunctionNet = new CMeaAudioFunctionNet(this);
            WClassicFunctionNet = new WClassicFunctionNet(this);
        }

        public MeaFeedbackFunctionNet MeaFeedbackFunctionNet { get; }

        public CMeaAudioFunctionNet MeaAudioFunctionNet { get; }

        public WClassicFunctionNet WClassicFunctionNet { get; }

        public uint GetMea21UsbPort()
        {
            CheckConnected();
            return 0;
        }

        public HeadstageIdEnumNet GetHeadstageID(uint connector)
        {
            // The connector argument is ignored in this stub. Every connector reports SCU when the
            // device has any SCU headstage, and otherwise the enum's default value.
            return CheckConnected().ScuHeadstages.Count > 0 ? HeadstageIdEnumNet.SCU : default(HeadstageIdEnumNet);
        }

        public int GetDeviceSpeed()
        {
            CheckConnected();
            return 0;
        }

        public int GetEnumerationSpeed()
        {
            CheckConnected();
            return 0;
        }

        public string GetDeviceRootHubVendorName()
        {
            CheckConnected();
            return string.Empty;
        }

        public int GetDeviceRootHubVendorEnum()
        {
            CheckConnected();
            return 0;
        }

        public AdapterTypeEnumNet GetAdapterType()
        {
            CheckConnected();
            return Device.AdapterType;
        }

        public byte GetConfiguration()
        {
            CheckConnected();
            return 1;
        }

        public void SetConfiguration(byte configuration)
        {
            CheckConnected();
        }

        /// <summary>
        /// In this stub, the trigger, checksum, timestamp, digital-in, channel-count and range
        /// setters below only check the connection and keep nothing, so no later query reflects
        /// them.
        /// </summary>
        public void SetTriggerMaskValue(uint mask, uint value, uint virtualDevice)
        {
            CheckConnected();
        }

        public void SetTriggerPeriod(uint period, uint virtualDevice)
        {
            CheckConnected();
        }

        public void EnableChecksum(bool enable, uint virtualDevice)
        {
            CheckConnected();
        }

        public void EnableTimestamp(bool enable, uint virtualDevice)
        {
            CheckConnected();
        }

        public void EnableDigitalIn(bool enable, uint virtualDevice)
        {
            CheckConnected();
        }

        public void EnableDigitalIn(DigitalDatastreamEnableEnumNet enable, uint virtualDevice)
        {
            CheckConnected();
        }

        public void SetNumberOfAnalogChannels(uint headstage1, uint headstage2, uint dsp, uint interfaceBoard, uint virtualDevice)
        {
            CheckConnected();
        }

        public void SetNumberOfChannels(int channels, uint virtualDevice)
        {
            CheckConnected();
        }

        public void SetVoltageRangeByIndex(int index, uint virtualDevice)
        {
            CheckConnected();
        }

        /// <summary>
        /// The stand-in device runs on its own clock.
        /// </summary>
        public bool IsMasterClock(uint virtualDevice)
        {
            CheckConnected();
            return true;
        }

        public uint GetMaxSamplingFrequency(int virtualDevice)
        {
            CheckConnected();
            // A fixed 50000 in this stub, whatever virtualDevice is given.
            return 50000;
        }

        public uint GetResolutionPerDigit(uint virtualDevice, DacqGroupChannelEnumNet group, out int resolution, out int exponent)
        {
            CheckConnected();
            resolution = NamedDevice.ResolutionInPicoVolt;
            exponent = 12;
            return 0;
        }

        public void GetAnalogValueUnit(uint virtualDevice, DacqGroupChannelEnumNet group, ref AnalogUnitEnumNet unit)
        {
            CheckConnected();
            unit = AnalogUnitEnumNet.Volt;
        }

        public void GetAdcZero(uint virtualDevice, DacqGroupChannelEnumNet group, out int adcZero)
        {
            CheckConnected();
            adcZero = 0;
        }

        public void GetDataFormat(uint virtualDevice, DacqGroupChannelEnumNet group, out int dataFormat)
        {
            CheckConnected();
            dataFormat = 3;
        }

        public void GetNumberOfDataBits(uint virtualDevice, DacqGroupChannelEnumNet group, out int numberOfDataBits)
        {
            CheckConnected();
            numberOfDataBits = NamedDevice.AdcBits;
        }

        public uint GetHardwareMinRange(uint virtualDevice, DacqGroupChannelEnumNet group, out int range, out int exponent)
        {
            CheckConnected();
            range = -NamedDevice.RangeInMicroVolt;
            exponent = 6;
            return 0;
        }

        public uint GetHardwareMaxRange(uint virtualDevice, DacqGroupChannelEnumNet group, out int range, out int exponent)
        {
            CheckConnected();
            range = NamedDevice.RangeInMicroVolt;
            exponent = 6;
            return 0;
        }

        public CFilterPropertyNet[] GetFilterProperties(DacqGroupChannelEnumNet group)
        {
            CheckConnected();
            // This stub always reports an empty filter list, so callers see no hardware filters.
            return new CFilterPropertyNet[0];
        }
    }
}
