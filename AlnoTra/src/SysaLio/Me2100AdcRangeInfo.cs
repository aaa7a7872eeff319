/*
 * Pairs an analog-out ADC range setting with base minimum and maximum values and builds a
 * millivolt label for it. AdcRangeName maps Bit0To15 through Bit8To23 to shifts of 8 down to 0.
 * DisplayAdcRange divides both bounds by two to that power and by 1000.
 */
namespace AlnoTra.SysaLio
{
	using static JaldeVia.DataSource;
	using WpfTools.MVVM;

	public class Me2100AdcRangeInfo
	{
		private readonly decimal minAdcRangeMax;
		private readonly decimal minAdcRangeMin;

		public Me2100AdcRangeInfo(EnAnalogOutAdcRange adcRange, decimal rangeMin, decimal rangeMax)
		{
			this.minAdcRangeMax = rangeMax;
			this.minAdcRangeMin = rangeMin;
			this.AdcRange = adcRange;
		}

		public EnAnalogOutAdcRange AdcRange { get; }

		public string AdcRangeName
		{
			get
			{
				// Any enum value not listed below leaves the name empty.
				string adcRangeName = "";
				switch (this.AdcRange)
				{
					case EnAnalogOutAdcRange.Bit0To15:
						adcRangeName = this.DisplayAdcRange(8);
						break;

					case EnAnalogOutAdcRange.Bit1To16:
						adcRangeName = this.DisplayAdcRange(7);
						break;

					case EnAnalogOutAdcRange.Bit2To17:
						adcRangeName = this.DisplayAdcRange(6);
						break;

					case EnAnalogOutAdcRange.Bit3To18:
						adcRangeName = this.DisplayAdcRange(5);
						break;

					case EnAnalogOutAdcRange.Bit4To19:
						adcRangeName = this.DisplayAdcRange(4);
						break;

					case EnAnalogOutAdcRange.Bit5To20:
						adcRangeName = this.DisplayAdcRange(3);
						break;

					case EnAnalogOutAdcRange.Bit6To21:
						adcRangeName = this.DisplayAdcRange(2);
						break;

					case EnAnalogOutAdcRange.Bit7To22:
						adcRangeName = this.DisplayAdcRange(1);
						break;

					case EnAnalogOutAdcRange.Bit8To23:
						adcRangeName = this.DisplayAdcRange(0);
						break;
				}

				return adcRangeName;
			}
		}

		private string DisplayAdcRange(int shift)
		{
			// For example, with shift 8 the denominator is 256, and a rangeMax of 1024000 gives
			// 1024000 / 256 / 1000 = 4, shown as +4.00. The minimum takes its sign from its value,
			// while the maximum gets a literal plus.
			int denominator = 1 << shift;
			return string.Format("{0:F2} to +{1:F2} mV", this.minAdcRangeMin / denominator / 1000, this.minAdcRangeMax / denominator / 1000);
		}
	}
}
