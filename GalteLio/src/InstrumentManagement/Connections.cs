/*
 * Keeps two lists of links between instruments, plain data/trigger connections and sync
 * connections, and turns them into XML elements for saving. The add methods either build a
 * Connection or SyncConnection from the instruments' and ports' IDs or take an existing one. None
 * of them checks for duplicates. LoopDetected walks only the plain connections to tell whether a
 * proposed link would make data flow in a circle.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// The data, trigger and sync connections between the instruments of an experiment.
    /// </summary>
    public class Connections
    {
        public Connections()
        {
            // Both lists start empty and are never replaced, so callers that hold them see every
            // later change.
            ConnectionList = new List<Connection>();
            SyncConnectionList = new List<SyncConnection>();
        }

        /// <summary>
        /// The format version of the saved connections.
        /// </summary>
        public int Version => 1;

        public List<Connection> ConnectionList { get; }

        public List<SyncConnection> SyncConnectionList { get; }

        public void AddConnection(IMultichannelSuiteInstrument outInstrument, DataOutPort outPort, IMultichannelSuiteInstrument inInstrument, InputPort inPort, bool isHidden)
        {
            // Only the IDs are kept, not the instrument or port objects.
            ConnectionList.Add(new Connection(outInstrument.ID, outPort.ID, inInstrument.ID, inPort.ID, isHidden));
        }

        public void AddSyncPortConnection(IMultichannelSuiteInstrument outInstrument, SyncPort outPort, IMultichannelSuiteInstrument inInstrument, SyncPort inPort, bool isHidden)
        {
            SyncConnectionList.Add(new SyncConnection(outInstrument.ID, outPort.SyncPortID, inInstrument.ID, inPort.SyncPortID, isHidden));
        }

        public void AddExistingConnection(Connection connection)
        {
            ConnectionList.Add(connection);
        }

        public void AddExistingSyncConnection(SyncConnection connection)
        {
            SyncConnectionList.Add(connection);
        }

        public void RemoveConnection(Connection connection)
        {
            // List.Remove uses Connection.Equals, so it removes the first entry with the same
            // instruments and ports whatever its IsHidden value. Nothing happens when none
            // matches.
            ConnectionList.Remove(connection);
        }

        public void RemoveSyncConnection(SyncConnection connection)
        {
            SyncConnectionList.Remove(connection);
        }

        public int GetNumberOfConnections()
        {
            return ConnectionList.Count;
        }

        /// <summary>
        /// The connections that start or end at the instrument.
        /// </summary>
        public List<Connection> GetAllForInstrument(InstrumentIdentifier instrumentID)
        {
            // A connection from an instrument to itself is listed once; instrumentID must not be
            // null.
            return ConnectionList.Where(c => instrumentID.Equals(c.OutInstrument) || instrumentID.Equals(c.InInstrument)).ToList();
        }

        public List<SyncConnection> GetAllSyncConnectionsForInstrument(InstrumentIdentifier instrumentID)
        {
            return SyncConnectionList.Where(c => instrumentID.Equals(c.OutInstrument) || instrumentID.Equals(c.InInstrument)).ToList();
        }

        /// <summary>
        /// True when a connection from outInstrument to inInstrument would close a loop: the
        /// instrument is connected to itself, or data already flows from inInstrument to
        /// outInstrument.
        /// </summary>
        public bool LoopDetected(IMultichannelSuiteInstrument outInstrument, IMultichannelSuiteInstrument inInstrument)
        {
            // visited stops the walk from expanding an instrument twice when several paths lead to
            // it or the existing links already form a circle.
            var visited = new HashSet<InstrumentIdentifier>();
            var pending = new Stack<InstrumentIdentifier>();
            // The walk starts at the proposed target and follows links downstream; reaching the
            // proposed source means the new link would close a loop. Example: with A→B and B→C,
            // proposing C→A pops A, then B, then C, which equals the source, so the result is
            // true. When source and target are the same instrument, the first pop already matches.
            pending.Push(inInstrument.ID);
            while (pending.Count > 0)
            {
                InstrumentIdentifier current = pending.Pop();
                if (current.Equals(outInstrument.ID))
                {
                    return true;
                }

                if (visited.Add(current))
                {
                    // Sync connections are not followed.
                    foreach (Connection connection in ConnectionList.Where(c => current.Equals(c.OutInstrument)))
                    {
                        pending.Push(connection.InInstrument);
                    }
                }
            }

            return false;
        }

        public List<XElement> GetConnectionXmlElements()
        {
            // The elements follow the list order.
            return ConnectionList.Select(c => XElement.Parse(c.GetXmlString())).ToList();
        }

        public List<XElement> GetSyncConnectionXmlElements()
        {
            return SyncConnectionList.Select(c => XElement.Parse(c.GetXmlString())).ToList();
        }
    }
}
