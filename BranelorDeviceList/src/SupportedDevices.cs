using System;
using System.Collections.Generic;

namespace Branelor.DeviceList
{
    /// <summary>
    /// The (vendor ID, product ID) pairs of the USB devices that a device list accepts.
    /// </summary>
    public class SupportedDevices : List<Tuple<ushort, ushort>>
    {
        public void Add(ushort vendorId, ushort productId)
        {
            Add(Tuple.Create(vendorId, productId));
        }
    }
}
