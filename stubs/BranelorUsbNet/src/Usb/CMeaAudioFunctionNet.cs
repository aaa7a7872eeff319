// Stand-in for the device library's audio output functions of an MEA device (the device side, not
// rebuilt): the channels are taken and not kept.
namespace Branelor.Usb
{
    public class CMeaAudioFunctionNet
    {
        private readonly CBranelorUsbNet device;

        internal CMeaAudioFunctionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public void SetAudioChannels(s_setaudionet[] channels) => device.CheckConnected();

        public struct s_setaudionet
        {
            public int channel;
            public int amplification;
        }
    }
}
