using WpfTools.MVVM;

namespace BranelorDisplayControls.LongtermDisplayDisplay
{
    /// <summary>
    /// The zoom of the long-term display: the trace of one electrode at the electrodes' sample
    /// rate.
    /// </summary>
    public class LongtermTraceDisplayViewModel : ViewModelBase
    {
        public decimal ElectrodeSampleFrequency { get; set; }
    }
}
