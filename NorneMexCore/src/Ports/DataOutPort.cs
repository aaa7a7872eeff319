using System;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A DataOutPort object provides data.
    /// <para>Its <see cref="Port.Owner">Owner</see> property references the instrument</para>
    /// </summary>
    public class DataOutPort : Port, IDataOutPort
    {
        /// <summary>
        /// Set once from the constructor argument; because the setter is public, listeners may see
        /// a different instance later, so consumers should not cache a reference taken at
        /// construction.
        /// </summary>
        public StreamSettings OutPortStreamSettings
        {
            get; set;
        }

        /// <summary>
        /// Constructs a BranelorData output port.
        /// </summary>
        /// <param name="portID">The port id.</param>
        /// <param name="multiplicity">The port multiplicity.</param>
        /// <param name="streamSettings">The port stream settings.</param>
        public DataOutPort(PortID portID, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            ID = portID;
            PortMultiplicity = multiplicity;
            OutPortStreamSettings = streamSettings;
            // Dereferences streamSettings and its StreamID, so a null settings object or stream id
            // throws here before the port is usable.
            Description = streamSettings.StreamID.Name;
        }

        // -------------------------------------------------
        // manage connections
        // -------------------------------------------------
        public void RemoveOutgoingConnection()
        {
            // Only decrements the count; nothing here checks for zero, so a call with no
            // connection left drives NumberOfConnections below zero.
            NumberOfConnections--;
        }

        /// <summary>
        /// Gets called whenever the <see cref="DataOutPort"/> receives new data packets.
        /// </summary>
        /// <param name="args">new BranelorData packet event args</param>
        public void SendEvtNewData(DataPacketEventArgs args)
        {
            // The null-conditional call makes sending with no subscribers a no-op, and it reads
            // the delegate once, so a listener unsubscribing mid-call cannot cause a null
            // dereference.
            EvtData?.Invoke(args);
        }

        /// <summary>
        /// Gets called whenever the <see cref="DataOutPort"/> receives a stop packet.
        /// </summary>
        /// <param name="args">new BranelorData stop packet event args</param>
        public void SendEvtStopPacket(StopPacketEventsArgs args)
        {
            EvtStopPacket?.Invoke(args);
        }

        /// <summary>
        /// Notifies the listeners of <see cref="EvtExplorerDataPacket"/> of new data that has been sent by this port.
        /// </summary>
        /// <param name="args">An event arguments object that is forwarded to the listeners.</param>
        public void SendEvtExplorerDatapacket(DataEventArgs args)
        {
            EvtExplorerDataPacket?.Invoke(args);
        }

        public void SendEvtExplorerEventDataFromFile(EventBundlesFromFileEventArgs args)
        {
            EvtExplorerEventBundlesFromFile?.Invoke(args);
        }

        public void SendEvtExplorerStarted(long startTime)
        {
            // The start time is passed through unchanged; its unit and epoch are defined by the
            // caller, not by this port.
            EvtExplorerStarted?.Invoke(startTime);
        }

        public void SendEvtExplorerFinished()
        {
            EvtExplorerFinished?.Invoke();
        }

        public void SendEvtNewSpikeTimestamps(SpikeTimestampsEventArgs args)
        {
            EvtSpikeTimestamps?.Invoke(args);
        }

        public void SendEvtNewHeartbeatTimestamps(HeartbeatTimestampsEventArgs args)
        {
            EvtHeartbeatTimestamps?.Invoke(args);
        }

        public void SendEvtNewEventTimestamps(EventTimestampsEventArgs args)
        {
            EvtEventTimestamps?.Invoke(args);
        }

        public void SendEvtNewTriggerTimestamps(TriggerTimestampsEventArgs args)
        {
            EvtTriggerTimestamps?.Invoke(args);
        }

        public void SendEvtNewDataSegments(DataSegmentEventArgs args)
        {
            EvtDataSegments?.Invoke(args);
        }

        public void SendEvtNewDataSweeps(DataSweepsEventArgs args)
        {
            EvtDataSweeps?.Invoke(args);
        }

        public void SendEvtNewDataAverage(DataAverageEventArgs args)
        {
            EvtDataAverage?.Invoke(args);
        }

        public void SendEvtStreamSettingsChanged(StreamSettingsChangedEventArgs args)
        {
            EvtStreamSettingsChanged?.Invoke(args);
        }

        public void SendEvtDataAcquisitionCanceled(EnCancelReason cancelReason)
        {
            // Carries only the reason value, so listeners cannot tell which acquisition ended
            // beyond the port raising it.
            EvtDataAcquisitionCanceled?.Invoke(cancelReason);
        }

        /// <summary>
        /// Enumerates the possible reasons for cancelling the data acquisition.
        /// </summary>
        public enum EnCancelReason
        {
            /// <summary>
            /// Explicit values keep the numeric meaning stable if these reasons are persisted or
            /// compared as integers; adding members should not renumber existing ones.
            /// </summary>
            ManualStop=0,
            HardwareError=1
        }

        /// <summary>
        /// Handlers run synchronously on the sender's thread in subscription order; an exception
        /// thrown by one listener propagates to the caller of the Send method and skips the
        /// listeners after it.
        /// </summary>
        public event Action<DataPacketEventArgs> EvtData;

        public event Action<StopPacketEventsArgs> EvtStopPacket;

        public event Action<DataEventArgs> EvtExplorerDataPacket;

        public event Action<EventBundlesFromFileEventArgs> EvtExplorerEventBundlesFromFile;
        /// <summary>
        /// Raised before the explorer sends file data and paired with EvtExplorerFinished, which
        /// carries no arguments.
        /// </summary>
        public event Action<long> EvtExplorerStarted;
        public event Action EvtExplorerFinished;

        public event Action<SpikeTimestampsEventArgs> EvtSpikeTimestamps;

        public event Action<HeartbeatTimestampsEventArgs> EvtHeartbeatTimestamps;

        public event Action<EventTimestampsEventArgs> EvtEventTimestamps;
        public event Action<TriggerTimestampsEventArgs> EvtTriggerTimestamps;

        public event Action<DataSegmentEventArgs> EvtDataSegments;

        public event Action<DataSweepsEventArgs> EvtDataSweeps;

        public event Action<DataAverageEventArgs> EvtDataAverage;

        public event Action<StreamSettingsChangedEventArgs> EvtStreamSettingsChanged;

        /// <summary>Notifies that the data acquisition has been canceled.</summary>
        public event Action<EnCancelReason> EvtDataAcquisitionCanceled;

        /// <summary>Notifies that the first data has arrived.</summary>
        public event Action<ProgressEventArgs> EvtFirstData;

        /// <summary>Notifies of recording progress.</summary>
        public event Action<ProgressEventArgs> EvtProgress;

        public event Action<ExplorerXAxisPositionEventArgs> EvtExplorerXAxisPosition;

        /// <summary>
        /// Gets called when the first data is available.
        /// Derived classes may override this function.
        /// </summary>
        /// <param name="obj">the progress event args</param>
        public virtual void SendEvtFirstData(ProgressEventArgs obj)
        {
            // Overrides that skip this call suppress the event for every subscriber of
            // EvtFirstData.
            EvtFirstData?.Invoke(obj);
        }

        /// <summary>
        /// Gets called for data recording progress.
        /// Derived classes may override this function.
        /// </summary>
        /// <param name="obj">the progress event args</param>
        public virtual void SendEvtProgress(ProgressEventArgs obj)
        {
            // Same contract as SendEvtFirstData: an override must invoke the base call or raise
            // EvtProgress itself, or progress listeners receive nothing.
            EvtProgress?.Invoke(obj);
        }

        /// <summary>
        /// Gets called when the x axis position changes.
        /// Derived classes may override this function.
        /// </summary>
        /// <param name="obj">the x axis position event args</param>
        public virtual void SendEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs obj)
        {
            // An override that does not call the base method leaves EvtExplorerXAxisPosition
            // subscribers without position updates.
            EvtExplorerXAxisPosition?.Invoke(obj);
        }
    }
}
