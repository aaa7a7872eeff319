// Stand-in for the device library's state of charge of a W2100 headstage.
namespace Branelor.Usb
{
    public class BatteryState
    {
        public string ChargeString { get; set; } = string.Empty;
    }
}
