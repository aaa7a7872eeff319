/*
 * Binds the recorder's start and stop trigger to the view. The mode properties read and write the
 * TriggerSetup directly and report each change to the recorder. The selected stream events are
 * kept in fields and copied into the setup as a stream ID and an entity ID. AddStreamInfo supplies
 * the events to choose from and can preselect the first one. SetTriggerSetup swaps in another
 * setup together with its selection, without writing to it.
 */
using System;
using NorneMex.Core.Instruments.TriggerHandling;
using WpfTools.MVVM;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// The start and stop trigger of the recorder: by hand, or an event of an available trigger
    /// stream. Changes are written to the recorder's trigger setup.
    /// </summary>
    public class RecorderTriggerSetupViewModel : ViewModelBase
    {
        /// <summary>
        /// May be null; the mode setters then skip the notice to the recorder.
        /// </summary>
        private readonly RecorderBase recorder;
        /// <summary>
        /// Replaced by SetTriggerSetup; every getter and Update method reads whichever setup is
        /// current at the time.
        /// </summary>
        private TriggerSetup triggerSetup;
        private TriggerStreamEntityInfo selectedStartTriggerStreamEntityInfo;
        private TriggerStreamEntityInfo selectedStopTriggerStreamEntityInfo;

        public RecorderTriggerSetupViewModel(TriggerSetup triggerSetup, RecorderBase recorder)
        {
            this.triggerSetup = triggerSetup;
            this.recorder = recorder;
            // Starts empty so the view has a collection to bind to before AddStreamInfo is called;
            // AvailableTriggerStreams stays null until then.
            TriggerStreamEntityInfos = new TriggerStreamEntityInfos();
        }

        public TriggerStreamInfoList AvailableTriggerStreams { get; private set; }

        public TriggerStreamEntityInfos TriggerStreamEntityInfos { get; private set; }

        public EnTriggerMode StartTriggerMode
        {
            get => triggerSetup.StartTriggerConfiguration.TriggerMode;
            set
            {
                triggerSetup.StartTriggerConfiguration.TriggerMode = value;
                OnChanged();
                // The recorder is told only after the mode is stored in the setup and the view has
                // been notified, so it sees the new mode.
                recorder?.HandleStartStopTriggerConfigChanged();
            }
        }

        public EnTriggerMode StopTriggerMode
        {
            get => triggerSetup.StopTriggerConfiguration.TriggerMode;
            set
            {
                triggerSetup.StopTriggerConfiguration.TriggerMode = value;
                OnChanged();
                recorder?.HandleStartStopTriggerConfigChanged();
            }
        }

        public TriggerStreamEntityInfo SelectedStartTriggerStreamEntityInfo
        {
            get => selectedStartTriggerStreamEntityInfo;
            set
            {
                // The field is set before the update because
                // UpdateTriggerSetupForSelectedStartTrigger reads the field, not the incoming
                // value.
                selectedStartTriggerStreamEntityInfo = value;
                UpdateTriggerSetupForSelectedStartTrigger();
                OnChanged();
            }
        }

        public TriggerStreamEntityInfo SelectedStopTriggerStreamEntityInfo
        {
            get => selectedStopTriggerStreamEntityInfo;
            set
            {
                selectedStopTriggerStreamEntityInfo = value;
                UpdateTriggerSetupForSelectedStopTrigger();
                OnChanged();
            }
        }

        /// <summary>
        /// Offers the events of the available trigger streams; with <paramref name="selectFirst"/>,
        /// an event not chosen yet becomes the first one, in the view and in the trigger setup.
        /// </summary>
        public void AddStreamInfo(TriggerStreamInfoList availableTriggerStreams, TriggerStreamEntityInfos entityInfos, bool selectFirst)
        {
            AvailableTriggerStreams = availableTriggerStreams;
            UpdateTriggerStreamEntityInfos(entityInfos);
            if (selectFirst && entityInfos.Infos.Count > 0)
            {
                // The ?? keeps an event that is already chosen; only a missing one becomes the
                // first entry. It goes through the property setter, so the setup gets its IDs.
                // Start and stop both default to that same first event. Nothing is chosen when the
                // list is empty or selectFirst is false.
                SelectedStartTriggerStreamEntityInfo = selectedStartTriggerStreamEntityInfo ?? entityInfos.Infos[0];
                SelectedStopTriggerStreamEntityInfo = selectedStopTriggerStreamEntityInfo ?? entityInfos.Infos[0];
            }
        }

        /// <summary>
        /// Shows <paramref name="setup"/> with the start (Item1) and stop (Item2) events chosen in it.
        /// </summary>
        public void SetTriggerSetup(TriggerSetup setup, Tuple<TriggerStreamEntityInfo, TriggerStreamEntityInfo> selectedInfos, TriggerStreamEntityInfos entityInfos)
        {
            triggerSetup = setup;
            TriggerStreamEntityInfos = entityInfos;
            // Writes the fields, not the properties, so the new setup keeps the stream and entity
            // IDs it already holds; a null tuple leaves both selections empty. Every dependent
            // property is then raised so the view rereads it from the new setup.
            selectedStartTriggerStreamEntityInfo = selectedInfos?.Item1;
            selectedStopTriggerStreamEntityInfo = selectedInfos?.Item2;
            OnChanged(nameof(TriggerStreamEntityInfos));
            OnChanged(nameof(StartTriggerMode));
            OnChanged(nameof(StopTriggerMode));
            OnChanged(nameof(SelectedStartTriggerStreamEntityInfo));
            OnChanged(nameof(SelectedStopTriggerStreamEntityInfo));
        }

        public void UpdateTriggerStreamEntityInfos(TriggerStreamEntityInfos entityInfos)
        {
            TriggerStreamEntityInfos = entityInfos;
            OnChanged(nameof(TriggerStreamEntityInfos));
        }

        /// <summary>
        /// Makes the chosen start event the start trigger of the setup; none chosen, none set.
        /// </summary>
        public void UpdateTriggerSetupForSelectedStartTrigger()
        {
            triggerSetup.StartTriggerConfiguration.EventStreamIDStart = selectedStartTriggerStreamEntityInfo?.StreamID;
            // With no selection the stream ID becomes null and the entity ID -1. An event without
            // an InfoEvent also gives -1 but keeps its stream ID.
            triggerSetup.StartTriggerConfiguration.EventEntityIDStart = selectedStartTriggerStreamEntityInfo?.InfoEvent?.ID ?? -1;
        }

        public void UpdateTriggerSetupForSelectedStopTrigger()
        {
            // Mirrors the start method for the stop configuration; for example, clearing the stop
            // selection sets EventStreamIDStop to null and EventEntityIDStop to -1.
            triggerSetup.StopTriggerConfiguration.EventStreamIDStop = selectedStopTriggerStreamEntityInfo?.StreamID;
            triggerSetup.StopTriggerConfiguration.EventEntityIDStop = selectedStopTriggerStreamEntityInfo?.InfoEvent?.ID ?? -1;
        }
    }
}
