/*
 * Lets the dialog edit trigger configurations apart from the list it was given. The constructor
 * builds its own list from the Copy of each configuration. The duration and sweep properties all
 * read and write PostTriggerTimeMilliSec of the selected configuration, shown either as hours,
 * minutes and seconds or as milliseconds. HandleOkButtonClicked checks the whole list before the
 * caller accepts it.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.Tools;
using NorneMex.Core.Instruments.TriggerHandling;
using WpfTools.MVVM;

namespace CommonInstruments.CommonRecorder.TriggerConfigurationDialog
{
    /// <summary>
    /// The state of the trigger configuration dialog: copies of the recorder's trigger
    /// configurations, of which the selected one is edited; the recorder takes the copies back only
    /// when the dialog is confirmed.
    /// </summary>
    public class DlgTriggerConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Public, and also returned by TriggerConfigurations, so the caller can read the edited
        /// list through either.
        /// </summary>
        public readonly List<TriggerConfiguration> triggerSetupTriggerConfigurations;
        private TriggerConfiguration selectedConfiguration;

        public DlgTriggerConfigurationViewModel(TriggerStreamInfoList availableTriggerStreams, List<TriggerConfiguration> triggerConfigurations)
        {
            AvailableTriggerStreams = availableTriggerStreams;
            triggerSetupTriggerConfigurations = triggerConfigurations.Select(c => c.Copy()).ToList();
            // Null when no configurations were passed; the getters then show 0 and the setters
            // change nothing.
            selectedConfiguration = triggerSetupTriggerConfigurations.FirstOrDefault();
        }

        public TriggerStreamInfoList AvailableTriggerStreams { get; }

        public List<TriggerConfiguration> TriggerConfigurations => triggerSetupTriggerConfigurations;

        public TriggerConfiguration SelectedConfiguration
        {
            get => selectedConfiguration;
            set
            {
                selectedConfiguration = value;
                OnChanged();
                // The duration parts and SweepMilliseconds are derived from the selection, so they
                // are raised along with it.
                OnChanged(nameof(DurationHours));
                OnChanged(nameof(DurationMinutes));
                OnChanged(nameof(DurationSeconds));
                OnChanged(nameof(SweepMilliseconds));
            }
        }

        /// <summary>
        /// Integer division drops the milliseconds; for example, 3,723,500 ms gives 3723 s, shown
        /// as 1 h, 2 min, 3 s.
        /// </summary>
        private long DurationInSeconds => (selectedConfiguration?.PostTriggerTimeMilliSec ?? 0) / 1000;

        /// <summary>
        /// The duration of a start trigger's interval (its post-trigger time), in parts.
        /// </summary>
        public int DurationHours
        {
            get => (int)(DurationInSeconds / 3600);
            // Each part setter passes the other two current parts, so only the one being set
            // changes.
            set => SetDuration(value, DurationMinutes, DurationSeconds);
        }

        public int DurationMinutes
        {
            get => (int)(DurationInSeconds / 60 % 60);
            set => SetDuration(DurationHours, value, DurationSeconds);
        }

        public int DurationSeconds
        {
            get => (int)(DurationInSeconds % 60);
            set => SetDuration(DurationHours, DurationMinutes, value);
        }

        /// <summary>
        /// The length of a sweep after its trigger, in ms.
        /// </summary>
        public int SweepMilliseconds
        {
            get => (int)(selectedConfiguration?.PostTriggerTimeMilliSec ?? 0);
            set
            {
                if (selectedConfiguration != null)
                {
                    selectedConfiguration.PostTriggerTimeMilliSec = value;
                }

                // Only SweepMilliseconds is raised here, not the duration parts.
                OnChanged();
            }
        }

        public ResultTuple HandleOkButtonClicked()
        {
            // An empty list passes; a single configuration with a value of 0 or less fails the
            // whole dialog.
            if (triggerSetupTriggerConfigurations.Any(c => c.PostTriggerTimeMilliSec <= 0))
            {
                return ResultTuple.CreateFailTuple("Every trigger configuration needs a duration.");
            }

            return ResultTuple.CreateOkTuple();
        }

        private void SetDuration(int hours, int minutes, int seconds)
        {
            if (selectedConfiguration != null)
            {
                // Example: setting minutes to 5 from 1 h 2 min 3 s gives ((60 + 5) * 60 + 3) *
                // 1000 = 3,903,000 ms. The 60L keeps the product in long, and any milliseconds
                // below a whole second are dropped.
                selectedConfiguration.PostTriggerTimeMilliSec = ((hours * 60L + minutes) * 60 + seconds) * 1000;
            }

            OnChanged(nameof(DurationHours));
            OnChanged(nameof(DurationMinutes));
            OnChanged(nameof(DurationSeconds));
        }
    }
}
