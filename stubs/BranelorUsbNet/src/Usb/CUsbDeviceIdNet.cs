// Stand-in for the device library's USB identification of a listed device (the device side, not
// rebuilt).
namespace Branelor.Usb
{
    public class CUsbDeviceIdNet
    {
        internal CUsbDeviceIdNet(NamedDevice device)
        {
            IdVendor = (VendorIdEnumNet)device.VendorId;
            IdProduct = (ProductIdEnumNet)device.ProductId;
            BcdDevice = device.BcdDevice;
            BusType = BranelorBusTypeEnumNet.BranelorUsbBus;
        }

        public VendorIdEnumNet IdVendor { get; }

        public ProductIdEnumNet IdProduct { get; }

        public uint BcdDevice { get; }

        public BranelorBusTypeEnumNet BusType { get; }
    }
}
