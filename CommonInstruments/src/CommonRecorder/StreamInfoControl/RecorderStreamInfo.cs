/*
 * Holds the view state of one recorded stream: its instrument and stream IDs, the continuous and
 * triggered flags, and an index into its list of trigger configurations from which
 * SelectedTriggerConfig is looked up. The two flags are separate fields, and nothing here keeps
 * them exclusive.
 */
using System.Collections.Generic;
using System.Linq;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using WpfTools.MVVM;

namespace CommonInstruments.CommonRecorder.StreamInfoControl
{
    /// <summary>
    /// A stream the recorder records: whether it is recorded continuously or within the intervals
    /// of a trigger configuration, and which.
    /// </summary>
    public class RecorderStreamInfo : ViewModelBase
    {
        private bool isContinuous;
        private bool isTriggered;
        private int triggerIndex;
        private bool isTriggerConfigVisible;

        public InstrumentIdentifier BranelorInstrumentID { get; set; }

        public StreamID DataStreamID { get; set; }

        public List<TriggerConfiguration> TriggerConfigurations { get; private set; } = new List<TriggerConfiguration>();

        public bool IsContinuous
        {
            get => isContinuous;
            set
            {
                isContinuous = value;
                OnChanged();
            }
        }

        public bool IsTriggered
        {
            get => isTriggered;
            set
            {
                isTriggered = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The index of the trigger configuration the stream is recorded with.
        /// </summary>
        public int TriggerIndex
        {
            get => triggerIndex;
            set
            {
                triggerIndex = value;
                OnChanged();
                // SelectedTriggerConfig depends on the index, so it is raised as well.
                OnChanged(nameof(SelectedTriggerConfig));
            }
        }

        public int SelectedTriggerConfigIndex => TriggerIndex;

        /// <summary>
        /// ElementAtOrDefault returns null for an index out of range, such as -1, or 2 when there
        /// are two configurations. A new empty TriggerConfiguration is then returned instead: a
        /// fresh one on each read, and not part of the list.
        /// </summary>
        public TriggerConfiguration SelectedTriggerConfig => TriggerConfigurations.ElementAtOrDefault(TriggerIndex) ?? new TriggerConfiguration();

        public bool IsTriggerConfigVisible
        {
            get => isTriggerConfigVisible;
            set
            {
                isTriggerConfigVisible = value;
                OnChanged();
            }
        }

        public void SetTriggerConfigurations(List<TriggerConfiguration> triggerConfigurations)
        {
            // A null list becomes an empty one. TriggerIndex is left unchanged, so it may now
            // point past the end, and SelectedTriggerConfig then falls back as described above.
            TriggerConfigurations = triggerConfigurations ?? new List<TriggerConfiguration>();
            OnChanged(nameof(TriggerConfigurations));
            OnChanged(nameof(SelectedTriggerConfig));
        }
    }
}
