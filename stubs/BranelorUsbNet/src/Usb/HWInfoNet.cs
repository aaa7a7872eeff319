// Stand-in for the device library's hardware information of a device (the device side, not
// rebuilt).
namespace Branelor.Usb
{
    using System.Collections.Generic;

    public class HWInfoNet
    {
        private readonly CBranelorUsbNet device;

        internal HWInfoNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public uint GetNumberOfHWADCChannels(out int numberOfChannels)
        {
            numberOfChannels = device.CheckConnected().FrameAnalogChannels;
            return 0;
        }

        /// <summary>
        /// Returns 1: the stand-in device keeps no list of sample rates.
        /// </summary>
        public uint GetAvailableSampleRates(ref List<int> sampleRates)
        {
            device.CheckConnected();
            return 1;
        }

        public List<int> GetAvailableVoltageRangesInMicroVolt(int scale)
        {
            device.CheckConnected();
            return new List<int> { NamedDevice.RangeInMicroVolt };
        }
    }
}
