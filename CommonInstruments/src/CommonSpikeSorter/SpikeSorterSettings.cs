/*
 * Holds the spike sorter instrument's settings: the feature space and its transform variants, the
 * clustering algorithm, dimension counts per method, unit counts and the G-means alpha, plus
 * display settings. Values are written to XML with YAXLib and read back through a shared helper.
 * No fields are patched after loading.
 */
using System;

using Branelor.Tools;

using BranelorDisplayControls.SpikeSorterDisplay;

using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;

using YAXLib;


namespace CommonInstruments.CommonSpikeSorter
{

  public class SpikeSorterSettings : InstrumentSettings
  {
    #region Properties

    public int                              MaximalNumberOfUnits                      { get; set; }

    public SpikeSorterDisplaySettings       SpikeSorterDisplaySettings                { get; set; }

    public FeatureSpaceType                 FeatureSpace                              { get; set; }

    public DwtType                          Dwt                                       { get; set; }

    public DaubType                         Daub                                      { get; set; }

    public ClusterAlgorithmType             ClusterAlgorithm                          { get; set; }

    public HacType                          Hac                                       { get; set; }

    /// <summary>
    /// The three dimension counts each belong to one feature space type (PCA, SVD, DWT). All three
    /// are kept, so switching FeatureSpace keeps each method's own value.
    /// </summary>
    public int                              PcaNumberOfMostDescribingDimensions       { get; set; }

    public int                              SvdNumberOfMostDescribingDimensions       { get; set; }

    public int                              DwtNumberOfMostDescribingDimensions       { get; set; }

    public int                              HacNumberOfUnits                          { get; set; }

    public int                              KMeansNumberOfUnits                       { get; set; }

    public bool                             KMeansIsMaximalNumberOfUnits              { get; set; }

    public double                           GMeansAlpha                               { get; set; }


    #endregion Properties

    #region Constructors
    /// <summary>
    /// Sets the settings version to 1, with SVD features and G-means clustering as defaults. Dwt,
    /// Daub, Hac and KMeansIsMaximalNumberOfUnits are not assigned, so they keep their type
    /// defaults.
    /// </summary>
    public SpikeSorterSettings()
    {
      Version = 1;
      SpikeSorterDisplaySettings = new SpikeSorterDisplaySettings();
      MaximalNumberOfUnits = 4;
      PcaNumberOfMostDescribingDimensions = 3;
      SvdNumberOfMostDescribingDimensions = 3;
      DwtNumberOfMostDescribingDimensions = 3;
      HacNumberOfUnits = 3;
      KMeansNumberOfUnits = 3;
      GMeansAlpha = 0.001;
      FeatureSpace = FeatureSpaceType.Svd;
      ClusterAlgorithm = ClusterAlgorithmType.GMeans;
    }
    #endregion Constructors

    #region Serialization

    public override string GetXmlString()
    {
      YAXSerializer serializer = new YAXSerializer(typeof(SpikeSorterSettings));
      return serializer.Serialize(this);
    }

    /// <summary>
    /// Uses ThrowWarningsAndErrors, so warnings as well as errors are reported by the load. The
    /// helper's result is returned unchanged, and no missing members are filled in afterwards.
    /// </summary>
    public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SpikeSorterSettings settings)
    {
      return YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
    }

    #endregion Serialization

  }

}
