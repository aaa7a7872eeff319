using WpfTools.MVVM;

namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// The peri-stimulus spike display: the spikes around the triggers, on a time axis in ms
    /// relative to the trigger.
    /// </summary>
    public class PsTsDisplayViewModel : ViewModelBase
    {
        public PsTsDisplayViewModel()
        {
            Spikes = new ChannelDisplayViewModel(new[] { "Spikes" });
        }

        public long XAxisMinimum { get; private set; }

        public long XAxisMaximum { get; private set; }

        /// <summary>
        /// Per electrode, a point per spike: its time in ms relative to the trigger, and the number
        /// of the trigger.
        /// </summary>
        public ChannelDisplayViewModel Spikes { get; }

        public void SetXAxisRange(long minimum, long maximum)
        {
            XAxisMinimum = minimum;
            XAxisMaximum = maximum;
            OnChanged(nameof(XAxisMinimum));
            OnChanged(nameof(XAxisMaximum));
        }
    }
}
