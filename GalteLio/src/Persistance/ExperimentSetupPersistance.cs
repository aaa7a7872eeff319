using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Branelor.Tools;
using GalteLio.InstrumentManagement;
using GalteLio.PluginManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Utilities;
using YAXLib;

// ReSharper disable InconsistentNaming

namespace GalteLio.Persistance
{
  public class ExperimentSetupPersistance
  {
    #region members

    /// <summary>
    /// Root element name; files with any other root are rejected by the header check.
    /// </summary>
    private const string XmlRoot = "Multi_Channel_Suite";

    public ExperimentSetupXmlHeader XmlHeader { get; private set; }

    #endregion
    #region static methods

    public static void WriteXmlToFile(XDocument xdoc, string fileName)
    {
      var settings = new XmlWriterSettings { Indent = true };
      using (XmlWriter writer = XmlWriter.Create(fileName, settings))
      {
        xdoc.WriteTo(writer);
        writer.Flush();
      }
    }

    #endregion

    #region construction/destruction

    /// <summary>
    /// The header records the saving program's name, version and current culture name; the file
    /// date is set only when a document is created.
    /// </summary>
    public ExperimentSetupPersistance(string assemblyName, string assemblyVersion)
    {
      XmlHeader = new ExperimentSetupXmlHeader();

      XmlHeader.ProgramName = assemblyName;
      XmlHeader.ProgramVersion = assemblyVersion;
      XmlHeader.CultureName = CultureInfo.CurrentCulture.Name;
    }
    #endregion

    /// <summary>
    /// Creates the xml document of an experiment.
    /// The root element holds the xml header, the experiment element and the diagram settings.
    /// </summary>
    public XDocument CreateXDocumentFromExperiment(string originalFileName, string description, InstrumentControl instrumentControl, ExperimentDiagramSettings expDiagramSettings)
    {
      // Element order in the root is header first, then Experiment, then
      // ExperimentDiagramSettings. The loader finds them by name, but the header has to be the
      // ExperimentSetup element.
      XElement root = new XElement(XmlRoot);                                                       // Root element containing the device information
      XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root);     // XDocument with xml declaration

      //Create standard xml header
      XmlHeader.FileDate = DateTime.Now;
      // FileDate is set just before serializing, so each save gets the time of that save.
      XElement xmlHeader = XElement.Parse(XmlHeader.GetXmlString());

      // add standard xml header element
      root.AddFirst(xmlHeader);

      // create and add main experiment element
      SerializationXmlData info = new SerializationXmlData(instrumentControl.GetConnectionsVersion(),
        instrumentControl.GetInstrumentXmlElements(),
        instrumentControl.GetConnectionXmlElements(),
        instrumentControl.GetSyncConnectionXmlElements());

      XElement experimentElement = XElement.Parse(PersistanceTools.CreateExperimentXmlElementString(originalFileName, description, info));
      root.Add(experimentElement);

      //Set the diagram settings
      {
        XElement experimentDiagramElement = XElement.Parse(expDiagramSettings.GetXmlString());
        root.Add(experimentDiagramElement);
      }
      return xdoc;
    }

    /// <summary>
    /// Never throws: any exception ends up as a failed-instrument entry whose message is the
    /// exception text. A failed header check or experiment version check sets LoadFailed and
    /// FailReason, and nothing is loaded.
    /// </summary>
    public LoadResult LoadFromXmlFile(string fileName, string pathToConfigFiles, string pathToCustomLayoutFiles)
    {
      LoadResult result = new LoadResult { LoadFailed = false };
      try
      {
        XDocument xdoc = XDocument.Load(fileName);

        var (isFileOk, versionCheck) = CheckXmlHeaderForGlobalFileVersion(xdoc);
        result.VersionTestResult = versionCheck;

        // The old-version warning in VersionTestResult is reported even when loading goes on.
        if (isFileOk.IsOK())
        {
          //  Only experiment element version 1 is supported for loading experiment files
          if (int.Parse(xdoc.Root.Element("Experiment").Attribute("Version").Value) != 1)
          {
            result.LoadFailed = true;
            result.FailReason = "Wrong file header version";
            return result;
          }

          // Instruments are loaded before connections and sync connections are read, so the
          // instruments exist first. The ResultTuple it returns is ignored; failures reach the
          // caller only through result.
          LoadXmlVersion1(pathToConfigFiles, pathToCustomLayoutFiles, xdoc, result);

          // Process connections
          foreach (var element in xdoc.Root.Elements("Experiment").Elements("Connections").Elements("Connection"))
          {
            ProcessConnection(element, result);
          }

          // Process sync connections
          foreach (var element in xdoc.Root.Elements("Experiment").Elements("SyncConnections").Elements("SyncConnection"))
          {
            ProcessSyncConnection(element, result);
          }

          // Process Node Settings
          var nodeSettingsElement = xdoc.Root.Element("ExperimentDiagramSettings");
          if(nodeSettingsElement != null)
          {
            // Throws on warnings as well, and the catch below then records the message as a failed
            // instrument.
            ExperimentDiagramSettings.FromXmlString(nodeSettingsElement.ToString(), out var info);
            result.ExperimentDiagramSettings = info;
          }
        }
        else
        {
          result.LoadFailed = true;
          result.FailReason = isFileOk.Message;
        }
      }
      catch (Exception ex)
      {
        result.AddFailedInstrument(ex.Message, null);
      }
      return result;
    }

    /// <summary>
    /// Loads the experiment description from file.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="pathToConfigFiles">The path to configuration files.</param>
    /// <returns></returns>
    public static string LoadExperimentDescription(string fileName, string pathToConfigFiles)
    {
      // Returns an empty string on any failure or header mismatch, and also when there is no
      // Description element, because that null dereference is caught.
      string desc = string.Empty;
      try
      {
        XDocument xdoc = XDocument.Load(fileName);

        var (fileHeaderCheck, versionCheck) = CheckXmlHeaderForGlobalFileVersion(xdoc);
        if (fileHeaderCheck.IsOK())
        {
          desc = xdoc.Root.Elements("Experiment").Elements("Description").FirstOrDefault().Value;
        }
      }
      catch (Exception)
      {
        return desc;
      }
      return desc;
    }

    /// <summary>
    /// Loads an instrument setup of XMLVersion 1
    /// </summary>
    private static ResultTuple LoadXmlVersion1(string pathToConfigFiles, string pathToCustomLayoutFiles, XDocument xdoc, LoadResult result)
    {
      // Holds only the last instrument's deserialize result, so an earlier failure is reported
      // through result and not through the return value.
      ResultTuple functionExecuted = ResultTuple.CreateOkTuple();
      // =============================================================================
      // Get Instruments XML sources, unpack them
      // =============================================================================
      IEnumerable<XElement> instruments = xdoc.Root.Elements("Experiment").Elements("Instruments").Elements("Instrument");

      //Temporary List to store all instruments than should be loaded
      List<InstrumentSettingsInfo> instrumentSettingsInfoList = new List<InstrumentSettingsInfo>();

      // Two passes: every identifier is parsed first, then the instances are created and
      // configured.
      foreach (XElement instrument in instruments)
      {
        int instrumentVersion = int.Parse(instrument.Attribute("Version").Value);

        // Deserialize information about the instrument
        functionExecuted = YaxSerialization.FromXmlString(instrument.FirstNode.ToString(), out InstrumentIdentifier instrumentIdentifier, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);

        if (functionExecuted.IsOK())
        {
          ProcessInstrument(instrumentIdentifier, instrument, instrumentSettingsInfoList);
        }
        else
        {
          // something went wrong... cannot deserialize even the header.
          result.AddFailedInstrument(functionExecuted.Message, null);
        }
      }

      //Load additional data and settings for the collected instruments
      foreach (InstrumentSettingsInfo info in instrumentSettingsInfoList)
      {
        ProcessInstrumentInformationForLoading(info, result, pathToConfigFiles, pathToCustomLayoutFiles);
      }
      return functionExecuted;
    }

    private static void ProcessInstrument(InstrumentIdentifier id, XElement instrument,
                                                                            List<InstrumentSettingsInfo> instrumentSettingsInfoList)
    {
      var infoObj = new InstrumentSettingsInfo();
      infoObj.InstrumentID = id;

      //////////////////////////////////////////////////////////////////
      //Get the instrument data subelement...
      //////////////////////////////////////////////////////////////////

      XElement instrumentData = instrument.Element("InstrumentData");
      // With no InstrumentData element only the data is left empty; the ID is kept for the
      // second pass.
      if (instrumentData != null)
      {
        if (instrumentData.FirstNode != null)
          infoObj.InstrumentData = instrumentData.FirstNode.ToString();
        else
          infoObj.InstrumentData = null;
      }
      else
      {
        //No instrument data found. Maybe an older format or non new instrument.
        infoObj.InstrumentData = null;
      }

      //////////////////////////////////////////////////////////////////
      // Now get the instruments settings data subelement...
      //////////////////////////////////////////////////////////////////

      XElement instrumentSettingsData = instrument.Element("Settings");
      if (instrumentSettingsData != null)
      {
        // The whole Settings element is kept, including its own tag, while InstrumentData keeps
        // only its first child.
        infoObj.SettingsData = instrumentSettingsData.ToString();
      }
      else
      {
        //No instrument settings found. Maybe an old or false format
        infoObj.SettingsData = null;
      }
      //Add instrument info for later loading.
      instrumentSettingsInfoList.Add(infoObj);
    }

    private static void ProcessInstrumentInformationForLoading(InstrumentSettingsInfo info, LoadResult result, string expPath, string pathToCustomLayouts)
    {
      // A null tuple means no plugin matches the unique name and GUID; the instrument is logged as
      // failed and skipped.
      Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> tuple = InstrumentFactory.GetInstrumentInstanceOf(info.InstrumentID.UniqueName, info.InstrumentID.Guid);
      if (tuple == null)
      {
        //Cannot find instrument instance
        result.AddFailedInstrument($"Cannot get instrument instance of {info.InstrumentID.UniqueName}, {info.InstrumentID.Guid:D}", null);
        return;
      }

      // A failed data load is recorded but does not stop the settings load, so one instrument can
      // show up as both failed and loaded.
      if (info.InstrumentData != null)
      {
        var r = tuple.Item2.SetDataFromXmlString(info.InstrumentData);
        if (!r.IsOK())
          result.AddFailedInstrument(r.Message, tuple);
      }

      if (info.SettingsData != null)
      {
        ResultTuple r = tuple.Item2.SetSettingsFromXmlString(info.SettingsData, expPath, pathToCustomLayouts);
        if (r.IsOK())
        {
          // The ID is set on success and on failure, so failed instruments in the result still say
          // who they are. It is made from the plug-in's metadata, so it carries the plug-in's
          // version, with the saved instance number.
          tuple.Item2.SetID(tuple.Item1, info.InstrumentID.Instance);
          // Only instruments whose settings load successfully are registered with the instance
          // manager.
          InstanceManager.AddInstance(info.InstrumentID.Guid, info.InstrumentID.Instance);
        }
        else
        {
          tuple.Item2.SetID(tuple.Item1, info.InstrumentID.Instance);
          result.AddFailedInstrument(r.Message, tuple);
          return;
        }
      }
      else
      {
        result.AddFailedInstrument($"Cannot find XML element: Settings", tuple);
        return;
      }

      result.AddLoadedInstrument(tuple);
    }

    private static void ProcessConnection(XElement connectionElement, LoadResult result)
    {
      // Only the whole element is deserialized; data is never used. FirstNode throws for an empty
      // Connection element.
      string data = connectionElement.ToString();

      if (data != null && (data = connectionElement.FirstNode.ToString()) != null)
        data = connectionElement.FirstNode.ToString();
      {
        // Connections ignore warnings, unlike sync connections and instruments, which use
        // ThrowWarningsAndErrors.
        ResultTuple resultTuple = YaxSerialization.FromXmlString<Connection>(connectionElement.ToString(), out var connection, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        if (resultTuple.IsOK())
        {
          result.AddLoadedConnection(connection);
        }
        else
        {
          result.AddFailedConnections(resultTuple.Message, connection);
        }
      }
    }

    private static void ProcessSyncConnection(XElement connectionElement, LoadResult result)
    {
      string data = connectionElement.ToString();

      if (data != null && (data = connectionElement.FirstNode.ToString()) != null)
        data = connectionElement.FirstNode.ToString();
      {
        ResultTuple resultTuple = YaxSerialization.FromXmlString(connectionElement.ToString(), out SyncConnection connection, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        if (resultTuple.IsOK())
        {
          result.AddLoadedSyncConnection(connection);
        }
        else
        {
          result.AddFailedSyncConnections(resultTuple.Message, connection);
        }
      }
    }

    /// <summary>
    /// This code tests the the xml document and gets the XmlHeader and tests the consistency of the XmlHeader
    /// </summary>
    /// <param name="document"></param>
    /// <returns></returns>
    private static (ResultTuple, ResultTuple) CheckXmlHeaderForGlobalFileVersion(XDocument document)
    {
      var versionCheckResult = ResultTuple.CreateOkTuple();
      ResultTuple fileHeaderCheck;
      if (document.Root == null)
      {
        fileHeaderCheck = ResultTuple.CreateFailTuple("root in document not found");
        return (fileHeaderCheck, versionCheckResult);
      }
      else if (document.Root.Name.ToString() != XmlRoot)
      {
        fileHeaderCheck = ResultTuple.CreateFailTuple("wrong root, wrong file format");
        return (fileHeaderCheck, versionCheckResult);
      }

      //Get the actual xml header
      var setupElement = document.Root.Elements("ExperimentSetup").FirstOrDefault();
      if (setupElement != null)
      {
        // A YAX failure here could leave header null, and the Version access would then throw for
        // the caller to catch.
        fileHeaderCheck = YaxSerialization.FromXmlString(setupElement.ToString(), out ExperimentSetupXmlHeader header, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        if (header.Version != 1 && header.Version != 2)
          fileHeaderCheck = ResultTuple.CreateFailTuple("wrong XmlHeader version");

        if (header.Version == 1)
        {
          // This fail tuple is only a warning; loading still goes on for version 1 files.
          versionCheckResult = ResultTuple.CreateFailTuple(
            "Attention! Due to extensive changes in the internal structure of the software, old experiment files might no longer work. " +
            "If an experiment file opens in the new software, please save it again in the new version before use. If an experiment won't " +
            "open, it needs to be rebuild in the new software version.");
        }


      }
      else
      {
        fileHeaderCheck = ResultTuple.CreateFailTuple("wrong xml XmlHeader, wrong file format");
      }

      return (fileHeaderCheck, versionCheckResult);
    }
  }
}
