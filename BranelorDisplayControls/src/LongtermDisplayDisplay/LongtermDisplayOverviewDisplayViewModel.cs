using System.Linq;
using Branelor.DataStream;
using GalteLio;

namespace BranelorDisplayControls.LongtermDisplayDisplay
{
    /// <summary>
    /// The overview of the long-term display: per electrode the lowest and the highest value of
    /// each data packet, in µV, at the packet's start in s.
    /// </summary>
    public class LongtermDisplayOverviewDisplayViewModel : ChannelDisplayViewModel
    {
        public const int MinimumSeries = 0;
        public const int MaximumSeries = 1;

        public LongtermDisplayOverviewDisplayViewModel()
            : base(new[] { "Minimum", "Maximum" })
        {
        }

        public decimal ElectrodeSampleFrequency { get; set; }

        public ElectrodeGains GainValues { get; set; } = new ElectrodeGains();

        public void AppendData(RawDataPacket<int> dataPacket)
        {
            double x = dataPacket.From / 1e6;
            foreach (var chunk in dataPacket.Data)
            {
                if (chunk.Value.Data.Length == 0)
                {
                    continue;
                }

                AddPoint(chunk.Key, MinimumSeries, x, OverviewZoomDisplayViewModel.ToMicroVolt(GainValues, 0, chunk.Key, chunk.Value.Data.Min()));
                AddPoint(chunk.Key, MaximumSeries, x, OverviewZoomDisplayViewModel.ToMicroVolt(GainValues, 0, chunk.Key, chunk.Value.Data.Max()));
            }
        }
    }
}
