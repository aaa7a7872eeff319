// Stand-in for the device library's description of a Butterworth band pass that the realtime
// feedback of the device creates (the device side, not rebuilt): keeps its parameters.
namespace Branelor.Usb
{
    public class ButterworthFilterBandPassNet : CCreateFilterNet
    {
        public ButterworthFilterBandPassNet(int order, int maxOrder, int sampleRate, double centralFrequency, double bandwidth)
        {
            Order = order;
            MaxOrder = maxOrder;
            SampleRate = sampleRate;
            CentralFrequency = centralFrequency;
            Bandwidth = bandwidth;
        }

        public int Order { get; }

        public int MaxOrder { get; }

        public int SampleRate { get; }

        public double CentralFrequency { get; }

        public double Bandwidth { get; }
    }
}
