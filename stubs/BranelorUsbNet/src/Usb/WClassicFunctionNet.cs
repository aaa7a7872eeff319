// Stand-in for the device library's functions of the classic wireless receiver (the device side,
// not rebuilt): no wireless headstage answers the stand-in; settings are taken and not kept.
namespace Branelor.Usb
{
    public class WClassicFunctionNet
    {
        private readonly CBranelorUsbNet device;
        private byte selectedHeadstage;

        internal WClassicFunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public void SetHWSelectedChannels(bool[] selectedChannels, uint virtualDevice) => device.CheckConnected();

        public bool GetHasRedLedHeadstage()
        {
            device.CheckConnected();
            return false;
        }

        public void SetSelectedHeadstage(byte headstage)
        {
            device.CheckConnected();
            selectedHeadstage = headstage;
        }

        public byte GetSelectedHeadstage()
        {
            device.CheckConnected();
            return selectedHeadstage;
        }

        public void ScanForHeadstages() => device.CheckConnected();

        /// <summary>
        /// Bit mask of the headstages found: none.
        /// </summary>
        public byte GetScanHeadstagesResult(int timeout)
        {
            device.CheckConnected();
            return 0;
        }

        public uint GetSerialNumberHeadstage()
        {
            device.CheckConnected();
            throw new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND, "No headstage");
        }

        public uint GetRFConnectionStatus()
        {
            device.CheckConnected();
            return 0;
        }

        public void SetRFPower(ushort power) => device.CheckConnected();

        public ushort GetRFPower()
        {
            device.CheckConnected();
            return 0;
        }

        public void SetWPAType(ushort numberOfChannels, uint virtualDevice) => device.CheckConnected();
    }
}
