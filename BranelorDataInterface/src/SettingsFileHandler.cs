/*
 * Reads a recorder settings XML file named from a base name plus the settings extension inside the
 * recording directory, and turns it into stream settings, trigger settings and optional experiment
 * information. The header element is parsed first, into the shared header field that both public
 * methods overwrite and the property exposes. OpenSettingsFile then deserializes the stream
 * settings, assigns electrode layouts to version 1 streams and copies header fields into the data
 * file settings. Last, it reads the Recorder trigger setup from the Experiment element and, when
 * asked, the instrument list. Failures come back as fail tuples, while missing optional parts are
 * mostly only traced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using Branelor.Tools;
using YAXLib;

namespace Branelor.DataInterface
{
  /// <summary>
  /// This class handles the files containing the settings from the recorder
  /// </summary>
  public class SettingsFileHandler
  {
    /// <summary>
    /// Stored without the dot, so both public methods build "&lt;base&gt;.msrs"; for example, base
    /// "rec01" becomes "rec01.msrs" inside recordingFilePath.
    /// </summary>
    public static readonly string SettingsExtension = @"msrs";
    /// <summary>
    /// Directory that is combined with the settings file name; configFilePath is only passed on to
    /// the stream settings deserializer.
    /// </summary>
    private string recordingFilePath;
    private string configFilePath;
    /// <summary>
    /// Replaced through the out argument whenever FromXmlString returns in either public method, so
    /// it reflects the last file read.
    /// </summary>
    private RecorderSettingsXmlHeader recorderSettingsHeader;

    public RecorderSettingsXmlHeader RecorderSettingsHeader { get { return recorderSettingsHeader; } }

    public SettingsFileHandler(string filePath, string cfgFilePath)
    {
      this.recordingFilePath = filePath;
      this.configFilePath = cfgFilePath;
      // Starts as an empty header so the property is not null before any file has been read.
      recorderSettingsHeader = new RecorderSettingsXmlHeader();
    }

    /// <summary>
    /// Loads the file, parses the header into the field, then reads Experiment/OriginalFileName.
    /// The returned tuple is the header parse result alone: a missing Experiment yields an empty
    /// name, and an Experiment without OriginalFileName is only traced and also leaves the name
    /// empty.
    /// </summary>
    public ResultTuple GetOriginalFileName(string baseFileName, out string originalFileName)
    {
      string fileName = baseFileName + "." + SettingsExtension;
      string settingsPath = Path.Combine(recordingFilePath, fileName);

      originalFileName = string.Empty;

      try
      {
        XDocument doc = XDocument.Load(settingsPath);
        // Checked first so a missing header gives a specific message instead of a
        // NullReferenceException from the ToString call below.
        if (doc.Root.Element("RecorderSettingsHeader") == null)
        {
          return ResultTuple.CreateFailTuple("XML element RecorderSettingsHeader not found");
        }

        ResultTuple res = RecorderSettingsXmlHeader.FromXmlString(doc.Root.Element("RecorderSettingsHeader").ToString(), out recorderSettingsHeader);
        if (res.IsOK())
        {
          try
          {
            originalFileName = GetOriginalFileName(doc.Root);
          }
          catch (NullReferenceException ex)
          {
            Trace.TraceWarning("LoadOriginalFilename failed: " + ex.Message);
          }
        }
        return res;
      }
      catch (XmlException ex)
      {
        originalFileName = string.Empty;
        return ResultTuple.CreateFailTuple("Invalid settings file data format in file: " + settingsPath + "\n" + ex.Message);
      }
      catch (NullReferenceException ex)
      {
        originalFileName = string.Empty;
        return ResultTuple.CreateFailTuple("Null reference in file: " + settingsPath + "\n" + ex.Message);
      }
      catch (Exception ex)
      {
        // Catches I/O failures such as a missing file from XDocument.Load, returning only the
        // exception message without the path.
        originalFileName = string.Empty;
        return ResultTuple.CreateFailTuple(ex.Message);
      }
    }

    /// <summary>
    /// Returns fail when the file, the header or the StreamSettingsPersistent element cannot be
    /// read; a missing StreamSettingsPersistent element throws at ToString and lands in the
    /// NullReferenceException handler. Format errors in the trigger or experiment parts that are
    /// not null references also reach the outer handlers and fail the whole call.
    /// </summary>
    public ResultTuple OpenSettingsFile(string baseFileName, out StreamSettingsPersistent streamSettingsPersistent, bool doLoadExperiment, out ExperimentSettingsInfo esi)
    {
      esi = null;
      string fileName = baseFileName + "." + SettingsExtension;
      string settingsPath = Path.Combine(recordingFilePath, fileName);
      streamSettingsPersistent = null;

      try
      {
        XDocument doc = XDocument.Load(settingsPath);
        if (doc.Root.Element("RecorderSettingsHeader") == null)
        {
          return ResultTuple.CreateFailTuple("XML element RecorderSettingsHeader not found");
        }

        ResultTuple res = RecorderSettingsXmlHeader.FromXmlString(doc.Root.Element("RecorderSettingsHeader").ToString(), out recorderSettingsHeader);
        if (!res.IsOK())
        {
          return res;
        }

        // The deserialization result is kept aside and only decides the returned tuple after
        // layouts and header fields have been applied.
        ResultTuple resState = StreamSettingsPersistent.FromXmlString(doc.Root.Element("StreamSettingsPersistent").ToString(), out streamSettingsPersistent, configFilePath);

        // Only version 1 settings get layouts assigned here. Raw, filtered and AEC analog,
        // transparent stimulation, universal raw analog, accelerometer and temperature streams get
        // the electrode layout. Event streams get the all-electrodes layout, and the three spike
        // types get the spike layout. Any other combination, for example a spike stream of another
        // specific type, keeps the layout it was deserialized with.
        if (streamSettingsPersistent.Version == 1)
        {
          foreach (var strS in streamSettingsPersistent.AllSettings)
          {
            EnStreamType streamType = strS.StreamID.StreamType;
            EnStreamSpecificType streamSpecificType = strS.StreamID.SpecificType;

            if ((streamType == EnStreamType.Analog && streamSpecificType == EnStreamSpecificType.RawAnalog16Bit) ||
              (streamType == EnStreamType.Analog && streamSpecificType == EnStreamSpecificType.FilteredAnalogD16V) ||
              (streamType == EnStreamType.Analog && streamSpecificType == EnStreamSpecificType.AECAnalogD16V) ||
              (streamType == EnStreamType.Stimulus && streamSpecificType == EnStreamSpecificType.TransparentStimulation) ||
              (streamType == EnStreamType.ExclusiveAnalogSynchronousStream && streamSpecificType == EnStreamSpecificType.UniversalRawAnalog16Bit)
              )
            {
              strS.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.ElectrodeLayout;
            }
            else
            {
              if (streamType == EnStreamType.Event)
              {
                strS.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.AllElectrodesLayout;
              }
              else if (streamType == EnStreamType.Spike &&
                (streamSpecificType == EnStreamSpecificType.SpikesD32X ||
                 streamSpecificType == EnStreamSpecificType.SpikesD42V ||
                 streamSpecificType == EnStreamSpecificType.UniversalSpikes))
              {
                strS.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.SpikeStreamLayout;
              }
              else if (streamType == EnStreamType.Data && streamSpecificType == EnStreamSpecificType.AccelerometerData)
              {
                strS.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.ElectrodeLayout;
              }
              else if (streamType == EnStreamType.Temperature && streamSpecificType == EnStreamSpecificType.Temperature)
              {
                strS.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.ElectrodeLayout;
              }
            }
          }
        }

        // The header is the source for guid, date, culture and description, overwriting whatever
        // the stream settings contained.
        streamSettingsPersistent.RecorderDataFileSettings.FileGuid = recorderSettingsHeader.Guid;
        streamSettingsPersistent.RecorderDataFileSettings.FileDate = recorderSettingsHeader.FileDate;
        streamSettingsPersistent.RecorderDataFileSettings.CultureName = recorderSettingsHeader.CultureName;
        streamSettingsPersistent.RecorderDataFileSettings.Description = recorderSettingsHeader.Description;

        if (!resState.IsOK())
        {
          res = ResultTuple.CreateFailTuple("Failed to serialize XML: " + resState.Message);
        }
        else
        {
          res = ResultTuple.CreateOkTuple();
        }

        // Trigger settings are read whenever Experiment exists, regardless of doLoadExperiment. A
        // missing Instruments, ID, Settings, RecorderSettings or TriggerSetup element only
        // produces a trace and leaves the result unchanged.
        try
        {
          XElement exper = doc.Root.Element("Experiment");
          if (exper != null)
          {
            LoadRecorderSettings(exper, streamSettingsPersistent);
          }
        }
        catch (NullReferenceException ex)
        {
          Trace.TraceWarning("LoadRecorderSettings for " + settingsPath + " failed: " + ex.Message);
        }

        // esi stays null unless the flag is set and an Experiment element is present.
        if (doLoadExperiment)
        {
          try
          {
            XElement exper = doc.Root.Element("Experiment");
            if (exper != null)
            {
              LoadExperimentSettings(exper, out esi);
            }
          }
          catch (NullReferenceException ex)
          {
            Trace.TraceWarning("LoadExperimentSettings for " + settingsPath + " failed: " + ex.Message);
          }
        }

        return res;
      }
      catch (XmlException ex)
      {
        // Stream settings are reset to null on every failure path so the caller does not get a
        // partially filled object; esi is not reset here.
        streamSettingsPersistent = null;
        return ResultTuple.CreateFailTuple("Invalid settings file data format in file: " + settingsPath + "\n" + ex.Message);
      }
      catch (NullReferenceException ex)
      {
        streamSettingsPersistent = null;
        return ResultTuple.CreateFailTuple("Null reference in file: " + settingsPath + "\n" + ex.Message);
      }
      catch (Exception ex)
      {
        streamSettingsPersistent = null;
        return ResultTuple.CreateFailTuple(ex.Message);
      }
    }

    /// <summary>
    /// A missing Experiment gives an empty string, but an Experiment without OriginalFileName
    /// throws a NullReferenceException to the caller.
    /// </summary>
    private string GetOriginalFileName(XElement root)
    {
      XElement exper = root.Element("Experiment");
      if (exper != null)
      {
        return exper.Element("OriginalFileName").Value;
      }
      return string.Empty;
    }

    /// <summary>
    /// Every Instrument whose UniqueName is "Recorder" is applied in document order, so with
    /// several Recorder entries the later one's trigger values win where it sets them.
    /// </summary>
    private void LoadRecorderSettings(XElement exper, StreamSettingsPersistent streamSettingsPersistent)
    {
      foreach (XElement instrument in exper.Element("Instruments").Elements("Instrument"))
      {
        if (instrument.Element("ID").Element("UniqueName").Value == "Recorder")
        {
          XElement trigger = instrument.Element("Settings").Element("RecorderSettings").Element("TriggerSetup");
          LoadTriggerSettings(streamSettingsPersistent, trigger);
          LoadStopSettings(streamSettingsPersistent, trigger);
        }
      }
    }

    /// <summary>
    /// Builds one InstrumentInfo per Instrument element, and a missing Instruments element leaves
    /// the info empty. An instrument without ID/UniqueName throws a NullReferenceException. Parse
    /// failures throw FormatException, which is not caught by the caller's NullReferenceException
    /// handler.
    /// </summary>
    private void LoadExperimentSettings(XElement exper, out ExperimentSettingsInfo esi)
    {
      esi = new ExperimentSettingsInfo();

      // load instrument data
      IEnumerable<XElement> instruments = exper.Element("Instruments")?.Elements("Instrument");
      if (instruments == null)
      {
        return;
      }

      foreach (XElement instrument in instruments)
      {
        var instrumentSettings = new ExperimentSettingsInfo.InstrumentInfo();

        XElement id = instrument.Element("ID").Element("UniqueName");
        instrumentSettings.UniqueName = id.Value;
        id = instrument.Element("ID").Element("DisplayName");
        instrumentSettings.DisplayName = id?.Value;
        id = instrument.Element("ID").Element("Instance");
        // A missing Instance leaves the instance at its default value.
        if (id != null)
        {
          instrumentSettings.Instance = int.Parse(id.Value);
        }

        XElement instrumentData = instrument.Element("InstrumentData");
        // IsEmpty is true for a self-closing InstrumentData element; then, or without a
        // DataSource, IsDataSource keeps its default.
        if (instrumentData != null && !instrumentData.IsEmpty)
        {
          // load data sources
          XElement datasource = instrumentData.Element("DataSource");
          if (datasource != null)
          {
            instrumentSettings.IsDataSource = true;
            var dataSourceInfo = new ExperimentSettingsInfo.DataSourceInfo();

            dataSourceInfo.DeviceName = datasource.Element("DeviceID").Element("DeviceName").Value;
            dataSourceInfo.SerialNumber = datasource.Element("DeviceID").Element("SerialNumber").Value;

            // The null-conditional access means a missing PropertyDataSource leaves both the
            // sample rate and the tick at their defaults.
            var sampleRate = datasource.Element("PropertyDataSource")?.Element("SampleRateElectrodes");
            if (sampleRate != null)
            {
              dataSourceInfo.SampleRateElectrodes = decimal.Parse(sampleRate.Value);
            }

            var tick = datasource.Element("PropertyDataSource")?.Element("Tick");
            if (tick != null)
            {
              dataSourceInfo.Tick = int.Parse(tick.Value);
            }

            instrumentSettings.DataSourceInfo = dataSourceInfo;
          }
        }

        // load settings
        XElement settings = instrument.Element("Settings");
        if (settings != null)
        {
          // load data acquisition settings
          XElement dataacquisition = settings.Element("DataAcquisitionSettings");
          if (dataacquisition != null)
          {
            var dataAcquisitionSettingsInfo = new ExperimentSettingsInfo.DataAcquisitionSettingsInfo();

            XElement videoSync = dataacquisition.Element("VideoSyncSettings");
            if (videoSync != null)
            {
              // When VideoSyncSettings exists its IsEnabled child is required; bool.Parse accepts
              // "True" or "false" in any letter case.
              dataAcquisitionSettingsInfo.VideoSyncEnabled = bool.Parse(videoSync.Element("IsEnabled").Value);
            }

            XElement userDefinedName = dataacquisition.Element("UserDefinedName");
            instrumentSettings.UserDefinedName = userDefinedName?.Value;

            instrumentSettings.DataAcquisitionSettingsInfo = dataAcquisitionSettingsInfo;
          }
          else
          {
            // Fallback takes the first UserDefinedName anywhere below Settings. First throws
            // InvalidOperationException when there is none, which reaches the generic handler in
            // OpenSettingsFile.
            instrumentSettings.UserDefinedName = settings.Descendants("UserDefinedName").First().Value;
          }
        }

        // Added even when the instrument has neither a data source nor settings.
        esi.AddInstrumentSettingsInfo(instrumentSettings);
      }
    }

    /// <summary>
    /// A missing or empty TriggerType leaves the start trigger type unchanged. Enum.Parse needs a
    /// matching member name and throws ArgumentException otherwise. Guid.Parse throws
    /// FormatException on malformed text.
    /// </summary>
    private void LoadTriggerSettings(StreamSettingsPersistent streamSettingsPersistent, XElement trigger)
    {
      XElement startTrigger = trigger.Element("StartTriggerConfiguration");
      if (startTrigger != null)
      {
        XElement type = startTrigger.Element("TriggerType");
        if (type != null && type.Value != "")
        {
          EnTriggerType startTriggerType = (EnTriggerType)Enum.Parse(typeof(EnTriggerType), type.Value);
          streamSettingsPersistent.RecorderDataFileSettings.StartTriggerType = startTriggerType;
        }
        XElement streamGuid = startTrigger.Element("EventStreamIDStart")?.Element("Guid");
        if (streamGuid != null)
        {
          Guid guid = Guid.Parse(streamGuid.Value);
          streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid = guid;
        }
      }
    }

    /// <summary>
    /// Same rules as the start trigger, reading StopTriggerConfiguration and EventStreamIDStop
    /// instead.
    /// </summary>
    private void LoadStopSettings(StreamSettingsPersistent streamSettingsPersistent, XElement trigger)
    {
      XElement stopTrigger = trigger.Element("StopTriggerConfiguration");
      if (stopTrigger != null)
      {
        XElement type = stopTrigger.Element("TriggerType");
        if (type != null && type.Value != "")
        {
          EnTriggerType stopTriggerType = (EnTriggerType)Enum.Parse(typeof(EnTriggerType), type.Value);
          streamSettingsPersistent.RecorderDataFileSettings.StopTriggerType = stopTriggerType;
        }
        XElement streamGuid = stopTrigger.Element("EventStreamIDStop")?.Element("Guid");
        if (streamGuid != null)
        {
          Guid guid = Guid.Parse(streamGuid.Value);
          streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid = guid;
        }
      }
    }
  }
}
