// Stand-in for the device library's list of the USB devices on the bus (the device side, not
// rebuilt): lists the named devices and reports their arrival and removal.
namespace Branelor.Usb
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CBranelorUsbListNet : IDisposable
    {
        private List<CBranelorUsbListEntryNet> entries = new List<CBranelorUsbListEntryNet>();

        public CBranelorUsbListNet()
        {
            NamedDevices.Arrived += OnArrived;
            NamedDevices.Removed += OnRemoved;
        }

        public CBranelorUsbListNet(DeviceEnumNet deviceEnum)
            : this()
        {
            Initialize(deviceEnum);
        }

        public event OnDeviceArrivalRemoval DeviceArrival;

        public event OnDeviceArrivalRemoval DeviceRemoval;

        /// <summary>
        /// Takes a fresh snapshot of the devices on the bus.
        /// </summary>
        public void Initialize(DeviceEnumNet deviceEnum)
        {
            entries = NamedDevices.All.Select(d => new CBranelorUsbListEntryNet(d)).ToList();
        }

        public uint GetNumberOfDevices() => (uint)entries.Count;

        public CBranelorUsbListEntryNet GetUsbListEntry(uint index) => entries[(int)index];

        public List<CBranelorUsbListEntryNet> GetUsbListEntries() => entries.ToList();

        public void Dispose()
        {
            NamedDevices.Arrived -= OnArrived;
            NamedDevices.Removed -= OnRemoved;
        }

        private void OnArrived(NamedDevice device)
        {
            var entry = new CBranelorUsbListEntryNet(device);
            entries.Add(entry);
            DeviceArrival?.Invoke(entry);
        }

        private void OnRemoved(NamedDevice device)
        {
            CBranelorUsbListEntryNet entry = entries.FirstOrDefault(e => e.Device == device) ?? new CBranelorUsbListEntryNet(device);
            entries.Remove(entry);
            DeviceRemoval?.Invoke(entry);
        }
    }
}
