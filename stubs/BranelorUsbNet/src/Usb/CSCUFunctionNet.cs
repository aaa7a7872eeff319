// Stand-in for the device library's functions of the signal collector unit (the device side, not
// rebuilt): its four headstage connectors are empty and it has no analog output; settings are
// taken and not kept.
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
        /// Bit n marks connector n as populated: none is.
        /// </summary>
        public uint GetAvailableHeadstages()
        {
            device.CheckConnected();
            return 0;
        }

        public bool IsHeadstageAvailable(uint connector) => (GetAvailableHeadstages() & (1u << (int)connector)) != 0;

        public string GetHeadstageSerialNumber(uint connector) => throw NoHeadstage(connector);

        public SCU_HeadstageIdEnumNet GetHeadstageID(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageNumberOfAnalogChannels(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageNumberOfStimulationChannels(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageGainInPermille(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageAdcRangeInMicroVolt(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageAdcBits(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageDacVoltageRangeInMilliVolt(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageDacVoltageResolutionInMicroVolt(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageDacCurrentRangeInMicroAmpere(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageDacCurrentResolutionInNanoAmpere(uint connector) => throw NoHeadstage(connector);

        public uint GetHeadstageDacBits(uint connector) => throw NoHeadstage(connector);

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

        private CUsbExceptionNet NoHeadstage(uint connector)
        {
            device.CheckConnected();
            return new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND, "No headstage on connector " + connector);
        }

        private CUsbExceptionNet NoAnalogOut()
        {
            device.CheckConnected();
            return new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND, "No analog output");
        }
    }
}
