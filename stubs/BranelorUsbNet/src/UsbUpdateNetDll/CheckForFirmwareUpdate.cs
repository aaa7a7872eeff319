// Stand-in for the device library's firmware update of a device (the device side, not rebuilt):
// the stand-in device's firmware is always current, so no update is needed and none is listed.
namespace Branelor.UsbUpdateNetDll
{
    using System;
    using Branelor.Usb;

    public class CheckForFirmwareUpdate : IDisposable
    {
        public CheckForFirmwareUpdate(CBranelorUsbNet device)
        {
        }

        public bool ShowAllButton { get; set; }

        public void SetFirmwarePath(string firmwarePath)
        {
        }

        public void GetNewFirmwareFromIniFile()
        {
        }

        public void UpdateDictionary()
        {
        }

        public bool CheckFirmwareUpdateNeeded() => false;

        public FirmwareCodeEntry GetFirmwareEntry(CFirmwareDestinationNet destination) => null;

        public void DoFirmwareUpdate(bool showDialog)
        {
        }

        public void Dispose()
        {
        }
    }
}
