/*
 * Holds USB speed and root-hub details for a device. Clone and Copy make the same field-by-field
 * duplicate, one from an argument and one from this instance.
 */
namespace Branelor.DeviceTools
{
  public class DeviceUsbInfo
  {
    public int DeviceSpeed { get; set; }

    public int EnumerationSpeed { get; set; }

    public string RootHubName { get; set; }

    public string RootHubVendorName { get; set; }

    public int UsbVendorIdEnum { get; set; }

    public DeviceUsbInfo()
    {
      // A new instance starts EnumerationSpeed at -1 instead of the 0 the other ints get, and both
      // copy methods carry the current value over.
      EnumerationSpeed = -1;
    }

    public static DeviceUsbInfo Clone(DeviceUsbInfo other)
    {
      return new DeviceUsbInfo()
      {
        DeviceSpeed = other.DeviceSpeed,
        EnumerationSpeed = other.EnumerationSpeed,
        RootHubName = other.RootHubName,
        RootHubVendorName = other.RootHubVendorName,
        UsbVendorIdEnum = other.UsbVendorIdEnum
      };
    }

    public DeviceUsbInfo Copy()
    {
      return new DeviceUsbInfo()
      {
        DeviceSpeed = this.DeviceSpeed,
        EnumerationSpeed = this.EnumerationSpeed,
        RootHubName = this.RootHubName,
        RootHubVendorName = this.RootHubVendorName,
        UsbVendorIdEnum = this.UsbVendorIdEnum
      };
    }
  }
}
