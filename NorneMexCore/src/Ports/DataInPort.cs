using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorneMex.Core.Ports
{
	/// <summary>
	/// This class represents a data in-port of an instrument
	/// </summary>
  
	public class DataInPort : InputPort, IDataInPort
	{
		#region Members

		#region*** Public ***

		#region Data properties
		/// <summary>
		/// Stream settings that belong to the InPort
		/// </summary>
    public List<StreamSettings> InPortStreamSettings { get; set; }

    // Out-ports connected while they carried no stream settings, so nothing was stored for them.
    private readonly List<PortID> outPortsWithoutStreamSettings = new List<PortID>();
		#endregion

		#endregion

		#region *** Constructors ***

		/// <summary>
		/// Constructor for initialization by instrument  
		/// </summary>
		/// <param name="portID">id of an inport</param>
		/// <param name="multiplicity">defines how many output connections are possible for this inport</param>
		public DataInPort(PortID portID, EnPortMultiplicity multiplicity)
		{
      // Starts empty; entries are added only for connected out-ports that carry stream settings.
      InPortStreamSettings = new List<StreamSettings>();

      ID = portID;
      // Multiplicity limits how many out-ports may connect; it is not checked in this class.
      this.PortMultiplicity = multiplicity;
		}
		#endregion


		#endregion

		#region Protected virtual

		/// <summary>
		/// is called when connection to an output is established
		/// </summary>
		/// <param name="outPort">an out port, that has been connected</param>
		public override void HandleConnectToOutPort(IMultichannelSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID)
		{
			// Counted before the settings check, so a connection without a stream still counts. On
			// disconnect, the count is lowered for both kinds of connection.
			NumberOfConnections += 1;
			// With no upstream stream settings, nothing is stored for this link and the
			// ConnectionAdded pass below is skipped.
			if (outPort.OutPortStreamSettings != null)                           //propagate connection only, if data stream is available
			{
				AddBranelorStreamSettings(outPort, inInstrument);
			}
			else
			{
				outPortsWithoutStreamSettings.Add(outPort.ID);
			}
			
		  // Each subscription here has a matching removal on disconnect. A handler added without
		  // one keeps this port alive and receiving events after unlinking.
		  outPort.EvtData += new Action<DataPacketEventArgs>(OnEvtDataHandler);
		  outPort.EvtStopPacket += new Action<StopPacketEventsArgs>(OnEvtStopPacketHandler);
		  outPort.EvtExplorerDataPacket += new Action<DataEventArgs>(OnEvtExplorerDataPacketHandler);
		  outPort.EvtExplorerStarted += new Action<long>(OnEvtExplorerStartedHandler);
		  outPort.EvtExplorerFinished += new Action(OnEvtExplorerFinishedHandler);
		  outPort.EvtSpikeTimestamps += new Action<SpikeTimestampsEventArgs>(OnEvtSpikeTimestampsHandler);
		  outPort.EvtHeartbeatTimestamps += new Action<HeartbeatTimestampsEventArgs>(OnEvtHeartbeatTimestampsHandler);
		  outPort.EvtEventTimestamps += new Action<EventTimestampsEventArgs>(OnEvtEventTimestampsHandler);
		  outPort.EvtDataSegments += new Action<DataSegmentEventArgs>(OnEvtDataSegmentHandler);
		  outPort.EvtDataSweeps += new Action<DataSweepsEventArgs>(OnEvtDataSweepsHandler);
		  outPort.EvtDataAverage += new Action<DataAverageEventArgs>(OnEvtDataAverage);
		  outPort.EvtStreamSettingsChanged += new Action<StreamSettingsChangedEventArgs>(OnEvtStreamSettingsChangedHandler);
		  outPort.EvtDataAcquisitionCanceled += new Action<DataOutPort.EnCancelReason>(OnEvtDataAcquisitionCanceledHandler);
		  outPort.EvtFirstData += new Action<ProgressEventArgs>(OnEvtFirstDataHandler);
		  outPort.EvtProgress += new Action<ProgressEventArgs>(OnEvtProgressHandler);
		  outPort.EvtExplorerXAxisPosition += new Action<ExplorerXAxisPositionEventArgs>(OnEvtExplorerXAxisPositionHandler);
		  outPort.EvtTriggerTimestamps += new Action<TriggerTimestampsEventArgs>(OnEvtTriggerTimestampsHandler);

		  // Sent after all handlers are attached, so the instrument and its out-ports learn about
		  // the new link. isFromDeserialize and deviceID are passed through to the instrument
		  // unchanged.
		  if (outPort.OutPortStreamSettings != null)
		  {
		    var args = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ConnectionAdded);
		    OnEvtStreamSettingsChangedHandler(args, EnStreamSettingsChangedAction.ConnectionAdded, isFromDeserialize, deviceID);
		  }
		}
		#endregion

		#region Private
		/// <summary>
		/// Like the other single-line handlers, this casts the parent to DataProcessingInstrument;
		/// a parent of any other type throws here.
		/// </summary>
		void OnEvtExplorerDataPacketHandler(DataEventArgs packetEventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerData(packetEventArgs);
		}

		void OnEvtExplorerStartedHandler(long timestamp)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerStarted(timestamp);
		}

		void OnEvtExplorerFinishedHandler()
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerFinished();
		}

		/// <summary>
		/// is called when acquisition is canceled and redirect to instrument and other out ports (of instrument) 
		/// </summary>
		/// <param name="cancelReason">the reason of the cancellation</param>
		void OnEvtDataAcquisitionCanceledHandler(DataOutPort.EnCancelReason cancelReason)
		{
			((DataProcessingInstrument)ID.ParentInstrument).HandleDataAcquisitionCanceled(cancelReason);
			// Cancellation is first handled by the instrument itself, then forwarded to each of
			// its own data out-ports so downstream instruments also stop.
			foreach (DataOutPort outPort in ID.ParentInstrument.Ports.GetDataOutPorts())
			{
				outPort.SendEvtDataAcquisitionCanceled(cancelReason);
			}
		}

		void OnEvtStreamSettingsChangedHandler(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, bool isFromDeserialize, DeviceID requestedDac)
		{
			switch (changedAction)
			{
				// Only these actions touch the stored copy. Others, such as ConnectionRemoved and
				// MeaLayoutChangedFinished, just pass on to the instrument.
				case EnStreamSettingsChangedAction.ArrayIndexChanged:
				case EnStreamSettingsChangedAction.MeaLayoutChangedStart:
				case EnStreamSettingsChangedAction.DacqSettingsChanged:
				case EnStreamSettingsChangedAction.ChannelChanged:
				case EnStreamSettingsChangedAction.ConnectionAdded:
				case EnStreamSettingsChangedAction.GainsChanged:
				case EnStreamSettingsChangedAction.OffsetCorrectionChanged:
					//find the right stream, just based on streamID
					var toRemoveIndex = InPortStreamSettings.FindIndex(p => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

					if (changedAction == EnStreamSettingsChangedAction.ChannelChanged)
					{
            // Diffs the previously stored channel map against the incoming one, so this must run
            // before the stored copy is overwritten below. Afterwards both maps would be equal and
            // nothing would show as changed.
            var changedHwIDs = InPortStreamSettings[toRemoveIndex].ChannelStateMap.CompareSelectedHwIDs(args.StreamSettings.ChannelStateMap);

            ChannelChangedActionInfo channelChangedActionInfo = new ChannelChangedActionInfo(changedHwIDs.deselected, changedHwIDs.selected);
            args.ChannelChangedActionInfo = channelChangedActionInfo;
					}

          // Replaces the stored copy in place, so the list keeps its order and count. If no stored
          // entry has the incoming stream Guid, toRemoveIndex is -1 and the indexer throws.
          InPortStreamSettings[toRemoveIndex] =
            args.StreamSettings.CopyForNewPort(this, args.SourcePort, ID.ParentInstrument, args.SourcePort.OutPortStreamSettings);
					break;
			}

		  foreach (DataOutPort outPort in ID.ParentInstrument.Ports.GetDataOutPorts())
		  {
		    // Runs for every action, including ones the switch above ignores. On disconnect
		    // requestedDac is null, so every own out-port's DeviceID is set to null.
		    outPort.OutPortStreamSettings.DeviceID = requestedDac;
		  }

			//to correctly propagate MeaLayout at startup in offline mode
			((DataProcessingInstrument)ID.ParentInstrument).HandleInPortStreamSettingsChanged(args, changedAction, out bool shouldPropagate, isFromDeserialize, requestedDac);

      // The instrument decides through the out parameter whether the change continues downstream.
      // When it is false, the own out-ports get no event at all.
      if (shouldPropagate) //if instrument decided to propagate this, otherwise it decided to block the propagation
		  {
        foreach (DataOutPort outPort in ID.ParentInstrument.Ports.GetDataOutPorts())
        {
          // Listed actions keep their kind downstream. Any other action is sent on as a generic
          // SettingsChanged. In both cases the out-port's own settings are sent, not the incoming
          // ones.
          switch (changedAction)
          {
            case EnStreamSettingsChangedAction.ArrayIndexChanged:
            case EnStreamSettingsChangedAction.MeaLayoutChangedStart:
            case EnStreamSettingsChangedAction.MeaLayoutChangedFinished:
            case EnStreamSettingsChangedAction.GainsChanged:
            case EnStreamSettingsChangedAction.ConnectionRemoved:
            case EnStreamSettingsChangedAction.ConnectionAdded:
            case EnStreamSettingsChangedAction.OffsetCorrectionChanged:
              outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, changedAction));
              break;
            // The original action is hidden from downstream ports here.
            default:
              outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.SettingsChanged));
              break;
          }
        }
      }
		}
		

		/// <summary>
		/// Redirect trigger event to data processing instrument
		/// </summary>
		/// <param name="eventArgs">the trigger timestamps</param>
		void OnEvtTriggerTimestampsHandler(TriggerTimestampsEventArgs eventArgs)
		{
			// Info is only converted to a Guid when it is non-empty; otherwise the trigger carries
			// a null Guid. Event itself is still read directly on the next line.
			Guid? triggerGuid = eventArgs?.Event?.Info?.Length > 0 ? GuidConverter.GuidFromIntArray(eventArgs.Event.Info) : (Guid?)null;
			var triggerEvent = new TriggerEventArgs(eventArgs.Event.TimeStamp, eventArgs.StreamID, eventArgs.Event.EventID, triggerGuid);
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtTriggerEvent(triggerEvent);
		}

		/// <summary>
		/// Republish the event from the outport/marked it as from instrument. The same event is delegated/redirected to the opened ports at this instrument(if any, which already created them. 
		/// Note that this happens only in the case in which the number of inports is less than outports)
		/// </summary>
		/// <param name="args">the changed stream settings</param>
		void OnEvtStreamSettingsChangedHandler(StreamSettingsChangedEventArgs args)
		{
			// Upstream-raised changes are never treated as coming from deserialization. They take
			// the device ID from the sending out-port.
			OnEvtStreamSettingsChangedHandler(args, args.ChangedAction, false, args.SourcePort.OutPortStreamSettings.DeviceID);
		}

		void OnEvtDataHandler(DataPacketEventArgs packetEventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtData(packetEventArgs);
		}

		void OnEvtStopPacketHandler(StopPacketEventsArgs stopPacketEventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtStopPacket(stopPacketEventArgs);
		}

		void OnEvtSpikeTimestampsHandler(SpikeTimestampsEventArgs eventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtSpikeTimestamps(eventArgs);
		}

		void OnEvtHeartbeatTimestampsHandler(HeartbeatTimestampsEventArgs eventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtHeartbeatTimestamps(eventArgs);
		}

		void OnEvtEventTimestampsHandler(EventTimestampsEventArgs eventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtTimestamps(eventArgs);
		}

		void OnEvtDataSegmentHandler(DataSegmentEventArgs eventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtDataSegment(eventArgs);
		}

		void OnEvtDataSweepsHandler(DataSweepsEventArgs eventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtDataSweeps(eventArgs);
		}

		void OnEvtDataAverage(DataAverageEventArgs eventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtDataAverage(eventArgs);
		}

		void OnEvtFirstDataHandler(ProgressEventArgs eventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtFirstData(eventArgs);
		}

		void OnEvtProgressHandler(ProgressEventArgs eventArgs)
		{
			((DataProcessingInstrument)ID.ParentInstrument).OnEvtProgress(eventArgs);
		}

    void OnEvtExplorerXAxisPositionHandler(ExplorerXAxisPositionEventArgs eventArgs)
    {
      ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerXAxisPosition(eventArgs);
    }

    /// <summary>
    /// is called when connection to an output port is removed
    /// </summary>
    /// <param name="outPort">an out port, from which this port has been disconnected</param>
    public override void HandleDisconnectFromOutPort(PortID outPort)
		{
			// Only proceeds when this origin port was connected, with or without stored settings. A
			// second disconnect from the same port changes nothing.
			bool hadStreamSettings = RemoveBranelorStreamSettings(outPort);
			if (hadStreamSettings || outPortsWithoutStreamSettings.Remove(outPort))
			{
				NumberOfConnections -= 1;

				// Looks up the out-port object by ID on its own instrument. If it is not found,
				// the next line throws.
				DataOutPort outPortToRemove = outPort.ParentInstrument.Ports.GetDataOutPorts().Find(p => p.ID.Equals(outPort));

				// The change is announced before the handlers are detached. Any events raised
				// during that propagation still reach this port.
				if (hadStreamSettings)
				{
					var args = new StreamSettingsChangedEventArgs(outPortToRemove.OutPortStreamSettings, outPortToRemove, EnStreamSettingsChangedAction.ConnectionRemoved);
					// Null device ID: every own out-port's DeviceID is cleared in the handler.
					OnEvtStreamSettingsChangedHandler(args, EnStreamSettingsChangedAction.ConnectionRemoved, false, null);
				}

        outPortToRemove.EvtData -= OnEvtDataHandler;
        outPortToRemove.EvtStopPacket -= OnEvtStopPacketHandler;
        outPortToRemove.EvtExplorerDataPacket -= OnEvtExplorerDataPacketHandler;
        outPortToRemove.EvtExplorerStarted -= OnEvtExplorerStartedHandler;
        outPortToRemove.EvtExplorerFinished -= OnEvtExplorerFinishedHandler;
        outPortToRemove.EvtSpikeTimestamps -= OnEvtSpikeTimestampsHandler;
        outPortToRemove.EvtHeartbeatTimestamps -= OnEvtHeartbeatTimestampsHandler;
        outPortToRemove.EvtEventTimestamps -= OnEvtEventTimestampsHandler;
        outPortToRemove.EvtDataSegments -= OnEvtDataSegmentHandler;
        outPortToRemove.EvtDataSweeps -= OnEvtDataSweepsHandler;
        outPortToRemove.EvtDataAverage -= OnEvtDataAverage;
        outPortToRemove.EvtStreamSettingsChanged -= OnEvtStreamSettingsChangedHandler;
        outPortToRemove.EvtDataAcquisitionCanceled -= OnEvtDataAcquisitionCanceledHandler;
        outPortToRemove.EvtFirstData -= OnEvtFirstDataHandler;
        outPortToRemove.EvtProgress -= OnEvtProgressHandler;
        outPortToRemove.EvtExplorerXAxisPosition -= OnEvtExplorerXAxisPositionHandler;
        outPortToRemove.EvtTriggerTimestamps -= OnEvtTriggerTimestampsHandler;
			}
		}


		bool RemoveBranelorStreamSettings(PortID outPort)
		{
			// Matches on the origin port, not on the stream Guid as the change handler does. Only
			// the first match is removed.
			StreamSettings streamSettingsToRemove = InPortStreamSettings.Find(p => p.OriginPortID.Equals(outPort));
			if (streamSettingsToRemove == null)
			{
				return false;
			}

			// Removed from the list before the instrument is told, so the instrument sees the list
			// without this stream.
			InPortStreamSettings.Remove(streamSettingsToRemove);
			((DataProcessingInstrument)ID.ParentInstrument).HandleRemovedDataInPortConnection(streamSettingsToRemove);

			return true;
		}
		/// <summary>
		/// Add new stream settings
		/// </summary>
		/// <param name="outPort">origin port to read some info header, e.g. module ID </param>
		void AddBranelorStreamSettings(DataOutPort outPort, IMultichannelSuiteInstrument inInstrument)
		{

			// Copy is bound to this port and to the given instrument. The list holds one entry per
			// stream-bearing link, in connection order.
			var newStreamSettings = outPort.OutPortStreamSettings.CopyForNewPort(this, outPort, inInstrument, outPort.OutPortStreamSettings);
			InPortStreamSettings.Add(newStreamSettings);

          ((DataProcessingInstrument)ID.ParentInstrument).HandleAddedDataInPortConnection(newStreamSettings);
		}
		#endregion
	}
}
