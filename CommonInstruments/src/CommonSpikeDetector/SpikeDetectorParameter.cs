/*
 * Holds one detector's detection settings: the detection mode, standard-deviation factors, dead
 * time, rising and falling threshold switches, per-channel threshold values, slope limits and
 * pre/post trigger lengths. The constructor fills in defaults. SetAllParametersTo copies the
 * scalar settings from a template, and the YAXLib attributes set the XML form of the two
 * per-channel dictionaries.
 */
using System.Collections.Generic;

using Branelor.Tools;


namespace CommonInstruments.CommonSpikeDetector
{
  public class SpikeDetectorParameter
  {
    #region Properties

    public DetectionType                Detection                 { get; set; }

    public decimal RisingStdDevFactor
    {
      get;
      set;
    }

    public decimal FallingStdDevFactor
    {
      get;
      set;
    }

    public long                         DeadTime                  { get; set; }

    public bool                         RisingThreshold           { get; set; }

    public bool                         FallingThreshold          { get; set; }

    /// <summary>
    /// YAXLib writes each pair as a "Channel" element whose HardwareID attribute holds the key and
    /// whose RisingThreshold attribute holds the value, inside a "RisingThresholdSettings" element;
    /// the falling dictionary below follows the same pattern.
    /// </summary>
    [YAXLib.YAXSerializeAs("RisingThresholdSettings")]
    [YAXLib.YAXDictionary(
      EachPairName   = "Channel",
      KeyName        = "HardwareID", SerializeKeyAs   = YAXLib.YAXNodeTypes.Attribute,
      ValueName      =   "RisingThreshold", SerializeValueAs = YAXLib.YAXNodeTypes.Attribute)]
    public Dictionary <int, decimal>    RisingThresholdValue      { get; set; }

    [YAXLib.YAXSerializeAs("FallingThresholdSettings")]
    [YAXLib.YAXDictionary(
      EachPairName   = "Channel",
      KeyName        = "HardwareID",   SerializeKeyAs   = YAXLib.YAXNodeTypes.Attribute,
      ValueName      =   "FallingThreshold", SerializeValueAs = YAXLib.YAXNodeTypes.Attribute)]
    public Dictionary<int, decimal>     FallingThresholdValue     { get; set; }

    public SlopeDetectionType           SlopeDetection            { get; set; }

    public long                         MinSlopeRaiseTime         { get; set; }

    public long                         MaxSlopeRaiseTime         { get; set; }

    public decimal                      MinSlopeAmplitude         { get; set; }

    public decimal                      MinSlopeStdDev            { get; set; }

    public long                         PreTrigger                { get; set; }

    public long                         PostTrigger               { get; set; }
    #endregion Properties


    #region Constructors
    /// <summary>
    /// Defaults have falling threshold detection on and rising off. The standard-deviation factors
    /// mirror each other at +5 and -5, and the two threshold dictionaries start empty with no
    /// channels.
    /// </summary>
    public SpikeDetectorParameter()
    {
      Detection = DetectionType.Threshold;
      RisingStdDevFactor = 5.0m;
      FallingStdDevFactor = -5.0m;
      DeadTime = 3000;
      RisingThreshold = false;
      FallingThreshold = true;
      RisingThresholdValue = new Dictionary<int, decimal>();
      FallingThresholdValue = new Dictionary<int, decimal>();
      SlopeDetection = SlopeDetectionType.SlopeStdDev;
      MinSlopeRaiseTime = 100;
      MaxSlopeRaiseTime = 1000;
      MinSlopeAmplitude = -1000;
      MinSlopeStdDev = -10;
      // Trigger lengths come from the static fields below, so changing those fields affects only
      // instances built afterwards.
      PreTrigger = DefaultPreTrigger;
      PostTrigger = DefaultPostTrigger;
    }
    #endregion Constructors


    /// <summary>
    /// Copies every scalar setting from the template. RisingThresholdValue and
    /// FallingThresholdValue are not assigned here, so this instance keeps its own per-channel
    /// dictionaries. The template must be non-null, because its members are read directly.
    /// </summary>
    public void SetAllParametersTo(SpikeDetectorParameter spikeDetectorParameterTemplate)
    {
      Detection = spikeDetectorParameterTemplate.Detection;
      RisingStdDevFactor = spikeDetectorParameterTemplate.RisingStdDevFactor;
      FallingStdDevFactor = spikeDetectorParameterTemplate.FallingStdDevFactor;
      DeadTime = spikeDetectorParameterTemplate.DeadTime;
      RisingThreshold = spikeDetectorParameterTemplate.RisingThreshold;
      FallingThreshold = spikeDetectorParameterTemplate.FallingThreshold;
      SlopeDetection = spikeDetectorParameterTemplate.SlopeDetection;
      MinSlopeRaiseTime = spikeDetectorParameterTemplate.MinSlopeRaiseTime;
      MaxSlopeRaiseTime = spikeDetectorParameterTemplate.MaxSlopeRaiseTime;
      MinSlopeAmplitude = spikeDetectorParameterTemplate.MinSlopeAmplitude;
      MinSlopeStdDev = spikeDetectorParameterTemplate.MinSlopeStdDev;
      PreTrigger = spikeDetectorParameterTemplate.PreTrigger;
      PostTrigger = spikeDetectorParameterTemplate.PostTrigger;
    }

    private static long DefaultPreTrigger = 1000; 
    private static long DefaultPostTrigger = 2000; 
  }
}
