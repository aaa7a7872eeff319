// Stand-in for the device library's functions of the second interface board generation (the
// device side, not rebuilt): its IO runs at 3.3 V.
namespace Branelor.Usb
{
    public class CInterfaceboard2FunctionNet
    {
        private readonly CBranelorUsbNet device;

        public CInterfaceboard2FunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public IoVoltageEnumNet GetIoVoltage()
        {
            device.CheckConnected();
            return IoVoltageEnumNet.Three3_Volt;
        }
    }
}
