/*
 * Keeps the spike detector instrument's settings: layout flags, measure time, display and
 * multiwell settings, a channel state map, and one SpikeDetectorParameter per detector serial
 * number. XML is written through YAXLib, and FromXmlString reads it back. After a successful load
 * it fills in display sub-settings and detector parameters that came back null, so callers always
 * get usable objects.
 */
using System.Collections.Generic;

using Branelor.Tools;

using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using NorneMex.Utilities;

using BranelorUserControls;

using BranelorDisplayControls.SpikeDetectorOnlineDisplay;

using YAXLib;

namespace CommonInstruments.CommonSpikeDetector
{
  public class SpikeDetectorSettings : InstrumentSettings
  {
    #region Properties
    /// <summary>
    /// When older XML has no element for this flag, YAXLib ignores the gap and uses false instead
    /// of failing the load.
    /// </summary>
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
    public bool IsMultiLinearLayout { get; set; }

    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
    public bool IsMultiWellLayout { get; set; }

    /// <summary>
    /// Keyed by serial number and written as "Detector" elements with a SerialNumber attribute. A
    /// missing node loads as null, which FromXmlString then replaces with the dummy entry.
    /// </summary>
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
    [YAXDictionary(
      EachPairName = "Detector", 
      KeyName = "SerialNumber", SerializeKeyAs = YAXNodeTypes.Attribute, 
      ValueName = "Settings", SerializeValueAs = YAXNodeTypes.Element)]
    [YAXSerializeAs("DetectorSettings")]
    public Dictionary<string, SpikeDetectorParameter> DetectorSettings { get; set; }

    public SpikeDetectorDisplaySettings SpikeDetectorDisplaySettings { get; private set; }

    public ChannelStateMap ChannelStateMap { get; set; }

    public MultiwellLayoutSettings MultiwellLayoutSettings { get; private set; }

    [YAXDontSerialize]
    public int Count
    {
      // Returns 0 when the dictionary is null, so callers need no null check of their own.
      get
      {
        if ( DetectorSettings != null )
          return DetectorSettings.Count;
        return 0;
      }
    }

    public long MeasureTime { get; set; }

    #endregion Properties

    #region Constructors
    /// <summary>
    /// Sets the settings version to 3. It builds the display and multiwell settings, and a single
    /// "DummySerial" detector entry with default parameters.
    /// </summary>
    public SpikeDetectorSettings()
    {
      Version = 3;
      MeasureTime = 500000;

      SpikeDetectorDisplaySettings = new SpikeDetectorDisplaySettings();
      MakeDummyDetectionParameters();
      MultiwellLayoutSettings = new MultiwellLayoutSettings();
    }

    public void MakeDummyDetectionParameters()
    {
      DetectorSettings = new Dictionary<string, SpikeDetectorParameter> { { "DummySerial", new SpikeDetectorParameter() } };
    }
    #endregion Constructors

    #region Serialization

    public override string GetXmlString()
    {
      YAXSerializer serializer = new YAXSerializer( typeof( SpikeDetectorSettings ) );
      return serializer.Serialize( this );
    }

    /// <summary>
    /// Parses using ThrowErrorsOnly, so warnings do not fail the load. Only when the result is OK
    /// does it replace a null RawDataSpikeTsDisplaySetting, a null SpikeCutoutDisplaySettings or a
    /// null DetectorSettings with fresh defaults. On failure, the out value is returned as the
    /// helper produced it.
    /// </summary>
    public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SpikeDetectorSettings settings)
    {
      ResultTuple res = YaxSerialization.FromXmlString( xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly );
      if(res.IsOK() )
      {
        if ( settings.SpikeDetectorDisplaySettings.RawDataSpikeTsDisplaySetting == null)
          settings.SpikeDetectorDisplaySettings.RawDataSpikeTsDisplaySetting = new BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay.RawDataSpikeTsDisplaySetting();
        if ( settings.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings == null )
          settings.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings = new BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay.SpikeCutoutDisplaySettings();
        if ( settings.DetectorSettings == null )
          settings.MakeDummyDetectionParameters();
      }
      return res;

    }

    #endregion Serialization

  }
}
