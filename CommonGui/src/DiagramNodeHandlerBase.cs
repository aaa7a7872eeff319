using GalteLio.InstrumentManagement;
using GalteLio.Persistance;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using Syncfusion.Windows.Diagram;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CommonGui
{
    /// <summary>
    /// Keeps the instrument nodes of the diagram: the instrument and name behind a node, how
    /// connectors look, and the diagram layout saved with an experiment.
    /// </summary>
    public abstract class DiagramNodeHandlerBase
    {
        protected DiagramControl diagramControl;

        protected DiagramNodeHandlerBase(DiagramControl diagramControl, ConnectorType connectorType, bool isLineRoutingEnabled)
        {
            this.diagramControl = diagramControl;
            ActualConnectorType = connectorType;
            IsLineRoutingEnabled = isLineRoutingEnabled;
        }

        public ConnectorType ActualConnectorType { get; set; }

        public bool IsLineRoutingEnabled { get; set; }

        private const double NodeWidth = 100;
        private const double NodeHeight = 100;

        /// <summary>
        /// The diagram layout of the experiment; nodes created for its instruments take their
        /// place and size from it (SetNodeGeometry).
        /// </summary>
        public ExperimentDiagramSettings ExperimentDiagramSettings { get; set; }

        public void SetExperimentDiagramSettings(ExperimentDiagramSettings experimentDiagramSettings)
        {
            ExperimentDiagramSettings = experimentDiagramSettings;
        }

        /// <summary>
        /// A new, empty node in the diagram, for an instrument that was not dropped from the palette.
        /// </summary>
        public Node CreateNode()
        {
            var node = new Node { Width = NodeWidth, Height = NodeHeight };
            diagramControl.Model.Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Places the node where the experiment's diagram layout keeps its instrument; a node whose
        /// instrument the layout does not hold stays where it is.
        /// </summary>
        public void SetNodeGeometry(Node node)
        {
            var content = node.Content as InstrumentNodeContentBase;
            NodeSettings nodeSettings = ExperimentDiagramSettings?.NodeSettings.FirstOrDefault(s => content != null && Equals(s.InstrumentID, content.InstrumentIdentifier));
            if (nodeSettings?.NodePosition != null)
            {
                node.OffsetX = nodeSettings.NodePosition.OffsetX;
                node.OffsetY = nodeSettings.NodePosition.OffsetY;
                node.Width = nodeSettings.NodePosition.Width;
                node.Height = nodeSettings.NodePosition.Height;
            }
        }

        public IEnumerable<InstrumentNodeContentBase> GetInstrumentContents()
        {
            return diagramControl.Model.Nodes.Select(node => node.Content).OfType<InstrumentNodeContentBase>().ToList();
        }

        public Node GetNodeForInstrument(InstrumentIdentifier instrumentID)
        {
            return diagramControl.Model.Nodes.FirstOrDefault(node => node.Content is InstrumentNodeContentBase content && Equals(content.InstrumentIdentifier, instrumentID));
        }

        /// <summary>
        /// The line of a connection between the ports of its instruments' nodes, or null when a node
        /// or port is not in the diagram.
        /// </summary>
        public LineConnector CreateDiagramConnection(Connection connection)
        {
            Node headNode = GetNodeForInstrument(connection.OutInstrument);
            Node tailNode = GetNodeForInstrument(connection.InInstrument);
            ConnectionPort headPort = headNode?.Ports.FirstOrDefault(port => Equals(port.Tag, connection.OutPortID));
            ConnectionPort tailPort = tailNode?.Ports.FirstOrDefault(port => Equals(port.Tag, connection.InPortID));
            if (headPort == null || tailPort == null)
            {
                return null;
            }

            var connector = new LineConnector
            {
                HeadNode = headNode,
                TailNode = tailNode,
                ConnectionHeadPort = headPort,
                ConnectionTailPort = tailPort
            };
            SetConnectorProperties(connector, true, connection.IsHidden);
            return connector;
        }

        /// <summary>
        /// Lets the user draw and change connections, or not.
        /// </summary>
        public void EnableConnections(bool enable)
        {
            diagramControl.View.EnableConnection = enable;
        }

        /// <summary>
        /// Removes the connection lines that lead to a node no longer in the diagram.
        /// </summary>
        public void ClearDiagram()
        {
            DiagramModel model = diagramControl.Model;
            foreach (LineConnector line in model.Connections.Where(l => !model.Nodes.Contains(l.HeadNode as Node) || !model.Nodes.Contains(l.TailNode as Node)).ToList())
            {
                model.Connections.Remove(line);
            }
        }

        public InstrumentBase GetInstrumentForNode(InstrumentNodeContentBase nodeContent)
        {
            return nodeContent.Instrument as InstrumentBase;
        }

        /// <summary>
        /// The plug-in's unique name, which the instrument's window name starts with.
        /// </summary>
        public string GetNameForNode(InstrumentNodeContentBase nodeContent)
        {
            return nodeContent.UniqueName;
        }

        /// <summary>
        /// Gives a connector the diagram's connector type and routing; a connector whose link is
        /// hidden is collapsed. Data (isDataConnector) and sync connectors look alike.
        /// </summary>
        public void SetConnectorProperties(LineConnector connector, bool isDataConnector, bool isHidden)
        {
            connector.ConnectorType = ActualConnectorType;
            connector.LineRoutingEnabled = IsLineRoutingEnabled;
            connector.Visibility = isHidden ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The position and size of every instrument node, to be saved with the experiment.
        /// </summary>
        public ExperimentDiagramSettings ExperimentDiagramSettingsFromNodes()
        {
            var settings = new ExperimentDiagramSettings();
            foreach (var node in diagramControl.Model.Nodes)
            {
                if (node.Content is InstrumentNodeContentBase content)
                {
                    settings.NodeSettings.Add(new NodeSettings
                    {
                        InstrumentID = content.InstrumentIdentifier,
                        NodePosition = new NodePosition
                        {
                            OffsetX = node.OffsetX,
                            OffsetY = node.OffsetY,
                            Width = node.Width,
                            Height = node.Height,
                            ActualWidth = node.ActualWidth,
                            ActualHeight = node.ActualHeight
                        }
                    });
                }
            }

            return settings;
        }
    }
}
