// Stand-in for the device library's entry of a firmware file in the firmware list.
namespace Branelor.UsbUpdateNetDll
{
    public class FirmwareCodeEntry
    {
        public string filename;
    }
}
