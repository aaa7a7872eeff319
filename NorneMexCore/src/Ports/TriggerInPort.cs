/*
 * Receives triggers, progress and stream settings changes from the out ports connected to it and
 * passes them to the instrument that owns it. Connecting stores a copy of the out port's settings,
 * subscribes to its three events and reports a ConnectionAdded change. Disconnecting removes the
 * copy, reports ConnectionRemoved and then unsubscribes. Each settings change refreshes the stored
 * copy with the matching stream Guid and lets the instrument decide whether to forward it to its
 * own data out ports, so changes can travel down a chain of instruments.
 */
using System;
using System.Collections.Generic;
using Branelor.DeviceTools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using NorneMex.Utilities;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// The in port through which an instrument receives the triggers that start and stop its work.
    /// It hands the triggers, the progress and the stream settings of the connected out ports to
    /// its instrument.
    /// </summary>
    public class TriggerInPort : InputPort, IDataInPort
    {
        public TriggerInPort(PortID portID, EnPortMultiplicity multiplicity)
        {
            InPortStreamSettings = new List<StreamSettings>();
            ID = portID;
            PortMultiplicity = multiplicity;
        }

        /// <summary>
        /// A copy of the stream settings of each connected out port, in connection order.
        /// </summary>
        public List<StreamSettings> InPortStreamSettings { get; set; }

        /// <summary>
        /// Casts the owning instrument on each access; an owner of another type throws
        /// InvalidCastException.
        /// </summary>
        private DataProcessingInstrument Instrument => (DataProcessingInstrument)ID.ParentInstrument;

        public override void HandleConnectToOutPort(IMultichannelSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID)
        {
            NumberOfConnections += 1;
            // An out port without settings adds no copy, so InPortStreamSettings can hold fewer
            // entries than NumberOfConnections.
            if (outPort.OutPortStreamSettings != null)
            {
                InPortStreamSettings.Add(outPort.OutPortStreamSettings.CopyForNewPort(this, outPort, inInstrument, outPort.OutPortStreamSettings));
            }

            outPort.EvtTriggerTimestamps += OnEvtTriggerTimestampsHandler;
            outPort.EvtProgress += OnEvtProgressHandler;
            outPort.EvtStreamSettingsChanged += OnEvtStreamSettingsChangedHandler;

            var args = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ConnectionAdded);
            // Calls the four-argument handler directly so that the deserialize flag and the device
            // ID reach the instrument; the event-driven overload always passes false.
            OnEvtStreamSettingsChangedHandler(args, EnStreamSettingsChangedAction.ConnectionAdded, isFromDeserialize, deviceID);
        }

        public override void HandleDisconnectFromOutPort(PortID outPort)
        {
            // Looks the out port up among its instrument's data out ports by ID; if it is not
            // found, nothing changes, not even the connection count.
            DataOutPort outPortToRemove = outPort.ParentInstrument.Ports.GetDataOutPorts().Find(p => p.ID.Equals(outPort));
            if (outPortToRemove == null)
            {
                return;
            }

            NumberOfConnections -= 1;
            // Drops every stored copy whose origin port ID equals the disconnected port, matching
            // by PortID rather than by stream Guid.
            InPortStreamSettings.RemoveAll(s => outPort.Equals(s.OriginPortID));

            var args = new StreamSettingsChangedEventArgs(outPortToRemove.OutPortStreamSettings, outPortToRemove, EnStreamSettingsChangedAction.ConnectionRemoved);
            // By now the copy is already gone, and the ConnectionRemoved action makes the handler
            // skip its copy update.
            OnEvtStreamSettingsChangedHandler(args, EnStreamSettingsChangedAction.ConnectionRemoved, false, null);

            outPortToRemove.EvtTriggerTimestamps -= OnEvtTriggerTimestampsHandler;
            outPortToRemove.EvtProgress -= OnEvtProgressHandler;
            outPortToRemove.EvtStreamSettingsChanged -= OnEvtStreamSettingsChangedHandler;
        }

        private void OnEvtTriggerTimestampsHandler(TriggerTimestampsEventArgs eventArgs)
        {
            // A null or empty info array gives a null Guid, since the null-conditional comparison
            // yields false; otherwise its first four ints form the Guid.
            Guid? triggerGuid = eventArgs.Event.Info?.Length > 0 ? GuidConverter.GuidFromIntArray(eventArgs.Event.Info) : (Guid?)null;
            Instrument.OnEvtTriggerEvent(new TriggerEventArgs(eventArgs.Event.TimeStamp, eventArgs.StreamID, eventArgs.Event.EventID, triggerGuid));
        }

        private void OnEvtProgressHandler(ProgressEventArgs eventArgs)
        {
            Instrument.OnEvtProgress(eventArgs);
        }

        private void OnEvtStreamSettingsChangedHandler(StreamSettingsChangedEventArgs args)
        {
            // Changes raised by a connected out port are never treated as coming from
            // deserialization, and their device ID comes from the source port's current settings.
            OnEvtStreamSettingsChangedHandler(args, args.ChangedAction, false, args.SourcePort.OutPortStreamSettings.DeviceID);
        }

        /// <summary>
        /// Keeps the stored copy of a changed stream up to date and lets the instrument handle the
        /// change; if it asks for it, the change is passed on to its out ports.
        /// </summary>
        private void OnEvtStreamSettingsChangedHandler(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, bool isFromDeserialize, DeviceID deviceID)
        {
            if (args.StreamSettings != null && changedAction != EnStreamSettingsChangedAction.ConnectionRemoved)
            {
                // A stream with no stored copy, such as one from a port that had no settings at
                // connect time, is not added here.
                int index = InPortStreamSettings.FindIndex(p => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                if (index >= 0)
                {
                    InPortStreamSettings[index] = args.StreamSettings.CopyForNewPort(this, args.SourcePort, ID.ParentInstrument, args.SourcePort.OutPortStreamSettings);
                }
            }

            // The instrument sets notifyOutPorts; when true, each data out port sends its own
            // settings with the same action to the in ports connected to it.
            Instrument.HandleTriggerInPortStreamSettingsChanged(args, changedAction, out bool notifyOutPorts, isFromDeserialize, deviceID);
            if (notifyOutPorts)
            {
                foreach (DataOutPort outPort in ID.ParentInstrument.Ports.GetDataOutPorts())
                {
                    outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, changedAction));
                }
            }
        }
    }
}
