// Stand-in for the device library's pulse generator of the W2100 (the device side, not rebuilt):
// the device keeps the mode of each generator (NamedDevice.PulseGeneratorModes).
namespace Branelor.Usb
{
    public class PulseGeneratorNet
    {
        private readonly CBranelorUsbNet device;

        internal PulseGeneratorNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public void SetPulseLength(int generator, int length) => device.CheckConnected();

        public void SetPeriod(int generator, int period) => device.CheckConnected();

        public void SetModeSelect(int generator, PulseGenerator_Mode_EnumNet mode, int port)
        {
            device.CheckConnected().PulseGeneratorModes[generator] = (mode, port);
        }

        public void GetModeSelect(int generator, ref PulseGenerator_Mode_EnumNet mode, ref int port)
        {
            if (device.CheckConnected().PulseGeneratorModes.TryGetValue(generator, out var set))
            {
                (mode, port) = set;
            }
        }
    }
}
