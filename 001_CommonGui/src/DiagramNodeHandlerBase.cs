using GalteLio.Persistance;
using NorneMex.Core.Instruments.Contracts;
using Syncfusion.Windows.Diagram;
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
