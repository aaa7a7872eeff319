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
            foreach (string[] parts in setting.Split(';').Select(d => d.Split(':')).Where(p => p.Length == 3 || p.Length == 4))
            {
                Devices.Add(new NamedDevice(ushort.Parse(parts[0], NumberStyles.HexNumber),
                    ushort.Parse(parts[1], NumberStyles.HexNumber), parts[2]));
                AddW2100Headstages(Devices.Last(), parts.Skip(3));
            }
        }

        /// <summary>
        /// Gives a named W2100 the wireless headstages of the entry's fourth field, separated by
        /// commas, each "ID/type/serial number/time slot" (the type by name or number, the time
        /// slot -1 for a headstage that is found but not selected), e.g.
        /// "1E26:C588:0003:1/OPTO_WITH_CURRENT_HS/HS-01/0,2/1/HS-02/1". A malformed headstage is
        /// skipped.
        /// </summary>
        private static void AddW2100Headstages(NamedDevice device, IEnumerable<string> field)
        {
            foreach (string[] hs in field.SelectMany(f => f.Split(',')).Select(h => h.Split('/')).Where(h => h.Length == 4))
            {
                if (int.TryParse(hs[0], out int id) && Enum.TryParse(hs[1], out HeadStageIDType.HeadstageTypeEnum type) && int.TryParse(hs[3], out int timeSlot))
                {
                    device.AddW2100Headstage(id, type, hs[2], timeSlot);
                }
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
