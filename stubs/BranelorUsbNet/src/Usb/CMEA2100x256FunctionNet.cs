// Stand-in for the device library's functions of the MEA2100-256 (the device side, not rebuilt):
// keeps the layout of the stimulation generator.
namespace Branelor.Usb
{
    public class CMEA2100x256FunctionNet
    {
        private readonly CBranelorUsbNet device;

        public CMEA2100x256FunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public void SetLayoutConfiguration(StimulationLayoutConfigurationEnumNet configuration) =>
            device.CheckConnected().StimulationLayout = configuration;

        public StimulationLayoutConfigurationEnumNet GetLayoutConfiguration() => device.CheckConnected().StimulationLayout;
    }
}
