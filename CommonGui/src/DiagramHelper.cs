/*
 * Connects a diagram editor to the instrument layer. It sets up the diagram view, listens to the
 * view's node and connector events, and turns them into instrument connects and disconnects or
 * into outward events. Dragging a connector takes two handlers: drag-start stores the end being
 * moved in fields, and drag-end reads those fields to undo the old link and try the new one.
 * Connector and node edits are cancelled while data acquisition runs. A connector that is refused
 * gets a label and is removed from the model, and the deletion handler reads that label so it does
 * not disconnect instruments again. None of the handlers run until InitDiagramControl has been
 * called.
 */
using Branelor.Tools;
using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Syncfusion.Windows.Diagram;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PortType = NorneMex.Core.Ports.Port.EnPortType;

namespace CommonGui
{
    /// <summary>
    /// Takes its view, control, node handler and instrument control from the caller and keeps state
    /// only for the connector drag in progress and for a node deletion in progress.
    /// </summary>
    public class DiagramHelper
    {
        /// <summary>
        /// Supplies the connector type and line-routing flag, finds the instrument behind a node's
        /// content, and applies connector styling after each drop or drag.
        /// </summary>
        private readonly DiagramNodeHandlerBase diagramNodeHandlerBase;
        private DiagramView diagramViewMain;
        private DiagramControl diagramControlMain;
        private InstrumentControl instrumentControl;
        /// <summary>
        /// Set by ConnectorDragStart to one end of the connector being dragged. The node is cleared
        /// by ConnectorDragEnd once it has been read. The port is not cleared.
        /// </summary>
        private Node oldNode;
        private ConnectionPort oldPort;
        /// <summary>
        /// True when the end stored in oldNode and oldPort is the connector's head, and false when
        /// it is the tail.
        /// </summary>
        private bool isHeadDragged;
        /// <summary>
        /// True from NodeDeleting until NodeDeleted. While it is true, ConnectorDeleted does not
        /// disconnect instruments, so connectors removed along with a node are not disconnected one
        /// by one here.
        /// </summary>
        private bool nodeDeleting;


        /// <summary>
        /// Raised when a palette item is dropped. It carries the new node and the palette item's
        /// label tag, GUID, name with device ID and headstage serial number.
        /// </summary>
        public event Action<AddInstrumentNodeEventArgs> EvtAddInstrumentNode;

        protected virtual void RaiseEvtAddInstrumentNode(AddInstrumentNodeEventArgs obj)
        {
            EvtAddInstrumentNode?.Invoke(obj);
        }


        /// <summary>
        /// Raised after a node has been deleted. The instrument's UI window is closed only after
        /// this event returns.
        /// </summary>
        public event Action<InstrumentNodeContentBase> EvtRemoveInstrumentNode;

        protected virtual void RaiseEvtRemoveInstrumentNode(InstrumentNodeContentBase obj)
        {
            EvtRemoveInstrumentNode?.Invoke(obj);
        }


        /// <summary>
        /// Raised at the end of a connector drag. It carries an error message and a success flag;
        /// the message is empty and the flag true unless a connect call failed.
        /// </summary>
        public event Action<ConnectorDragEndResultEventArgs> EvtConnectorDragEnd;

        protected virtual void RaiseEvtConnectorDragEnd(ConnectorDragEndResultEventArgs obj)
        {
            EvtConnectorDragEnd?.Invoke(obj);
        }


        /// <summary>
        /// The tuple holds the node content, and a flag that is true when Shift was held during the
        /// double-click.
        /// </summary>
        public event Action<Tuple<InstrumentNodeContentBase, bool>> EvtOpenInstrumentGui;

        protected virtual void OnEvtOpenInstrumentGui(Tuple<InstrumentNodeContentBase, bool> obj)
        {
            EvtOpenInstrumentGui?.Invoke(obj);
        }


        /// <summary>
        /// Only stores its references. No diagram events are handled until InitDiagramControl
        /// subscribes to them.
        /// </summary>
        public DiagramHelper(DiagramView dv, DiagramControl dc, DiagramNodeHandlerBase dnh,
            InstrumentControl ictrl)
        {
            this.diagramViewMain = dv;
            this.diagramControlMain = dc;
            this.diagramNodeHandlerBase = dnh;
            this.instrumentControl = ictrl;
        }

        /// <summary>
        /// Subscribes first, then configures the page and view. A second call would subscribe every
        /// handler again, so each event would be handled twice.
        /// </summary>
        public void InitDiagramControl()
        {
            this.SubscribeDiagramEvents();
            DiagramPage page;
            // Assumes the view's page is a DiagramPage; any other page type throws on this cast.
            page = (DiagramPage)diagramViewMain.Page;
            // Uses the same connector type and routing flag that BeforeConnectionCreate later
            // applies to each new connector, so existing and new connectors look alike.
            page.ConnectorType = this.diagramNodeHandlerBase.ActualConnectorType;
            this.diagramViewMain.RoutingMode = RoutingMode.FullAutomatic;
            this.diagramViewMain.LineRoutingEnabled = this.diagramNodeHandlerBase.IsLineRoutingEnabled;
            this.diagramViewMain.NodeMode = ConnectionMode.Manual;
            this.diagramViewMain.PortMode = ConnectionMode.Auto;
            this.diagramViewMain.SnapToHorizontalGrid = true;
            this.diagramViewMain.SnapToVerticalGrid = true;
            this.diagramViewMain.SnapOffsetX = 1;
            this.diagramViewMain.SnapOffsetY = 1;
            // Nodes snap to each other, hidden ports included, when they come within 25 units.
            // Snap lines are drawn in aqua, 0.7 thick.
            this.diagramViewMain.SnapSettings = new SnapSettings
            {
                EnableSnapNode = true,
                NodeSnapMode = NodeSnapMode.ConsiderHiddenPorts,
                SnapAdjustmentDistance = 25,
                SnapLinePen = new Pen()
                {
                    Brush = Brushes.Aqua,
                    Thickness = 0.7
                },
            };
            // Copy, cut and paste are switched off, so nodes and connectors cannot be duplicated
            // through the clipboard.
            this.diagramViewMain.IsCopyEnabled = false;

            this.diagramViewMain.IsPasteEnabled = false;
            this.diagramViewMain.IsCutEnabled = false;
        }

        /// <summary>
        /// All handlers attach to the view except the collection handler, which watches the
        /// connections of the control's model.
        /// </summary>
        private void SubscribeDiagramEvents()
        {
            this.diagramViewMain.NodeDrop += new NodeDroppedEventHandler(this.DiagramView_NodeDrop);
            this.diagramViewMain.NodeDoubleClick += new NodeEventHandler(this.DiagramView_NodeDoubleClick);
            this.diagramViewMain.NodeDeleting += new NodeDeleteEventHandler(this.DiagramView_NodeDeleting);
            this.diagramViewMain.NodeDeleted += new NodeDeleteEventHandler(this.DiagramView_NodeDeleted);
            this.diagramViewMain.ConnectorDragStart += new ConnDragChangedEventHandler(this.DiagramView_ConnectorDragStart);
            this.diagramViewMain.ConnectorDragEnd += new ConnDragEndChangedEventHandler(this.DiagramView_ConnectorDragEnd);
            this.diagramViewMain.ConnectorDrop += new ConnectorDroppedEventHandler(this.DiagramView_ConnectorDrop);
            this.diagramViewMain.ConnectorDeleting += new ConnectionDeleteEventHandler(this.DiagramView_ConnectorDeleting);
            this.diagramViewMain.ConnectorDeleted += new ConnectionDeleteEventHandler(this.DiagramView_ConnectorDeleted);
            this.diagramViewMain.AfterConnectionCreate += new ConnDragEndChangedEventHandler(this.DiagramView_AfterConnectionCreate);
            this.diagramViewMain.ConnectorCanRemoveSegments += new ConnectorCanRemoveSegmentsEventHandler(this.DiagramView_ConnectorCanRemoveSegments);
            // Catches connectors that are added to the model with a missing end node, see
            // Connections_CollectionChanged.
            this.diagramControlMain.Model.Connections.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Connections_CollectionChanged);
            this.diagramViewMain.BeforeConnectionCreate += new BeforeCreateConnectionEventHandler(this.DiagramView_BeforeConnectionCreate);
            this.diagramViewMain.HeadNodeChanged += new NodeChangedEventHandler(this.DiagramView_HeadNodeChanged);
            this.diagramViewMain.TailNodeChanged += new NodeChangedEventHandler(this.DiagramView_TailNodeChanged);
            this.diagramViewMain.PreviewConnectorDrop += new PreviewConnectorDropEventHandler(this.DiagramView_PreviewConnectorDrop);
        }

        /// <summary>
        /// The dropped node must be a ContentControl whose content is a PaletteItemContentBase, or
        /// the cast throws. The node is passed on through "as", so it arrives as null if it is not
        /// a Node.
        /// </summary>
        private void DiagramView_NodeDrop(object sender, NodeDroppedRoutedEventArgs e)
        {
            PaletteItemContentBase paletteItemContent = (PaletteItemContentBase)((ContentControl)e.DroppedNode).Content;
            RaiseEvtAddInstrumentNode(new AddInstrumentNodeEventArgs(e.DroppedNode as Node, paletteItemContent.LabelTag,
                paletteItemContent.Guid, paletteItemContent.NameWithDeviceID, paletteItemContent.HeadstageSerialNumber));
        }

        private void DiagramView_NodeDoubleClick(object sender, NodeRoutedEventArgs e)
        {
            // Finds the instrument behind the clicked node. If its window is closed, a request to
            // open it is raised; if it is open, its existing docked tab is selected instead.
            InstrumentBase instrument = this.diagramNodeHandlerBase.GetInstrumentForNode((InstrumentNodeContentBase)((ContentControl)e.Node).Content);
            if (!instrument.Settings.IsInstrumentWindowOpen)
            {
                // Holding Shift marks the request as one that adds another window.
                var addMultipleWindows = Keyboard.Modifiers == ModifierKeys.Shift;
                OnEvtOpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)((ContentControl)e.Node).Content, addMultipleWindows));
            }
            else
            {
                DockingManager.SelectTab(instrument.UI);
            }
        }

        /// <summary>
        /// Clears nodeDeleting first, so connector deletions after this point disconnect
        /// instruments again. Subscribers to the remove event run before the instrument's UI window
        /// is closed with the flag true.
        /// </summary>
        private void DiagramView_NodeDeleted(object sender, NodeDeleteRoutedEventArgs e)
        {
            this.nodeDeleting = false;
            if (e.DeletedNode != null)
            {
                InstrumentNodeContentBase insContent = (InstrumentNodeContentBase)((ContentControl)e.DeletedNode).Content;
                RaiseEvtRemoveInstrumentNode(insContent);
                this.diagramNodeHandlerBase.GetInstrumentForNode((InstrumentNodeContentBase)((ContentControl)e.DeletedNode).Content).HandleUiWindowClose(true);
            }
        }

        /// <summary>
        /// Refuses node deletion while acquisition runs. nodeDeleting is set only when the deletion
        /// goes ahead, so a cancelled delete leaves connector handling unchanged.
        /// </summary>
        private void DiagramView_NodeDeleting(object sender, NodeDeleteRoutedEventArgs e)
        {
            if (this.instrumentControl.IsDataAcquisitionStarted)
            {
                e.Cancel = true;
            }
            else
            {
                this.nodeDeleting = true;
            }
        }

        /// <summary>
        /// Runs in three phases. First, if drag-start stored a data port, it rebuilds the
        /// connection that existed before the drag and disconnects it. Then, if both ends hit
        /// nodes, it checks the new ports and asks the instrument control to connect them. Last, it
        /// styles the connector, removes it from the model when created is true, and raises
        /// EvtConnectorDragEnd. Here created means "remove this connector", not "a connection was
        /// made".
        /// </summary>
        private void DiagramView_ConnectorDragEnd(object sender, ConnDragEndRoutedEventArgs e)
        {
            // setSuccess goes to SetConnectorProperties and turns false only after a successful
            // sync connection. success and message go to the event.
            bool setSuccess = true;
            bool success = true;
            string message = "";
            LineConnector connector = e.Connector;
            Node startNode = e.FixedNodeEnd as Node; //FixedNodeEnd: This node will be modified when dragging the head of the connector 
            Node endNode = e.HitNodeEnd as Node; //HitNodeEnd: : This node will be modified when dragging tail of connector
            // Returns before the final phase, so no event is raised and the stored oldNode is not
            // cleared.
            if (startNode == null && endNode == null)
            {
                message = "start and end node null";
                return;
            }
            instrumentControl.GetNumberOfConnections();
            bool dragged = false;//bool to take care, that no connection gets deleted, by just clicking on a connection node
            // Filled by the connect calls' out parameter and passed to SetConnectorProperties.
            bool addingBlocked = false;
            // Set once the connection that existed before the drag has been rebuilt. It is also
            // the starting value of created.
            bool dataProcessingAdded = false;

            // Runs only when drag-start stored an end and that end's port carries a data PortID.
            // Drags that start from a sync port skip this phase.
            if (this.oldNode != null && this.oldPort.Tag is PortID oldPortId)
            {
                DataProcessingInstrument firstInstrument = null;
                DataProcessingInstrument secondInstrument = null;
                PortID firstPortId = null;
                PortID secondPortId = null;
                InstrumentNodeContentBase oldContent = (InstrumentNodeContentBase)this.oldNode.Content;

                // Cleared straight away, so a later drag-end without a matching drag-start does
                // not reuse this node.
                this.oldNode = null;

                // Both ports are still attached after the drop, so the moved end landed on a port.
                if (connector.ConnectionHeadPort != null && connector.ConnectionTailPort != null)
                {
                    // The head was the stored end. The old link therefore ran from the old
                    // instrument to the tail, which did not move.
                    if (this.isHeadDragged)
                    {
                        if (oldContent.Instrument is DataProcessingInstrument oldProcessingInstrument)
                        {
                            PortID headPort = (PortID)connector.ConnectionHeadPort.Tag;
                            PortID tailPort = (PortID)connector.ConnectionTailPort.Tag;

                            DataProcessingInstrument headInstrument = headPort.ParentInstrument as DataProcessingInstrument;
                            DataProcessingInstrument tailInstrument = tailPort.ParentInstrument as DataProcessingInstrument;

                            secondInstrument = tailInstrument;
                            secondPortId = tailPort;
                            firstInstrument = oldProcessingInstrument;

                            // If the head now sits on an in port, or on a stream other than the
                            // old port's, the old port itself is the source. Otherwise the old
                            // instrument's out port for the head's stream is used. Example: old
                            // port stream A, head dropped on an out port of stream A, so the
                            // source is the old instrument's stream-A out port.
                            if (headPort.PortType == PortType.InPort || headPort.StreamType != oldPortId.StreamType)
                            {
                                firstPortId = oldPortId;
                            }
                            else
                            {
                                firstPortId = firstInstrument.Ports.GetDataOutPort(headPort.StreamType).ID;
                            }

                        }
                    }
                    else
                    {
                        // The tail was the stored end, so the head end did not move and is taken
                        // as the source.
                        if (oldContent.Instrument is DataProcessingInstrument oldProcessingInstrument)
                        {
                            PortID headPort = (PortID)connector.ConnectionHeadPort.Tag;
                            PortID tailPort = (PortID)connector.ConnectionTailPort.Tag;

                            DataProcessingInstrument headInstrument = headPort.ParentInstrument as DataProcessingInstrument;
                            DataProcessingInstrument tailInstrument = tailPort.ParentInstrument as DataProcessingInstrument;

                            secondInstrument = tailInstrument;

                            // If the tail now sits on an out port, or on a stream other than the
                            // old port's, the old port and instrument are the target. Otherwise
                            // dragged is set, and the disconnect below targets the old instrument
                            // and old port instead of the new tail.
                            if (tailPort.PortType == PortType.OutPort || tailPort.StreamType != oldPortId.StreamType)
                            {
                                secondPortId = oldPortId;
                                secondInstrument = oldProcessingInstrument;
                            }
                            else
                            {
                                secondPortId = tailPort;
                                dragged = true;
                            }

                            firstInstrument = headInstrument;
                            firstPortId = headPort;
                        }
                    }
                    // Set even when the old node's instrument is not a DataProcessingInstrument.
                    // In that case both instruments stay null and the null check below skips the
                    // disconnect.
                    dataProcessingAdded = true;


                }
                else if (connector.ConnectionHeadPort == null)
                {
                    if (startNode != null)
                    {
                        secondPortId = (PortID)connector.ConnectionTailPort.Tag;
                        secondInstrument = secondPortId.ParentInstrument as DataProcessingInstrument;
                        firstPortId = oldPortId;

                        firstInstrument = oldContent.Instrument as DataProcessingInstrument;
                        if(endNode != null)
                        {
                            _ = (InstrumentNodeContentBase)endNode.Content;
                        }
                        dataProcessingAdded = true;
                    }
                }
                else if (connector.ConnectionTailPort == null)
                {
                    firstPortId = (PortID)connector.ConnectionHeadPort.Tag;
                    firstInstrument = firstPortId.ParentInstrument as DataProcessingInstrument;

                    if (oldContent.Instrument.Ports.GetDataInPort(firstPortId.StreamType) != null)
                    {
                        secondPortId = oldContent.Instrument.Ports.GetDataInPort(firstPortId.StreamType).ID;
                        secondInstrument = oldContent.Instrument as DataProcessingInstrument;
                        dataProcessingAdded = true;
                    }
                }
                if (dataProcessingAdded)
                {
                    // A connection from an instrument to itself turns this false, so the
                    // stream-type rule below does not disconnect it.
                    bool diconnectPortForRecorder = true;
                    if (secondInstrument != null && firstInstrument != null)
                    {
                        if (firstInstrument.ID == secondInstrument.ID)
                            diconnectPortForRecorder = false;
                        Connection connection;
                        // Set only in the tail-end branch, when the tail landed on a matching in
                        // port. The connection then points at the old instrument's port.
                        if (dragged)
                        {
                            DataProcessingInstrument oldInstrument = oldContent.Instrument as DataProcessingInstrument;
                            connection = new Connection(firstInstrument.ID, firstPortId, oldInstrument.ID, oldPortId, false);
                        }
                        else
                        {
                            connection = new Connection(firstInstrument.ID, firstPortId, secondInstrument.ID, secondPortId, false);
                        }
                        //removes connections with same input stream or connections to a recorder
                        if ((connection.InPortID.StreamType == connection.OutPortID.StreamType) && diconnectPortForRecorder)
                        {
                            // Disconnects when the out and in ports carry the same stream type and
                            // the ends are different instruments.
                            this.instrumentControl.DisconnectInstruments(connection);
                        }
                        else if (secondInstrument.ID.UniqueName.EndsWith("Recorder"))
                        {
                            this.instrumentControl.DisconnectInstruments(connection);
                        }

                    }
                }
            }


            // Starts equal to dataProcessingAdded. A rebuilt old link therefore leads to removal
            // unless the phase below connects successfully and sets created back to false.
            bool created = dataProcessingAdded;
            //added or changed a Node
            //so has to create a connection
            if (startNode != null && endNode != null)
            {
                // A connector with an end not attached to a port is always removed.
                if (connector.ConnectionHeadPort == null || connector.ConnectionTailPort == null)
                {
                    created = true;
                }
                else
                {
                    //Add Connection
                    if (connector.ConnectionTailPort.Tag is PortID tailPort)
                    {
                        DataProcessingInstrument tailInstrument = tailPort.ParentInstrument as DataProcessingInstrument;

                        bool isRecorder;
                        if (tailInstrument != null)
                        {
                            // Recorders are recognised by the "Recorder" suffix of their unique
                            // name. A tail whose parent is not a DataProcessingInstrument counts
                            // as not a recorder.
                            isRecorder = tailInstrument.ID.UniqueName.EndsWith("Recorder");
                        }
                        else
                        {
                            //TriggerOut Port
                            var task = tailPort.ParentInstrument;
                            isRecorder = false;
                        }

                        // The head does not carry a data port, so the two ends are of different
                        // kinds and the connector is removed.
                        if (!(connector.ConnectionHeadPort.Tag is PortID headPort))
                        {
                            connector.Label = "dropped";
                            created = true;
                        }
                        else
                        {
                            // headPortTag is read from the tail port, so the checks below compare
                            // the head port with the tail port.
                            PortID headPortTag = (PortID)connector.ConnectionTailPort.Tag;
                            // The head must be an output-side port. A head on an in port or a
                            // trigger-in port is refused.
                            if (headPort.PortType == PortType.InPort || headPort.PortType == PortType.TriggerInPort)
                            {
                                connector.Label = "dropped";
                                created = true;
                            }
                            else
                            {
                                // diffStreams is true when the stream types differ. diffPortTypes
                                // is true when both ends have the same port type.
                                // eyeCameraDiffStreams is true for camera image data whose
                                // specific types differ, unless the tail's specific type is
                                // Generic.
                                bool diffStreams = headPort.StreamType != headPortTag.StreamType;
                                bool diffPortTypes = headPort.PortType == headPortTag.PortType;
                                bool eyeCameraDiffStreams = (headPort.StreamType == EnStreamType.CameraImageData)
                                    && (headPort.StreamSpecificType != headPortTag.StreamSpecificType)
                                    && (headPortTag.StreamSpecificType != EnStreamSpecificType.Generic);

                                // Recorder tails skip all three checks. Example: head out port of
                                // camera data with specific type X, tail in port of camera data
                                // with Generic type, so all three flags are false and a connect is
                                // tried.
                                if ((!isRecorder) && (diffStreams || diffPortTypes || eyeCameraDiffStreams))
                                {
                                    connector.Label = "dropped";
                                    created = true;
                                }
                                else 
                                {                  
                                    IMultichannelSuiteInstrument firstInstrument = headPort.ParentInstrument;
                                    IMultichannelSuiteInstrument secondInstrument = headPortTag.ParentInstrument;
                                    ResultTuple result;
                                    // A trigger-in tail uses the trigger connect call with the
                                    // head's stream type.
                                    if (headPortTag.PortType == PortType.TriggerInPort)
                                    {
                                        result = instrumentControl.ConnectTriggerInstruments(firstInstrument,
                                            headPort.StreamType, secondInstrument, out addingBlocked);

                                    }
                                    else if (secondInstrument.ID.UniqueName == "SweepAnalyzer" || secondInstrument.ID.UniqueName == "OfflineSweepAnalyzer")
                                    {
                                        if (secondInstrument.Ports.GetDataInPorts().Any(port => port.NumberOfConnections > 0))
                                        {
                                            result = ResultTuple.CreateFailTuple("Only connection to one input port is allowed!\n" +
                                            "Please insert another instance of the Sweep-Analyzer\n" +
                                            "if necessary.");
                                        }
                                        else
                                        {
                                            result = this.instrumentControl.ConnectDataProcessingInstruments(firstInstrument,
                                            headPort.StreamType, headPort.StreamSpecificType, secondInstrument, null, out addingBlocked);
                                        }
                                    }
                                    else
                                    {
                                        result = this.instrumentControl.ConnectDataProcessingInstruments(firstInstrument,
                                            headPort.StreamType, headPort.StreamSpecificType, secondInstrument, null, out addingBlocked);
                                    }

                                    // On success the connector stays in the model. On failure it
                                    // is labelled, removed, and the result message is reported.
                                    if (result.IsOK())
                                    {
                                        created = false;
                                    }
                                    else
                                    {
                                        created = true;
                                        connector.Label = "ConnectNotAllowed";
                                        success = false;
                                        message = result.Message;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        _ = (connector.ConnectionTailPort.Tag as SyncPortID).ParentInstrument;

                        // Sync branch. The tail tag is taken as a SyncPortID; if the head does not
                        // carry one, the ends cannot be paired and the connector is removed.
                        if (!(connector.ConnectionHeadPort.Tag is SyncPortID startSyncID))
                        {
                            connector.Label = "dropped";
                            created = true;
                        }
                        else
                        {
                            SyncPortID endSyncID = (SyncPortID)connector.ConnectionTailPort.Tag;

                            IMultichannelSuiteInstrument firstInstrument = startSyncID.ParentInstrument;
                            IMultichannelSuiteInstrument secondInstrument = endSyncID.ParentInstrument;

                            // Connects using the head's sync port type.
                            var result = instrumentControl.ConnectSyncInstruments(firstInstrument, startSyncID.SyncPortType, secondInstrument, out addingBlocked);

                            if (result.IsOK())
                            {
                                created = false;
                                // Only this path passes setSuccess false to
                                // SetConnectorProperties.
                                setSuccess = false;
                            }
                            else
                            {
                                created = true;
                                connector.Label = "ConnectNotAllowed";
                                success = false;
                                message = result.Message;
                            }
                        }
                    }
                }
            }
            // Styles the connector on every path that reaches this point, including connectors
            // that are removed on the next line.
            this.diagramNodeHandlerBase.SetConnectorProperties(e.Connector, setSuccess, addingBlocked);
            // Removal happens after the label is set. ConnectorDeleted reads the "dropped" and
            // "ConnectNotAllowed" labels and does not disconnect instruments for such connectors.
            if (created)
                this.diagramControlMain.Model.Connections.Remove(connector);

            // Raised whether or not the connector was kept.
            RaiseEvtConnectorDragEnd(new ConnectorDragEndResultEventArgs(message, success));
        }

        /// <summary>
        /// Stores the node, the port and the flag that ConnectorDragEnd uses to rebuild the
        /// connection that existed before this drag.
        /// </summary>
        private void DiagramView_ConnectorDragStart(object sender, ConnDragRoutedEventArgs e)
        {
            LineConnector connector = e.Connector;
            if (object.Equals(e.FixedNodeEnd, connector.TailNode)) //if e.FixedNode == connectorTail is equal, the connectorHead is going to be dragged
            {
                this.oldNode = connector.TailNode as Node;
                this.oldPort = connector.ConnectionTailPort; //not e.FixedPort as it was provided to be
                this.isHeadDragged = false;
            }
            else
            {
                this.oldNode = connector.HeadNode as Node;
                this.oldPort = connector.ConnectionHeadPort;
                this.isHeadDragged = true;
            }
        }

        /// <summary>
        /// Disconnects only connectors that stood for a real connection: not labelled as refused,
        /// not removed during a node deletion, and with both ports attached. The data check and the
        /// sync check run one after the other.
        /// </summary>
        private void DiagramView_ConnectorDeleted(object sender, ConnectionDeleteRoutedEventArgs e)
        {
            LineConnector connector = e.DeletedLineConnector;
            if (connector != null && connector.Label != "dropped" && !(connector.Label == "ConnectNotAllowed") && !nodeDeleting && connector.ConnectionHeadPort != null && connector.ConnectionTailPort != null)
            {
                //Disconnect data processing connection
                PortID firstID = connector.ConnectionHeadPort.Tag as PortID;
                PortID secondID = connector.ConnectionTailPort.Tag as PortID;

                IMultichannelSuiteInstrument firstInstrument = null, secondInstrument;
                // A head with a data PortID means the tail's tag is read as a data PortID too.
                if (firstID != null)
                {
                    firstInstrument = firstID.ParentInstrument;
                    secondInstrument = secondID.ParentInstrument;
                    Connection connection = new Connection(firstInstrument.ID, firstID, secondInstrument.ID, secondID, false);
                    this.instrumentControl.DisconnectInstruments(connection);
                }

                SyncPortID headSyncPortID = connector.ConnectionHeadPort.Tag as SyncPortID;
                SyncPortID tailSyncPortID = connector.ConnectionTailPort.Tag as SyncPortID;
                // A head with a SyncPortID leads to a sync disconnect between the two sync ports.
                if (headSyncPortID != null)
                {
                    firstInstrument = headSyncPortID.ParentInstrument;
                    secondInstrument = tailSyncPortID.ParentInstrument;

                    SyncConnection syncConnection = new SyncConnection(firstInstrument.ID, headSyncPortID, secondInstrument.ID,
                        tailSyncPortID, false);
                    this.instrumentControl.DisconnectInstruments(syncConnection);
                }
            }
        }

        /// <summary>
        /// Connector deletion, like node deletion, is refused while acquisition runs.
        /// </summary>
        private void DiagramView_ConnectorDeleting(object sender, ConnectionDeleteRoutedEventArgs e)
        {
            if (this.instrumentControl.IsDataAcquisitionStarted)
            {
                e.Cancel = true;
            }
        }

        private void DiagramView_AfterConnectionCreate(object sender, ConnDragEndRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hidden and collapsed connectors are treated as blocked. The success flag is always true
        /// here.
        /// </summary>
        private void DiagramView_ConnectorDrop(object sender, ConnectorDroppedRoutedEventArgs e)
        {
            bool addingBlocked = e.DroppedConnector.Visibility != System.Windows.Visibility.Visible;
            this.diagramNodeHandlerBase.SetConnectorProperties(e.DroppedConnector, true, addingBlocked);
        }

        /// <summary>
        /// Every request to remove connector segments is allowed.
        /// </summary>
        private void DiagramView_ConnectorCanRemoveSegments(object sender, ConnectorCanRemoveSegmentsEvtArgs e)
        {
            e.Remove = true;
        }

        /// <summary>
        /// Only the first item of an add is checked. A connector missing its head or tail node is
        /// removed once it has loaded, through Connector_Loaded.
        /// </summary>
        private void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                LineConnector newConnector = e.NewItems[0] as LineConnector;
                if (newConnector.HeadNode == null || newConnector.TailNode == null)
                {
                    (e.NewItems[0] as LineConnector).Loaded += Connector_Loaded;
                }
            }
        }

        /// <summary>
        /// Removal runs in the Loaded handler, after the add has finished, and not inside this
        /// collection's change notification.
        /// </summary>
        private void Connector_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            diagramControlMain.Model.Connections.Remove(sender as LineConnector);
        }

        private void DiagramView_PreviewConnectorDrop(object sender, PreviewConnectorDropEventRoutedEventArgs e)
        {
        }

        private void DiagramView_TailNodeChanged(object sender, NodeChangedRoutedEventArgs e)
        {
        }

        private void DiagramView_HeadNodeChanged(object sender, NodeChangedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Marks connection creation as handled during acquisition. Otherwise it gives the new
        /// connector the configured type and routing flag and a stroke thickness of 2.
        /// </summary>
        private void DiagramView_BeforeConnectionCreate(object sender, BeforeCreateConnectionRoutedEventArgs e)
        {
            if (instrumentControl.IsDataAcquisitionStarted)
            {
                e.Handled = true;
            }
            else
            {
                e.Connector.ConnectorType = this.diagramNodeHandlerBase.ActualConnectorType;
                e.Connector.LineStyle.StrokeThickness = 2;
                e.Connector.LineRoutingEnabled = this.diagramNodeHandlerBase.IsLineRoutingEnabled;
            }
        }

        /// <summary>
        /// True when both ports carry the same stream type.
        /// </summary>
        private bool CheckAllowedDataProcessingConnections(PortID connectingPort, PortID dropedPort)
        {
            return connectingPort.StreamType == dropedPort.StreamType;
        }

        /// <summary>
        /// Accepts every pair of sync ports.
        /// </summary>
        private bool CheckAllowedTriggerConnections(SyncPortID sPort, SyncPortID syncPort)
        {
            return true;
        }
    }
}
