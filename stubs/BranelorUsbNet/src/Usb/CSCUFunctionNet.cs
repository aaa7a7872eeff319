// Stand-in for the device library's functions of the signal collector unit (the device side, not
// rebuilt): its four headstage connectors hold the headstages it was given
// (NamedDevice.ScuHeadstages), which have no stimulators, and it has no analog output; settings
// are taken and not kept.
namespace Branelor.Usb
{
    public class CSCUFunctionNet
    {
        private const uint NumberOfConnectors = 4;
        private readonly CBranelorUsbNet device;

        public CSCUFunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public uint GetMaxNumberOfHeadstages()
        {
            device.CheckConnected();
            return NumberOfConnectors;
        }

        /// <summary>
        /// Bit n marks connector n as populated.
        /// </summary>
        public uint GetAvailableHeadstages()
        {
            uint available = 0;
            device.CheckConnected().ScuHeadstages.ForEach(headstage => available |= 1u << (int)headstage.Connector);
            return available;
        }

        public bool IsHeadstageAvailable(uint connector) => (GetAvailableHeadstages() & (1u << (int)connector)) != 0;

        public string GetHeadstageSerialNumber(uint connector) => Headstage(connector).SerialNumber;

        public SCU_HeadstageIdEnumNet GetHeadstageID(uint connector) => Headstage(connector).Id;

        public uint GetHeadstageNumberOfAnalogChannels(uint connector) => (uint)Headstage(connector).AnalogChannels;

        /// <summary>
        /// The headstages have no stimulators and amplify by 1 (1000 permille) into the device's
        /// ADC.
        /// </summary>
        public uint GetHeadstageNumberOfStimulationChannels(uint connector) => OfHeadstage(connector, 0);

        public uint GetHeadstageGainInPermille(uint connector) => OfHeadstage(connector, 1000);

        public uint GetHeadstageAdcRangeInMicroVolt(uint connector) => OfHeadstage(connector, NamedDevice.RangeInMicroVolt);

        public uint GetHeadstageAdcBits(uint connector) => OfHeadstage(connector, NamedDevice.AdcBits);

        public uint GetHeadstageDacVoltageRangeInMilliVolt(uint connector) => throw NoStimulator(connector);

        public uint GetHeadstageDacVoltageResolutionInMicroVolt(uint connector) => throw NoStimulator(connector);

        public uint GetHeadstageDacCurrentRangeInMicroAmpere(uint connector) => throw NoStimulator(connector);

        public uint GetHeadstageDacCurrentResolutionInNanoAmpere(uint connector) => throw NoStimulator(connector);

        public uint GetHeadstageDacBits(uint connector) => throw NoStimulator(connector);

        public bool HasHSPowerSwitch()
        {
            device.CheckConnected();
            return false;
        }

        public void PowerHS(uint connector, bool power) => device.CheckConnected();

        public bool IsHSPowered(uint connector) => IsHeadstageAvailable(connector);

        public void SetDacqLegacyMode(bool legacyMode) => device.CheckConnected();

        public void SetReferenceElectrodeSwitchState(uint connector, ReferenceElectrodeSwitchPositionEnumNet position) => device.CheckConnected();

        public void SetReferenceElectrodeMode(uint connector, ReferenceElectrodeModeEnumNet mode) => device.CheckConnected();

        public CFilterPropertyNet[] GetFilterProperties(SCUDacqGroupChannelEnumNet group, uint connector)
        {
            device.CheckConnected();
            return new CFilterPropertyNet[0];
        }

        public bool HasAnalogOut()
        {
            device.CheckConnected();
            return false;
        }

        public void EnableAnalogOut(bool enable) => throw NoAnalogOut();

        public bool IsAnalogOutEnabled()
        {
            device.CheckConnected();
            return false;
        }

        public void SetAnalogOutDACRange(AnalogOutDacRangeEnumNet range) => throw NoAnalogOut();

        public AnalogOutDacRangeEnumNet GetAnalogOutDACRange() => throw NoAnalogOut();

        public void SetAnalogOutADCRange(uint range) => throw NoAnalogOut();

        public uint GetAnalogOutADCRange() => throw NoAnalogOut();

        public void AutomaticAnalogOut(bool automatic) => throw NoAnalogOut();

        public bool IsAutomaticAnalogOut()
        {
            device.CheckConnected();
            return false;
        }

        public void SetAnalogOutChannels(uint outChannel, uint sourceChannel) => throw NoAnalogOut();

        public uint GetAnalogOutChannels(uint outChannel) => throw NoAnalogOut();

        private (uint Connector, SCU_HeadstageIdEnumNet Id, string SerialNumber, int AnalogChannels) Headstage(uint connector)
        {
            foreach (var headstage in device.CheckConnected().ScuHeadstages)
            {
                if (headstage.Connector == connector)
                {
                    return headstage;
                }
            }

            throw new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND, "No headstage on connector " + connector);
        }

        // A property all headstages share, asked of the one on the connector.
        private uint OfHeadstage(uint connector, uint value)
        {
            Headstage(connector);
            return value;
        }

        private CUsbExceptionNet NoStimulator(uint connector)
        {
            Headstage(connector);
            return new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND, "No stimulator on the headstage of connector " + connector);
        }

        private CUsbExceptionNet NoAnalogOut()
        {
            device.CheckConnected();
            return new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND, "No analog output");
        }
    }
}
