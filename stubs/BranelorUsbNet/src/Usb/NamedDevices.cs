// Stand-in for the USB bus that the device library enumerates (the device side, not rebuilt). It
// shows no device unless a test plugs one in with Add, or the BRANELOR_USB_DEVICES setting (an
// environment variable) does, e.g. "1E26:C541:0001-A;1E26:C546:0002" (vendor and product ID in
// hex, serial number).
namespace Branelor.Usb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public static class NamedDevices
    {
        private static readonly List<NamedDevice> Devices = new List<NamedDevice>();

        static NamedDevices()
        {
            string setting = Environment.GetEnvironmentVariable("BRANELOR_USB_DEVICES") ?? string.Empty;
            foreach (string[] parts in setting.Split(';').Select(d => d.Split(':')).Where(p => p.Length == 3))
            {
                Devices.Add(new NamedDevice(ushort.Parse(parts[0], NumberStyles.HexNumber),
                    ushort.Parse(parts[1], NumberStyles.HexNumber), parts[2]));
            }
        }

        internal static event Action<NamedDevice> Arrived;

        internal static event Action<NamedDevice> Removed;

        public static IList<NamedDevice> All
        {
            get
            {
                lock (Devices)
                {
                    return Devices.ToList();
                }
            }
        }

        /// <summary>
        /// Plugs a device in; open device lists report its arrival.
        /// </summary>
        public static void Add(NamedDevice device)
        {
            lock (Devices)
            {
                Devices.Add(device);
            }

            Arrived?.Invoke(device);
        }

        /// <summary>
        /// Unplugs a device; open device lists report its removal.
        /// </summary>
        public static void Remove(NamedDevice device)
        {
            lock (Devices)
            {
                Devices.Remove(device);
            }

            Removed?.Invoke(device);
        }

        internal static NamedDevice Find(CBranelorUsbListEntryNet entry)
        {
            return entry == null ? null : All.FirstOrDefault(d => d == entry.Device);
        }
    }
}
