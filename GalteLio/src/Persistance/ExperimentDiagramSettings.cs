/*
 * Holds the layout of an experiment diagram as a YAXLib-serializable object: a version number, one
 * NodeSettings entry per instrument node, and a list of connection settings. Each node entry pairs
 * an InstrumentIdentifier with a NodePosition. GetXmlString and FromXmlString turn the object into
 * XML text and back through YaxSerialization, and ExperimentSetupPersistance embeds that text as
 * an element of the experiment file. After loading, GetNodePositionForInstrument looks up a node's
 * position by instrument identifier.
 */
using System.Collections.Generic;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using YAXLib;

namespace GalteLio.Persistance
{
  public class ExperimentDiagramSettings
  {
    /// <summary>
    /// Written as an XML attribute of the class element rather than as a child element; the
    /// constructor sets it to 1.
    /// </summary>
    [YAXAttributeForClass]
    public int Version { get; private set; }

    /// <summary>
    /// Stored under the element name NodeSettingsList instead of the property name.
    /// </summary>
    [YAXSerializeAs("NodeSettingsList")]
    public List<NodeSettings> NodeSettings { get; set; }

    public List<ConnectionSettings> ConnectionSettings { get; set; }

    #region construction/destruction

    public ExperimentDiagramSettings()
    {
      Version = 1;
      NodeSettings = new List<NodeSettings>();
    }

    /// <summary>
    /// Builds a sample object holding one node with fixed geometry and a default
    /// InstrumentIdentifier.
    /// </summary>
    public static ExperimentDiagramSettings GetDummySettings()
    {
      var settings = new ExperimentDiagramSettings();

      var nodeSettings = new NodeSettings();
      nodeSettings.InstrumentID = new InstrumentIdentifier();

      var nodePosition = new NodePosition();
      nodePosition.OffsetX = 100;
      nodePosition.OffsetY = 200;
      nodePosition.PositionX = 300;
      nodePosition.PositionY = 400;
      nodePosition.Width = 150;
      nodePosition.Height = 80;
      nodePosition.ActualWidth = 150;
      nodePosition.ActualHeight = 80;
      nodeSettings.NodePosition = nodePosition;

      settings.NodeSettings.Add(nodeSettings);

      return settings;
    }
    #endregion

    #region IYaxSerializable Implementation

    public string GetXmlString()
    {
      return YaxSerialization.ToXmlString(this);
    }

    public static void FromXmlString(string xmlString, out ExperimentDiagramSettings settings)
    {
      YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
    }

    #endregion

    /// <summary>
    /// Returns the node position or null if not existing
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public NodePosition GetNodePositionForInstrument(InstrumentIdentifier id)
    {
      foreach (var nodeSettings in NodeSettings)
      {
        // The first entry whose InstrumentID equals id wins; an empty list or no match gives null.
        if (nodeSettings.InstrumentID.Equals(id))
        {
          return nodeSettings.NodePosition;
        }
      }
      return null;
    }
  }
}
