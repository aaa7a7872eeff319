// Stand-in for the device library's connection to one USB device (the device side, not rebuilt):
// connects to a named device; calls on a device that is not connected fail with CUsbExceptionNet.
namespace Branelor.Usb
{
    using System;
    using System.Collections.Generic;

    public class CBranelorUsbNet : IDisposable
    {
        private CBranelorUsbListEntryNet entry;

        internal NamedDevice Device { get; private set; }

        public uint Connect(CBranelorUsbListEntryNet listEntry, uint lockMask)
        {
            NamedDevice device = NamedDevices.Find(listEntry);
            if (device == null)
            {
                return (uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_FOUND;
            }

            entry = listEntry;
            Device = device;
            return (uint)CUsbExceptionNumberEnumNet.CUSBE_OK;
        }

        public virtual void Disconnect()
        {
            Device = null;
        }

        public bool IsConnected() => Device != null && NamedDevices.All.Contains(Device);

        public CBranelorUsbListEntryNet GetUsbListEntry() => entry;

        public DriverVersionNet GetVersion()
        {
            CheckConnected();
            return new DriverVersionNet(Device.FirmwareVersion);
        }

        /// <summary>
        /// The registers of the stand-in device read 0.
        /// </summary>
        public uint ReadRegister(uint address)
        {
            CheckConnected();
            return 0;
        }

        public void Dispose()
        {
            Disconnect();
        }

        internal NamedDevice CheckConnected()
        {
            if (!IsConnected())
            {
                throw new CUsbExceptionNet((uint)CUsbExceptionNumberEnumNet.CUSBE_DEVICE_NOT_CONNECTED, "Device is not connected");
            }

            return Device;
        }
    }
}
