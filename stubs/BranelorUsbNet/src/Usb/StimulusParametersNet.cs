// Stand-in for the device library's stimulation ranges and resolutions of a W2100 headstage.
namespace Branelor.Usb
{
    public class StimulusParametersNet
    {
        public int CurrentRangeInNanoAmp { get; set; }

        public int CurrentResolutionInNanoAmp { get; set; }

        public int VoltageRangeInMicroVolt { get; set; }

        public int VoltageResolutionInMicroVolt { get; set; }

        public int TimeResolutionInNanoSeconds { get; set; }
    }
}
