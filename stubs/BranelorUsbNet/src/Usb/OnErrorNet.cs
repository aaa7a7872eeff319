// Stand-in for the device library's handler of errors during data acquisition.
namespace Branelor.Usb
{
    public delegate void OnErrorNet(string message, int result);
}
