// Stand-in for the device library's pulse generator of the W2100 (the device side, not rebuilt):
// keeps the mode of each generator.
namespace Branelor.Usb
{
    using System.Collections.Generic;

    public class PulseGeneratorNet
    {
        private readonly CBranelorUsbNet device;
        private readonly Dictionary<int, (PulseGenerator_Mode_EnumNet Mode, int Port)> modes = new Dictionary<int, (PulseGenerator_Mode_EnumNet, int)>();

        internal PulseGeneratorNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public void SetPulseLength(int generator, int length) => device.CheckConnected();

        public void SetPeriod(int generator, int period) => device.CheckConnected();

        public void SetModeSelect(int generator, PulseGenerator_Mode_EnumNet mode, int port)
        {
            device.CheckConnected();
            modes[generator] = (mode, port);
        }

        public void GetModeSelect(int generator, ref PulseGenerator_Mode_EnumNet mode, ref int port)
        {
            device.CheckConnected();
            if (modes.TryGetValue(generator, out var set))
            {
                (mode, port) = set;
            }
        }
    }
}
