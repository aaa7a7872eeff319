/*
 * Keeps an observable list of recorder stream entries, one per trigger stream configuration added
 * through AddStreamInfo, and turns any property change on an entry into an EvtTriggerConfigChanged
 * event that carries that entry. Subscriptions are added and removed in the CollectionChanged
 * handler as entries enter and leave the list. AddStreamInfo also remembers the trigger streams
 * and configurations it was last given. ExecuteDialog edits those in a trigger configuration
 * dialog, writes the accepted values back, pushes them to every entry and asks the recorder to set
 * its trigger interval handlers. The visibility flag reaches every entry, whether it already
 * exists or is added later.
 */
namespace CommonInstruments.CommonRecorder.StreamInfoControl
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    using CommonInstruments.CommonRecorder.TriggerConfigurationDialog;

    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Core.Instruments.TriggerHandling;
    using NorneMex.Core.Streams;

    using WpfTools.MVVM;

    /// <summary>
    /// The StreamInfoCtrlViewModel.
    /// </summary>
    public class StreamInfoCtrlViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned only by the RecorderBase constructor; the parameterless constructor leaves it
        /// null. ExecuteDialog calls it after a dialog is accepted.
        /// </summary>
        private readonly RecorderBase recorder;

        /// <summary>
        /// The available trigger streams for one instrument.
        /// </summary>
        private TriggerStreamInfoList availableTriggerStreams;

        /// <summary>
        /// The available trigger configurations for one instrument.
        /// </summary>
        private List<TriggerConfiguration> availableTriggerConfigurations;

        /// <summary>
        /// The isTriggerConfigVisible.
        /// </summary>
        private bool isTriggerConfigVisible;

        /// <summary>
        /// Gets the StreamInfoCollection.
        /// </summary>
        public ObservableCollection<RecorderStreamInfo> StreamInfoCollection { get; private set; }

        /// <summary>
        /// Gets or sets the IsTriggerConfigVisible.
        /// </summary>
        public bool IsTriggerConfigVisible
        {
            get
            {
                return this.isTriggerConfigVisible;
            }

            set
            {
                // Existing entries get the new value here, and AddStreamInfo copies the stored
                // value onto entries added later.
                foreach (var streamInfo in this.StreamInfoCollection)
                {
                    streamInfo.IsTriggerConfigVisible = value;
                }

                this.isTriggerConfigVisible = value;
                this.OnChanged("IsTriggerConfigVisible");
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="StreamInfoCtrlViewModel"/> class.
        /// </summary>
        public StreamInfoCtrlViewModel()
        {
            this.Initialize();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="StreamInfoCtrlViewModel"/> class.
        /// </summary>
        public StreamInfoCtrlViewModel(RecorderBase recorder)
        {
            this.recorder = recorder;
            this.Initialize();
        }

        /// <summary>
        /// The initialize.
        /// </summary>
        private void Initialize()
        {
            this.StreamInfoCollection = new ObservableCollection<RecorderStreamInfo>();
            // Subscribing before any item is added ensures that every entry added later gets its
            // handler in CollectionChanged.
            this.StreamInfoCollection.CollectionChanged += this.CollectionChanged;

            // Until AddStreamInfo runs there are no stored configurations and no trigger streams,
            // so ExecuteDialog shows its message instead of opening the dialog.
            this.availableTriggerConfigurations = null;
        }

        /// <summary>
        /// Handles the CollectionChanged event
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled. Each item's handler is attached when it is added
            // and detached when it is removed, so removed entries stop raising
            // EvtTriggerConfigChanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (RecorderStreamInfo streamInfo in e.NewItems)
                    {
                        streamInfo.PropertyChanged += this.PropertyChanged;
                    }

                    break;
                }

                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (RecorderStreamInfo streamInfo in e.OldItems)
                    {
                        streamInfo.PropertyChanged -= this.PropertyChanged;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event
        /// </summary>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast holds because only RecorderStreamInfo items are ever subscribed. Every
            // property change is forwarded, whichever property changed.
            var streamInfo = (RecorderStreamInfo)sender;

            this.RaiseEvtTriggerConfigChanged(streamInfo);
        }

        public event Action<RecorderStreamInfo> EvtTriggerConfigChanged;

        /// <summary>
        /// The AddStreamInfo.
        /// </summary>
        /// <param name="instrument">
        /// The instrument.
        /// </param>
        /// <param name="tsc">
        /// The tsc.
        /// </param>
        public void AddStreamInfo(InstrumentIdentifier instrument, TriggerStreamConfiguration tsc, List<TriggerConfiguration> triggerConfigurations, TriggerStreamInfoList triggerStreams)
        {
            var streamInfo = new RecorderStreamInfo
                                 {
                                     BranelorInstrumentID = instrument,
                                     DataStreamID = tsc.StreamID,
                                     IsContinuous = tsc.IsContinuous
                                 };

            var isTriggered = tsc.IsTriggered;
            streamInfo.IsTriggered = isTriggered;
            streamInfo.TriggerIndex = tsc.TriggerConfigurationIndex;
            streamInfo.SetTriggerConfigurations(triggerConfigurations);
            streamInfo.IsTriggerConfigVisible = this.isTriggerConfigVisible;

            // Adding the entry subscribes to its changes through CollectionChanged. The trigger
            // streams and configurations stored afterwards replace those from any earlier call, so
            // the last call decides what ExecuteDialog edits.
            this.StreamInfoCollection.Add(streamInfo);

            this.availableTriggerStreams = triggerStreams;
            this.availableTriggerConfigurations = triggerConfigurations;
        }

        /// <summary>
        /// The Clear.
        /// </summary>
        public void Clear()
        {
            // Removing one item at a time raises a Remove notification with OldItems for each, so
            // every entry is unsubscribed. ObservableCollection.Clear would raise Reset instead,
            // which the CollectionChanged handler ignores.
            while (this.StreamInfoCollection.Count > 0)
            {
                this.StreamInfoCollection.RemoveAt(0);
            }
        }

        /// <summary>
        /// The execute dialog.
        /// </summary>
        public void ExecuteDialog()
        {
            // The dialog opens only when the last stored trigger stream list has at least one
            // stream; otherwise a message box is shown.
            if (this.availableTriggerStreams != null && this.availableTriggerStreams.AvailableTriggerStreams.Count > 0)
            {
                var dialog = new DlgTriggerConfiguration();
                var viewModel = new DlgTriggerConfigurationViewModel(this.availableTriggerStreams, this.availableTriggerConfigurations);

                dialog.DataContext = viewModel;
                if (dialog.ShowDialog() == true)
                {
                    // copy data from view model back to original configuration
                    for (var i = 0; i < this.availableTriggerConfigurations.Count; i++)
                    {
                        this.availableTriggerConfigurations[i].Copy(viewModel.triggerSetupTriggerConfigurations[i]);
                    }

                    // apply copied data to stream info
                    foreach (var si in this.StreamInfoCollection)
                    {
                        si.SetTriggerConfigurations(this.availableTriggerConfigurations);
                    }

                    this.recorder.SetTriggerIntervalHandlers();
                }
            }
            else
            {
                MessageBox.Show("No digital event stream for trigger found");
            }
        }

        private void RaiseEvtTriggerConfigChanged(RecorderStreamInfo arg)
        {
            // Copying the delegate to a local before the null check means an unsubscribe between
            // the check and the call cannot leave a null to invoke.
            var handler = this.EvtTriggerConfigChanged;
            if (handler != null)
            {
                handler(arg);
            }
        }
    }
}
