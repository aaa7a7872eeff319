// Stand-in for the device library's firmware loader (the device side, not rebuilt): the stand-in
// device takes no firmware, so an update never succeeds.
namespace Branelor.Usb
{
    using System;

    public class CBranelorUsbFactoryNet
    {
        public bool UpdateFirmware(string firmwareFile, CBranelorUsbListEntryNet entry, CFirmwareDestinationNet destination,
            Action<int> progress, Action<string> status, bool force, uint options) => false;
    }
}
