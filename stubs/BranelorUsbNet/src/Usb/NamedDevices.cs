// Stand-in for the USB bus that the device library enumerates (the device side, not rebuilt). It
// shows no device unless a test plugs one in with Add, or the BRANELOR_USB_DEVICES setting (an
// environment variable) does, e.g. "1E26:C541:0001-A;1E26:C546:0002" (vendor and product ID in
// hex, serial number); an entry that does not parse is skipped. A device of the setting reports
// the channels of its product, and those of the headstages of its fourth field.
namespace Branelor.Usb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public static class NamedDevices
    {
        private static readonly List<NamedDevice> Devices = new List<NamedDevice>();

        // The channels a device of each product reports: its adapter, its ADC channels (electrodes
        // and the 8 analog inputs; the W2100's 4 x 42 headstage channels and 8 analog inputs) and its
        // digital words (digital in, feedback and sidebands). The SCU devices (ME2100, MEA2100-Lp, GE2100) have the electrodes of their headstages.
        private static readonly Dictionary<ushort, (AdapterTypeEnumNet Adapter, int Analog, int Digital)> ProductChannels =
            new Dictionary<ushort, (AdapterTypeEnumNet, int, int)>
            {
                { 0xC541, (AdapterTypeEnumNet.Usb4ChMe60, 68, 5) },
                { 0xC543, (AdapterTypeEnumNet.Usb4ChMe60, 68, 4) },
                { 0xC546, (AdapterTypeEnumNet.NoHeadstage, 8, 14) },
                { 0xC548, (AdapterTypeEnumNet.NoHeadstage, 8, 14) },
                { 0xC54E, (AdapterTypeEnumNet.NoHeadstage, 8, 14) },
                { 0xC588, (AdapterTypeEnumNet.NoHeadstage, 176, 2) }
            };

        static NamedDevices()
        {
            string setting = Environment.GetEnvironmentVariable("BRANELOR_USB_DEVICES") ?? string.Empty;
            foreach (string[] parts in setting.Split(';').Select(d => d.Split(':')).Where(p => p.Length == 3 || p.Length == 4))
            {
                if (ushort.TryParse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort vendorId)
                    && ushort.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort productId))
                {
                    var device = new NamedDevice(vendorId, productId, parts[2]);
                    if (ProductChannels.TryGetValue(productId, out var channels))
                    {
                        (device.AdapterType, device.AnalogChannels, device.DigitalChannels) = channels;
                    }

                    Devices.Add(device);
                    AddHeadstages(device, parts.Skip(3));
                }
            }
        }

        /// <summary>
        /// Gives a named device the headstages of the entry's fourth field, separated by commas:
        /// a W2100 its wireless headstages, each "ID/type/serial number/time slot" (the type by
        /// name or number, the time slot -1 for a headstage that is found but not selected), e.g.
        /// "1E26:C588:0003-A:1/OPTO_WITH_CURRENT_HS/HS-01/0,2/1/HS-02/1"; another device the
        /// headstages on the connectors of its signal collector unit, each "connector/ID/serial
        /// number/electrodes", e.g. "1E26:C546:0002-A:0/HEADST_ID_MEA2100_60_21/HS-03/60". A
        /// malformed headstage is skipped.
        /// </summary>
        private static void AddHeadstages(NamedDevice device, IEnumerable<string> field)
        {
            foreach (string[] hs in field.SelectMany(f => f.Split(',')).Select(h => h.Split('/')).Where(h => h.Length == 4))
            {
                if (device.ProductId == NamedDevice.W2100ProductId && int.TryParse(hs[0], out int id) && Enum.TryParse(hs[1], out HeadStageIDType.HeadstageTypeEnum type) && int.TryParse(hs[3], out int timeSlot))
                {
                    device.AddW2100Headstage(id, type, hs[2], timeSlot);
                }
                else if (device.ProductId != NamedDevice.W2100ProductId && uint.TryParse(hs[0], out uint connector) && Enum.TryParse(hs[1], out SCU_HeadstageIdEnumNet scuId) && int.TryParse(hs[3], out int electrodes))
                {
                    device.ScuHeadstages.Add((connector, scuId, hs[2], electrodes));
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
