/*
 * Wraps a SettingsFileInfo for display. Most properties pass its fields through, and some turn
 * them into text: sample rates as Hz or kHz strings, selected/total channel counts, an error
 * description, a recording-type letter and tooltips. Every property reads the wrapped object at
 * call time, so the values follow any change made to it. Only SelectedArrayIndex and MeaLayout can
 * be written, and they write straight through to the model. Instances come only from derived
 * classes, through the protected constructor.
 */
using System;
using System.Linq;
using Branelor.DataInterface;
using WpfTools.MVVM;
using Branelor.MeaConfigurations;

namespace GalteLio.Persistence
{
  public class SettingsFileInfoViewModel : ViewModelBase
  {
    /// <summary>
    /// The wrapped model, set by the constructor; derived classes may replace it, after which every
    /// property reads the new object.
    /// </summary>
    public SettingsFileInfo SettingsFileInfo { get; protected set; }

    public string BaseFileName => SettingsFileInfo.BaseFileName;

    public string FileName => SettingsFileInfo.FileName;

    /// <summary>
    /// Multi-line tooltip: the base file name, plus the description on a second line when the
    /// description is neither null nor empty.
    /// </summary>
    public string FilenameToolTip 
    {
      get 
      { 
        if (!string.IsNullOrEmpty(Description))
        {
          return BaseFileName + "\n" + Description;
        }
        else
        {
          return BaseFileName;
        }
      }
    }

    public string FileDirectory => SettingsFileInfo.PathToDataFiles;

    /// <summary>
    /// Any error type other than None counts as an error, including Unknown.
    /// </summary>
    public bool HasErrors => SettingsFileInfo.DataFileErrorType != SettingsFileInfo.EnDataFileErrorType.None;

    public string ErrorString
    {
      get
      {
        // Maps each known error type to user-facing text; values outside the listed cases fall
        // back to "Unknown", as Unknown itself does.
        switch (SettingsFileInfo.DataFileErrorType)
        {
          case SettingsFileInfo.EnDataFileErrorType.Unknown: return "Unknown";
          case SettingsFileInfo.EnDataFileErrorType.None: return "OK";
          case SettingsFileInfo.EnDataFileErrorType.NoRawDataFile: return "No raw data file found";
          case SettingsFileInfo.EnDataFileErrorType.NoRecordingHeader: return "No recording header found in raw data file";
          default: return "Unknown";
        }
      }
    }

    public string Description => SettingsFileInfo.Description;

    public string MeaName => SettingsFileInfo.MeaName;

    public string MeaID => SettingsFileInfo.MeaID;

    /// <summary>
    /// Indicates a settingfile using the MultiwellPlate with a multilayout
    /// </summary>
    public bool IsMultiwellLayout => SettingsFileInfo.IsMultiwellLayout;

    /// <summary>
    /// Indicates a settingfile using multifiles (to store different channel viewsources separated)
    /// </summary>
    public bool IsMultiFile => SettingsFileInfo.IsMultiFile;

    public string SoftwareVersion => SettingsFileInfo.SoftwareVersion;

    public bool HasElectrodeRawData => SettingsFileInfo.HasElectrodeRawData;

    public bool HasFilterData => SettingsFileInfo.HasFilterData;

    /// <summary>
    /// HasXChannelData and HasCrossChannelData read the same flag, so bindings to either name see
    /// the same value.
    /// </summary>
    public bool HasXChannelData => SettingsFileInfo.HasCrossChannelData;

    public bool HasCrossChannelData => SettingsFileInfo.HasCrossChannelData;

    public bool HasAnalogRawData => SettingsFileInfo.HasAnalogRawData;

    public bool HasDigitalRawData => SettingsFileInfo.HasDigitalRawData;

    public bool HasTriggerEvents => SettingsFileInfo.HasTriggerEvents;

    public bool HasSpikeTimestamps => SettingsFileInfo.HasSpikeTimestamps;

    public string SpikeTimestampToolTip => SettingsFileInfo.SpikeTimestampToolTip;

    public bool HasSpikeCutouts => SettingsFileInfo.HasSpikeCutouts;

    public string SpikeCutoutToolTip => SettingsFileInfo.SpikeCutoutToolTip;

    public bool HasSweeps => SettingsFileInfo.HasSweeps;

    public string SweepsToolTip => SettingsFileInfo.SweepsToolTip;

    public bool HasAverages => SettingsFileInfo.HasAverages;

    public string AveragesToolTip => SettingsFileInfo.AveragesToolTip;

    public bool HasTriggeredDataStreams => SettingsFileInfo.HasTriggeredDataStreams;

    public bool HasQualityData => SettingsFileInfo.HasQualityData;

    public string ElectrodeDataSampleRateString
    {
      get
      {
        // Zero gives an empty string, but the zero test runs before the cast, so a rate of 0.5
        // would give "0 Hz". Below 1000 the rate prints as Hz, e.g. 500 gives "500 Hz". Otherwise
        // integer division by 1000 gives whole kHz, e.g. 25000 gives "25 kHz" and 1500 gives "1
        // kHz".
        if (SettingsFileInfo.ElectrodeDataSampleRate == 0) return string.Empty;
        if ((int)SettingsFileInfo.ElectrodeDataSampleRate < 1000) return $"{(int)SettingsFileInfo.ElectrodeDataSampleRate} Hz";
        return $"{((int)SettingsFileInfo.ElectrodeDataSampleRate / 1000)} kHz";
      }
    }

    public string AnalogDataSampleRateString
    {
      get
      {
        // Same formatting as ElectrodeDataSampleRateString, applied to the analog rate.
        if (SettingsFileInfo.AnalogDataSampleRate == 0) return string.Empty;
        if ((int)SettingsFileInfo.AnalogDataSampleRate < 1000) return $"{(int)SettingsFileInfo.AnalogDataSampleRate} Hz";
        return $"{((int)SettingsFileInfo.AnalogDataSampleRate / 1000)} kHz";
      }
    }

    public string DigitalDataSampleRateString
    {
      get
      {
        // Same formatting as ElectrodeDataSampleRateString, applied to the digital rate.
        if (SettingsFileInfo.DigitalDataSampleRate == 0) return string.Empty;
        if ((int)SettingsFileInfo.DigitalDataSampleRate < 1000) return $"{(int)SettingsFileInfo.DigitalDataSampleRate} Hz";
        return $"{((int)SettingsFileInfo.DigitalDataSampleRate / 1000)} kHz";
      }
    }

    public string QualityDataSampleRateString
    {
      get
      {
        // Same formatting as ElectrodeDataSampleRateString, applied to the quality rate.
        if (SettingsFileInfo.QualityDataSampleRate == 0) return string.Empty;
        if ((int)SettingsFileInfo.QualityDataSampleRate < 1000) return $"{(int)SettingsFileInfo.QualityDataSampleRate} Hz";
        return $"{((int)SettingsFileInfo.QualityDataSampleRate / 1000)} kHz";
      }
    }

    public string ElectrodeChannelInfo
    {
      get
      {
        // Shows selected/total, e.g. 60 of 120 gives "60/120"; when both are zero it returns an
        // empty string, while the analog, digital and quality variants return null.
        if (SelectedElectrodeChannels == 0 && TotalElectrodeChannels == 0) return string.Empty;
        return $"{SelectedElectrodeChannels}/{TotalElectrodeChannels}";
      }
    }

    public string AnalogChannelInfo
    {
      get
      {
        // Both counts zero gives null here, not an empty string.
        if (SelectedAnalogChannels == 0 && TotalAnalogChannels == 0) return null;
        return $"{SelectedAnalogChannels}/{TotalAnalogChannels}";
      }
    }

    public string DigitalChannelInfo
    {
      get
      {
        // Both counts zero gives null, as in AnalogChannelInfo.
        if (SelectedDigitalChannels == 0 && TotalDigitalChannels == 0) return null;
        return $"{SelectedDigitalChannels}/{TotalDigitalChannels}";
      }
    }

    public string QualityChannelInfo
    {
      get
      {
        // Both counts zero gives null, as in AnalogChannelInfo.
        if (SelectedQualityChannels == 0 && TotalQualityChannels == 0) return null;
        return $"{SelectedQualityChannels}/{TotalQualityChannels}";
      }
    }

    public string RecordingTypeAbbreviation
    {
      get
      {
        // A recording with triggered data streams is marked T and any other C;
        // RecordingTypeToolTip spells out the same choice.
        return HasTriggeredDataStreams ? "T" : "C";
      }
    }

    public string RecordingTypeToolTip
    {
      get
      {
        return HasTriggeredDataStreams ? "Triggered Recording" : "Continuous Recording";
      }
    }

    public string DataSourceToolTip
    {
      get
      {
        var deviceID = SettingsFileInfo.DeviceID;
        // Without a DeviceID the tooltip is "N/A"; otherwise it lists the device name, serial
        // number, adapter type and virtual device.
        if (deviceID != null)
        {
          return $"{deviceID.DeviceName} ({deviceID.SerialNumber}) Adapter: {deviceID.PropDeviceConfig.GetAdapterTypeString()}, Virtual Device: {deviceID.GetDeviceConfigVirtualDevice()}";
        }
        else
        {
          return "N/A";
        }
      }
    }

    public string Duration => SettingsFileInfo.Duration;

    /// <summary>
    /// Private counts; the electrode, analog, digital and quality pairs feed the matching
    /// ChannelInfo strings.
    /// </summary>
    private int TotalElectrodeChannels => SettingsFileInfo.TotalElectrodeChannels;

    private int SelectedElectrodeChannels => SettingsFileInfo.SelectedElectrodeChannels;

    private int TotalAnalogChannels => SettingsFileInfo.TotalAnalogChannels;

    private int SelectedAnalogChannels => SettingsFileInfo.SelectedAnalogChannels;

    private int TotalDigitalChannels => SettingsFileInfo.TotalDigitalChannels;

    private int SelectedDigitalChannels => SettingsFileInfo.SelectedDigitalChannels;

    private int TotalQualityChannels => SettingsFileInfo.TotalQualityChannels;

    private int SelectedQualityChannels => SettingsFileInfo.SelectedQualityChannels;

    private int TotalSpikeTimestampChannels => SettingsFileInfo.TotalSpikeTimestampChannels;

    private int SelectedSpikeTimestampChannels => SettingsFileInfo.SelectedSpikeTimestampChannels;

    private int TotalSpikeCutoutChannels => SettingsFileInfo.TotalSpikeCutoutChannels;

    private int SelectedSpikeCutoutChannels => SettingsFileInfo.SelectedSpikeCutoutChannels;

    public DateTime Start => SettingsFileInfo.TimeRecorderStart;

    public DateTime Stop => SettingsFileInfo.TimeRecorderStop;

    public string FileSizeString => SettingsFileInfo.FileSizeString;

    public string DataSource
    {
      get
      {
        // With electrode raw data present, DataSource is returned as stored, with null becoming an
        // empty string.
        if(!HasElectrodeRawData)
        {
          // The null-conditional with ?? false treats a missing ExperimentSettingsInfo like one
          // without data source info, so both fall to the plain branch.
          if (SettingsFileInfo.ExperimentSettingsInfo?.HasDataSourceInfo() ?? false)
          {
            var dataSourceInfo = SettingsFileInfo.ExperimentSettingsInfo.GetDataSourceInfo();
            // Appends the electrode sample rate divided by 1000 to the trimmed source text, e.g.
            // 20000 gives "(20 kHz)".
            return $"{SettingsFileInfo.DataSource.Trim()} ({dataSourceInfo.SampleRateElectrodes / 1000} kHz)";
          }
          else
          {
            return SettingsFileInfo.DataSource ?? string.Empty;
          }
        }
        else
        {
          return SettingsFileInfo.DataSource ?? string.Empty;
        }
      }
    }

    /// <summary>
    /// Name of the Selected Array
    /// Returns NULL if no array was selctecd
    /// </summary>
    public string SelectedArrayName => SettingsFileInfo.SelectedArrayName;

    /// <summary>
    /// Index of the selected array
    /// Counts from 0
    /// -1 is invalid
    /// </summary>
    public int SelectedArrayIndex
    {
      // Reads and writes go straight to the wrapped SettingsFileInfo; the view model holds no copy
      // of the index.
      get => SettingsFileInfo.SelectedArrayIndex;
      set => SettingsFileInfo.SelectedArrayIndex = value;
    }

    public MeaLayout MeaLayout
    {
      // Same pass-through as SelectedArrayIndex, so setting the layout changes the model itself.
      get => SettingsFileInfo.MeaLayout;
      set => SettingsFileInfo.MeaLayout = value;
    }

    protected SettingsFileInfoViewModel(SettingsFileInfo info)
    {
      // Keeps the model by reference; every getter dereferences it on each read.
      SettingsFileInfo = info;
    }
  }
}
