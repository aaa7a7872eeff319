// Stand-in for the device library's handler that is called when a block of frames is ready.
namespace Branelor.Usb
{
    public delegate void OnChannelDataNet(CBranelorUsbDacqNet dacq, int handle, int numFrames);
}
