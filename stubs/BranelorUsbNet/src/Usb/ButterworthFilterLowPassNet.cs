// Stand-in for the device library's description of a Butterworth lowpass filter that the realtime
// feedback of the device creates (the device side, not rebuilt): keeps its parameters.
namespace Branelor.Usb
{
    public class ButterworthFilterLowPassNet : CCreateFilterNet
    {
        public ButterworthFilterLowPassNet(int order, int maxOrder, int sampleRate, double cutoffFrequency)
        {
            Order = order;
            MaxOrder = maxOrder;
            SampleRate = sampleRate;
            CutoffFrequency = cutoffFrequency;
        }

        public int Order { get; }

        public int MaxOrder { get; }

        public int SampleRate { get; }

        public double CutoffFrequency { get; }
    }
}
