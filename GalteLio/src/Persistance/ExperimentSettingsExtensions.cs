/*
 * Builds the experiment XML text from prepared instrument, connection and sync-connection
 * elements, and collects the outcome of loading an experiment. LoadResult starts with empty lists
 * that the loader fills through its Add methods, then carries failure state and diagram settings
 * back to the caller. NodeSettings and NodePosition hold one diagram node's identity, placement
 * and size.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using YAXLib;

using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;

using GalteLio.InstrumentManagement;

namespace GalteLio.Persistance
{
  internal class PersistanceTools
  {
    /// <summary>
    /// Produces an Experiment element (Version 1) whose children are OriginalFileName, Description,
    /// Instruments, Connections and SyncConnections, in that order.
    /// </summary>
    public static string CreateExperimentXmlElementString(string fileName, string description, SerializationXmlData data)
    {
      XElement elmntFileContent = new XElement("Experiment");
      XAttribute attrElmntFileContent = new XAttribute("Version", "1");

      elmntFileContent.Add(attrElmntFileContent);

      // Append original file name
      XElement elmntOriginalFile = new XElement("OriginalFileName");
      // Setting XElement.Value to null throws ArgumentNullException, so fileName and description
      // must not be null.
      elmntOriginalFile.Value = fileName;

      elmntFileContent.Add(elmntOriginalFile);

      // Append description
      XElement elmntDescription = new XElement("Description");
      elmntDescription.Value = description;

      elmntFileContent.Add(elmntDescription);

      // Append instruments
      XElement elmntInstruments = new XElement("Instruments");

      // The container is attached before it is filled; because XElement is a reference type, the
      // children added later still appear in the output.
      elmntFileContent.Add(elmntInstruments);

      // data and each of its lists must be non-null; an empty list yields an empty Instruments
      // element.
      foreach (XElement currInstrmntXElmnt in data.InstrumentElements)
      {
        elmntInstruments.Add(currInstrmntXElmnt);
      }

      XElement elmntConnections = new XElement("Connections");
      XAttribute attrElmntConnectionsVersion = new XAttribute("Version", (data.ConnectionVersion).ToString());

      elmntConnections.Add(attrElmntConnectionsVersion);
      elmntFileContent.Add(elmntConnections);

      foreach(XElement currConnectionElement in data.ConnectionElements)
      {
        elmntConnections.Add(currConnectionElement);
      }

      XElement elmntSyncConnections = new XElement("SyncConnections");
      // SyncConnections reuses ConnectionVersion; there is no separate version for it.
      XAttribute attrElmntSyncConnectionsVersion = new XAttribute("Version", data.ConnectionVersion.ToString());

      elmntSyncConnections.Add(attrElmntSyncConnectionsVersion);
      elmntFileContent.Add(elmntSyncConnections);

      foreach (XElement currSyncConnectionElement in data.SyncConnectionElements)
      {
        elmntSyncConnections.Add(currSyncConnectionElement);
      }

      // XElement.ToString returns indented XML with no XML declaration.
      return elmntFileContent.ToString();
    }
  }

  /// <summary>
  /// Keeps the caller's list references; ConnectionVersion and the first two lists are set only
  /// here, but SyncConnectionElements can be replaced later.
  /// </summary>
  public class SerializationXmlData
  {
    public int ConnectionVersion { get; private set; }

    public List<XElement> InstrumentElements { get; private set; }

    public List<XElement> ConnectionElements { get; private set; }

    public List<XElement> SyncConnectionElements { get; set; }

    public SerializationXmlData(int connectionVersion, List<XElement> instrumentXmlElements, List<XElement> connectionXmlElements, List<XElement> syncConnectionXmlElements)
    {
      this.ConnectionVersion = connectionVersion;
      this.InstrumentElements = instrumentXmlElements;
      this.ConnectionElements = connectionXmlElements;
      this.SyncConnectionElements = syncConnectionXmlElements;
    }
  }

  public class LoadResult
  {
    public List<Tuple<IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument>> LoadedInstruments { get; set; }
    public List<Tuple<string, IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument>> FailedInstruments { get; set; }

    public List<Connection> LoadedConnections { get; set; }
    public List<SyncConnection> LoadedSyncConnections { get; set; }

    public List<Tuple<string, Connection>> FailedConnections { get; set; }
    public List<Tuple<string, SyncConnection>> FailedSyncConnections { get; set; }

    public ExperimentDiagramSettings ExperimentDiagramSettings { get; set; }

    public bool LoadFailed { get; set; }

    public string FailReason { get; set; }

    public Branelor.Tools.ResultTuple VersionTestResult { get; set; }

    /// <summary>
    /// Every list starts empty, so the Add methods need no null checks; LoadFailed, FailReason and
    /// VersionTestResult keep their defaults until set.
    /// </summary>
    public LoadResult()
    {
      this.LoadedInstruments = new List<Tuple<IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument>>();
      this.FailedInstruments = new List<Tuple<string, IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument>>();

      this.LoadedConnections = new List<Connection>();
      this.FailedConnections = new List<Tuple<string, Connection>>();

      this.LoadedSyncConnections = new List<SyncConnection>();
      this.FailedSyncConnections = new List<Tuple<string, SyncConnection>>();

      this.ExperimentDiagramSettings = new ExperimentDiagramSettings();
    }

    /// <summary>
    /// A null instance is still recorded, with null metadata and a null instrument, so the error
    /// message is kept and HasFailedInstruments counts it.
    /// </summary>
    public void AddFailedInstrument(string errorMessage, Tuple<IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument> instrumentInstance)
    {
      if (instrumentInstance != null)
      {
        this.FailedInstruments.Add(new Tuple<string, IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument>(errorMessage, instrumentInstance.Item1, instrumentInstance.Item2));
      }
      else
      {
        this.FailedInstruments.Add(new Tuple<string, IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument>(errorMessage, null, null));
      }
    }

    public void AddLoadedInstrument(Tuple<IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument> instrumentInstance)
    {
      // Builds a new tuple from the same two items; instrumentInstance must not be null, unlike in
      // AddFailedInstrument.
      this.LoadedInstruments.Add(new Tuple<IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.IMultichannelSuiteInstrument>(instrumentInstance.Item1, instrumentInstance.Item2));
    }

    public bool HasFailedInstruments()
    {
      return (this.FailedInstruments.Count > 0);
    }

    public void AddLoadedConnection(Connection conn)
    {
      LoadedConnections.Add(conn);
    }

    /// <summary>
    /// Adds a single entry despite the plural name; conn may be null.
    /// </summary>
    public void AddFailedConnections(string message, Connection conn)
    {
      FailedConnections.Add(new Tuple<string, Connection>(message, conn));
    }

    public void AddLoadedSyncConnection(SyncConnection conn)
    {
      LoadedSyncConnections.Add(conn);
    }

    public void AddFailedSyncConnections(string message, SyncConnection conn)
    {
      FailedSyncConnections.Add(new Tuple<string, SyncConnection>(message, conn));
    }
  }

  public class NodeSettings
  {
    [YAXAttributeForClass]
    public int Version { get; private set; }

    public InstrumentIdentifier InstrumentID { get; set; }

    public NodePosition NodePosition { get; set; }
    
    /// <summary>
    /// Version is fixed at 1 and is written as an attribute of the class element.
    /// </summary>
    public NodeSettings()
    {
      this.Version = 1;
    }
  }

  /// <summary>
  /// Holds offsets, position and both requested and actual sizes as plain doubles, with no checks
  /// between them.
  /// </summary>
  public class NodePosition
  {
    public double OffsetX { get; set; }
    public double OffsetY { get; set; }

    public double PositionX { get; set; }
    public double PositionY { get; set; }

    public double Width { get; set; }
    public double Height { get; set; }

    public double ActualWidth { get; set; }
    public double ActualHeight { get; set; }
  }
}
