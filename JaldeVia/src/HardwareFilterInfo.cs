/*
 * Read-only description of one hardware filter: its index, type, family, band, order, active flag
 * and corner frequency. The constructor takes the corner frequency before the band.
 */
namespace JaldeVia
{
	public class HardwareFilterInfo
	{
		public int Index { get; }
		public string FilterType { get; }
		public string FilterFamily { get; }
		public string FilterBand { get; }
		public int Order { get; }
		public bool IsActive { get; }
		public double CornerFrequency { get; }

		public HardwareFilterInfo(int index, string filterType, string filterFamily, double cornerFrequency, string filterBand, int order, bool isActive)
		{
			FilterType = filterType;
			FilterFamily = filterFamily;
			CornerFrequency = cornerFrequency;
			FilterBand = filterBand;
			Order = order;
			IsActive = isActive;
			Index = index;
		}
	}
}
