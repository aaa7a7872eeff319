using System.Collections.Generic;
using WpfTools.MVVM;

namespace BranelorDisplayControls
{
    /// <summary>
    /// The display of the events of one channel: the times of the events in the time range that
    /// ends at <see cref="CurrentToTimeStamp"/>, in µs.
    /// </summary>
    public class SingleChannelEventDisplayViewModel : ViewModelBase
    {
        private long currentToTimeStamp;
        private object singleChannelEventDisplayView;


        public SingleChannelEventDisplayViewModel(SingleChannelEventDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public SingleChannelEventDisplaySettings DisplaySettings { get; private set; }

        /// <summary>
        /// The control that draws the display (kept as object, so that the view model loads where
        /// WPF is missing).
        /// </summary>
        public SingleChannelEventDisplay SingleChannelEventDisplayView
        {
            get => (SingleChannelEventDisplay)singleChannelEventDisplayView;
            set => singleChannelEventDisplayView = value;
        }

        public List<long> Events { get; } = new List<long>();

        /// <summary>
        /// The end of the shown time range; events older than the range are dropped.
        /// </summary>
        public long CurrentToTimeStamp
        {
            get => currentToTimeStamp;
            set
            {
                currentToTimeStamp = value;
                Events.RemoveAll(time => time < currentToTimeStamp - DisplaySettings.TimeRangeInMicroSeconds);
                OnChanged();
            }
        }

        public void SetSingleChannelEventDisplaySettings(SingleChannelEventDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public void AddEventData(List<long> events)
        {
            Events.AddRange(events);
            OnChanged(nameof(Events));
        }

        public void ResetView()
        {
            Events.Clear();
            currentToTimeStamp = 0;
            OnChanged(nameof(Events));
        }
    }
}
