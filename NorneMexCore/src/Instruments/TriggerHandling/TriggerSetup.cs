using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Branelor.DataStream;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// How a triggered instrument works: two trigger configurations, each with its own trigger
    /// events and intervals; the start and stop of the whole work; the streams it processes
    /// continuously or within the intervals of one of the configurations; and the event streams
    /// available as triggers.
    /// </summary>
    public class TriggerSetup
    {
        public TriggerSetup()
        {
            TriggerConfig1 = new TriggerConfiguration();
            TriggerConfig2 = new TriggerConfiguration { TriggerMode = EnTriggerMode.NONE };
            StartTriggerConfiguration = new StartTriggerConfiguration();
            StopTriggerConfiguration = new StopTriggerConfiguration();
            TriggerStreamConfigurationCollection = new TriggerStreamConfigurationCollection();
            AvailableTriggerStreams = new TriggerStreamInfoList();
        }

        /// <summary>
        /// The version of the setup's format; setups saved before version 2 lack the event infos of
        /// their trigger streams (InitTriggerConfigurationInfoStreamEvent).
        /// </summary>
        public int Version { get; set; } = 2;

        public TriggerConfiguration TriggerConfig1 { get; set; }

        public TriggerConfiguration TriggerConfig2 { get; set; }

        public StartTriggerConfiguration StartTriggerConfiguration { get; set; }

        public StopTriggerConfiguration StopTriggerConfiguration { get; set; }

        public TriggerStreamConfigurationCollection TriggerStreamConfigurationCollection { get; set; }

        public TriggerStreamInfoList AvailableTriggerStreams { get; set; }

        public List<TriggerConfiguration> GetTriggerConfigurations()
        {
            return new List<TriggerConfiguration> { TriggerConfig1, TriggerConfig2 };
        }

        public List<TriggerStreamConfiguration> GetAllStreamIDs()
        {
            return TriggerStreamConfigurationCollection.TriggerStreamConfigurations;
        }

        /// <summary>
        /// Lets the stream take part continuously.
        /// </summary>
        public void AddContinuousStream(StreamID streamID)
        {
            GetOrAdd(streamID).IsContinuous = true;
        }

        /// <summary>
        /// Sets how the stream takes part, and in the intervals of which configuration (0 or 1).
        /// </summary>
        public void SetTriggerConfiguration(StreamID dataStreamID, bool isContinuous, bool isTriggered, int triggerConfigurationIndex)
        {
            TriggerStreamConfiguration configuration = GetOrAdd(dataStreamID);
            configuration.IsContinuous = isContinuous;
            configuration.IsTriggered = isTriggered;
            configuration.TriggerConfigurationIndex = triggerConfigurationIndex;
        }

        /// <summary>
        /// Sets the trigger streams of configuration <paramref name="triggerConfigurationIndex"/> and
        /// how the data stream takes part.
        /// </summary>
        public void SetTriggerConfiguration(StreamID eventStreamIDStart, StreamID eventStreamIDStop, StreamID dataStreamID, bool isContinuous, bool isTriggered, int triggerConfigurationIndex)
        {
            TriggerConfiguration configuration = triggerConfigurationIndex == 1 ? TriggerConfig2 : TriggerConfig1;
            configuration.EventStreamIDStart = eventStreamIDStart;
            configuration.EventStreamIDStop = eventStreamIDStop;
            SetTriggerConfiguration(dataStreamID, isContinuous, isTriggered, triggerConfigurationIndex);
        }

        public void RemoveStream(StreamID streamID)
        {
            TriggerStreamConfigurationCollection.TriggerStreamConfigurations.RemoveAll(c => c.StreamID != null && c.StreamID.Equals(streamID));
        }

        public void AddAvailableTriggerStream(StreamID triggerStreamID, InstrumentIdentifier sourceInstrumentID, InfoStreamEvent infoTriggerStream)
        {
            RemoveAvailableTriggerStream(triggerStreamID, sourceInstrumentID);
            AvailableTriggerStreams.AvailableTriggerStreams.Add(new TriggerStreamInfo(triggerStreamID, sourceInstrumentID, infoTriggerStream));
        }

        public void RemoveAvailableTriggerStream(StreamID triggerStreamID, InstrumentIdentifier sourceInstrumentID)
        {
            AvailableTriggerStreams.AvailableTriggerStreams.RemoveAll(s => Equals(s.TriggerStreamID, triggerStreamID) && Equals(s.SourceInstrumentID, sourceInstrumentID));
        }

        public bool IsContinuousStream(StreamID streamID)
        {
            return TriggerStreamConfigurationCollection.Find(streamID)?.IsContinuous == true;
        }

        /// <summary>
        /// Whether the stream is processed within trigger intervals; if so, whether those of the
        /// first or of the second configuration.
        /// </summary>
        public bool IsTriggeredStreamID(StreamID streamID, out bool isTrigger1, out bool isTrigger2)
        {
            TriggerStreamConfiguration configuration = TriggerStreamConfigurationCollection.Find(streamID);
            bool isTriggered = configuration?.IsTriggered == true;
            isTrigger1 = isTriggered && configuration.TriggerConfigurationIndex != 1;
            isTrigger2 = isTriggered && configuration.TriggerConfigurationIndex == 1;
            return isTriggered;
        }

        /// <summary>
        /// Whether the event is a trigger of the first or of the second configuration.
        /// </summary>
        public bool IsTrigger(StreamID streamID, int eventID, out bool isTrigger1, out bool isTrigger2)
        {
            isTrigger1 = TriggerConfig1.IsStartTrigger(streamID, eventID) || TriggerConfig1.IsStopTrigger(streamID, eventID);
            isTrigger2 = TriggerConfig2.IsStartTrigger(streamID, eventID) || TriggerConfig2.IsStopTrigger(streamID, eventID);
            return isTrigger1 || isTrigger2;
        }

        public bool IsStartTriggerStreamID(StreamID streamID, int eventID)
        {
            return StartTriggerConfiguration.EventStreamIDStart != null && StartTriggerConfiguration.EventStreamIDStart.Equals(streamID)
                && (StartTriggerConfiguration.EventEntityIDStart == -1 || StartTriggerConfiguration.EventEntityIDStart == eventID);
        }

        public bool IsStopTriggerStreamID(StreamID streamID, int eventID)
        {
            return StopTriggerConfiguration.EventStreamIDStop != null && StopTriggerConfiguration.EventStreamIDStop.Equals(streamID)
                && (StopTriggerConfiguration.EventEntityIDStop == -1 || StopTriggerConfiguration.EventEntityIDStop == eventID);
        }

        /// <summary>
        /// Gives the event stream info of each available trigger stream a new, empty one where it has none.
        /// </summary>
        public void InitTriggerConfigurationInfoStreamEvent()
        {
            foreach (TriggerStreamInfo info in AvailableTriggerStreams.AvailableTriggerStreams.Where(s => s.InfoTriggerStream == null))
            {
                info.InfoTriggerStream = new InfoStreamEvent();
            }
        }

        public void DebugPrint()
        {
            Trace.WriteLine("TriggerSetup: config 1 " + TriggerConfig1 + ", config 2 " + TriggerConfig2
                + ", start " + StartTriggerConfiguration.GetTriggerMode() + ", stop " + StopTriggerConfiguration.GetTriggerMode()
                + ", streams " + TriggerStreamConfigurationCollection.TriggerStreamConfigurations.Count);
        }

        private TriggerStreamConfiguration GetOrAdd(StreamID streamID)
        {
            TriggerStreamConfiguration configuration = TriggerStreamConfigurationCollection.Find(streamID);
            if (configuration == null)
            {
                configuration = new TriggerStreamConfiguration(streamID);
                TriggerStreamConfigurationCollection.TriggerStreamConfigurations.Add(configuration);
            }

            return configuration;
        }
    }
}
