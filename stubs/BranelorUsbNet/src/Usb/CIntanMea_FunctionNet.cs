// Stand-in for the device library's functions of the amplifier chips of the CI4600 VDI (the device
// side, not rebuilt): the stand-in lists no bandwidths or high-pass filters; settings are taken and
// not kept.
namespace Branelor.Usb
{
    public class CIntanMea_FunctionNet
    {
        private readonly CBranelorUsbNet device;

        public CIntanMea_FunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        /// <summary>
        /// The high-pass filter frequency in micro-hertz; -1 ends the list.
        /// </summary>
        public long GetDSPHighPassByIndex(ushort index)
        {
            device.CheckConnected();
            return -1;
        }

        public int GetLowerFrequencyByIndex(ushort index)
        {
            device.CheckConnected();
            return -1;
        }

        public int GetUpperFrequencyByIndex(ushort index)
        {
            device.CheckConnected();
            return -1;
        }

        public void SetBandwidthByIndex(int upperIndex, int lowerIndex) => device.CheckConnected();

        public void SetDSPHighPassByIndex(int index) => device.CheckConnected();

        public void SetDiagnosticMode(byte mode) => device.CheckConnected();

        public void SetIntanRegister(ushort address, int value) => device.CheckConnected();

        public int GetIntanRegister(ushort chip, ushort address)
        {
            device.CheckConnected();
            return 0;
        }

        public void AmplifierSettle() => device.CheckConnected();

        public void BeginImpedanceCheck(int[] parameters) => device.CheckConnected();

        public int GetImpedanceResult(ushort channel)
        {
            device.CheckConnected();
            return 0;
        }
    }
}
