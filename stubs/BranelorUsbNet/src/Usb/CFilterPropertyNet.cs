// Stand-in for the device library's description of one hardware filter of a device.
namespace Branelor.Usb
{
    public class CFilterPropertyNet
    {
        public FilterTypeEnumNet FilterType { get; set; }

        public string FilterFamily { get; set; }

        public double CornerFrequency { get; set; }

        public int CornerFrequencymHz => (int)(CornerFrequency * 1000);

        public FilterBandEnumNet FilterBand { get; set; }

        public uint Order { get; set; }

        public bool FilterActive { get; set; }
    }
}
