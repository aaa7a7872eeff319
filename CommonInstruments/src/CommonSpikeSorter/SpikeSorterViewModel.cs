/*
 * Binds a spike sorter settings object to the view. Each setting is exposed as a property that
 * writes through to the current settings instance and raises a change notification. The object
 * also owns a display view model built from the settings' display settings, and forwards that
 * display's point-selection callback to its own public action. Replacing the whole settings object
 * re-notifies every wrapper property so bound controls re-read their values.
 */
using System.Windows;

using BranelorDisplayControls.SpikeSorterDisplay;

using WpfTools.MVVM;
using System.Collections.Generic;
using System;

namespace CommonInstruments.CommonSpikeSorter
{
  public class SpikeSorterViewModel : ViewModelBase
  {
    #region Public Members

    /// <summary>
    /// Created once in the constructor from the display settings of that time. Assigning
    /// SpikeSorterSettings later does not rebuild it, so it keeps the first display settings
    /// object.
    /// </summary>
    public readonly SpikeSorterDisplayViewModel spikeSorterDisplayViewModel;
    /// <summary>
    /// A plain public delegate field, not an event. The forwarding lambdas read it on each call, so
    /// a handler assigned after construction still receives selections, and with no handler the
    /// call is skipped.
    /// </summary>
    public Action<int, List<ClusterData>> eventParameterPointSelection;

    #endregion Public Members

    #region Fields and Properties

    private string userDefinedInstrumentName;
    private SpikeSorterSettings spikeSorterSettings;
    private bool isDataAcquisitionRunning = false;

    /// <summary>
    /// The setter notifies the names of all thirteen wrapper properties below, but not
    /// "SpikeSorterSettings" itself. A new wrapper property needs its name added here, or its
    /// binding goes stale when the settings are swapped.
    /// </summary>
    public SpikeSorterSettings SpikeSorterSettings
    {
      get { return spikeSorterSettings; }
      set
      {
        spikeSorterSettings = value;
        OnChanged("SelectedFeatureSpace");
        OnChanged("SelectedDwt");
        OnChanged("SelectedDaub");
        OnChanged("SelectedClusterAlgorithm");
        OnChanged("SelectedHac");
        OnChanged("MaxUnitNumber");
        OnChanged("PcaNumberOfMostDescribingDimensions");
        OnChanged("SvdNumberOfMostDescribingDimensions");
        OnChanged("DwtNumberOfMostDescribingDimensions");
        OnChanged("HacNumberOfUnits");
        OnChanged("KMeansNumberOfUnits");
        OnChanged("KMeansIsMaximalNumberOfUnits");
        OnChanged("GMeansAlpha");
      }
    }

    /// <summary>
    /// A null backing value reads as "Spike Sorter", so setting null brings that name back.
    /// </summary>
    public string UserDefinedInstrumentName
    {
      get
      {
        if (userDefinedInstrumentName == null)
          return "Spike Sorter";
        return userDefinedInstrumentName;
      }
      set
      {
        userDefinedInstrumentName = value;
        OnChanged("UserDefinedInstrumentName");
      }
    }

    /// <summary>
    /// Raises the notification on every set, even when the value does not change.
    /// </summary>
    public bool IsDataAcquisitionRunning
    {
      get { return isDataAcquisitionRunning;}
      set 
      { 
          isDataAcquisitionRunning = value;
          OnChanged("IsDataAcquisitionRunning");
      }
    }

    #endregion Fields and Properties

    #region Constructors

    /// <summary>
    /// Both branches assign settings through the property, so the notifications fire before any
    /// view is bound. In the null branch the name is written to the backing field, which skips the
    /// change notification.
    /// </summary>
    public SpikeSorterViewModel(SpikeSorterSettings spikeSorterSettings)
    {
      // Without given settings, defaults are built and a different default name is set; point
      // selections from the display are still forwarded to eventParameterPointSelection.
      if (spikeSorterSettings == null)
      {
        SpikeSorterSettings = new SpikeSorterSettings();
        spikeSorterDisplayViewModel = new SpikeSorterDisplayViewModel( SpikeSorterSettings.SpikeSorterDisplaySettings );
        userDefinedInstrumentName = "Northwind Spike Sorter";
        spikeSorterDisplayViewModel.eventParameterPointSelection += (int e, List<ClusterData> x) => eventParameterPointSelection?.Invoke( e, x );
        return;
      }
      SpikeSorterSettings = spikeSorterSettings;
      spikeSorterDisplayViewModel = new SpikeSorterDisplayViewModel( SpikeSorterSettings.SpikeSorterDisplaySettings );
      spikeSorterDisplayViewModel.eventParameterPointSelection += (int e, List<ClusterData> x) => eventParameterPointSelection?.Invoke( e, x );
    }

    #endregion Constructors

    #region Spike Sorter Settings

    /// <summary>
    /// Each wrapper below reads from and writes to whatever settings object is current, with no
    /// validation or range check. Values are stored exactly as given.
    /// </summary>
    public FeatureSpaceType SelectedFeatureSpace
    {
      get { return SpikeSorterSettings.FeatureSpace; }
      set { SpikeSorterSettings.FeatureSpace = value; OnChanged("SelectedFeatureSpace"); }
    }

    public DwtType SelectedDwt
    {
      get { return SpikeSorterSettings.Dwt; }
      set { SpikeSorterSettings.Dwt = value; OnChanged("SelectedDwt"); }
    }

    public DaubType SelectedDaub
    {
      get { return SpikeSorterSettings.Daub; }
      set { SpikeSorterSettings.Daub = value; OnChanged("SelectedDaub"); }
    }

    public ClusterAlgorithmType SelectedClusterAlgorithm
    {
      get { return SpikeSorterSettings.ClusterAlgorithm; }
      set { SpikeSorterSettings.ClusterAlgorithm = value; OnChanged("SelectedClusterAlgorithm"); }
    }

    public HacType SelectedHac
    {
      get { return SpikeSorterSettings.Hac; }
      set { SpikeSorterSettings.Hac = value; OnChanged("SelectedHac"); }
    }

    /// <summary>
    /// Bound under the name MaxUnitNumber although it stores MaximalNumberOfUnits. Bindings and the
    /// notification list must use the wrapper name.
    /// </summary>
    public int MaxUnitNumber
    {
      get { return SpikeSorterSettings.MaximalNumberOfUnits; }
      set { SpikeSorterSettings.MaximalNumberOfUnits = value; OnChanged("MaxUnitNumber"); }
    }

    public int PcaNumberOfMostDescribingDimensions
    {
      get { return SpikeSorterSettings.PcaNumberOfMostDescribingDimensions; }
      set { SpikeSorterSettings.PcaNumberOfMostDescribingDimensions = value; OnChanged("PcaNumberOfMostDescribingDimensions"); }
    }

    public int SvdNumberOfMostDescribingDimensions
    {
      get { return SpikeSorterSettings.SvdNumberOfMostDescribingDimensions; }
      set { SpikeSorterSettings.SvdNumberOfMostDescribingDimensions = value; OnChanged("SvdNumberOfMostDescribingDimensions"); }
    }

    public int DwtNumberOfMostDescribingDimensions
    {
      get { return SpikeSorterSettings.DwtNumberOfMostDescribingDimensions; }
      set { SpikeSorterSettings.DwtNumberOfMostDescribingDimensions = value; OnChanged("DwtNumberOfMostDescribingDimensions"); }
    }

    public int HacNumberOfUnits
    {
      get { return SpikeSorterSettings.HacNumberOfUnits; }
      set { SpikeSorterSettings.HacNumberOfUnits = value; OnChanged("HacNumberOfUnits"); }
    }

    public int KMeansNumberOfUnits
    {
      get { return SpikeSorterSettings.KMeansNumberOfUnits; }
      set
      {
        SpikeSorterSettings.KMeansNumberOfUnits = value; OnChanged("KMeansNumberOfUnits");
      }
    }

    public bool KMeansIsMaximalNumberOfUnits
    {
      get { return SpikeSorterSettings.KMeansIsMaximalNumberOfUnits; }
      set
      {
        SpikeSorterSettings.KMeansIsMaximalNumberOfUnits = value; OnChanged("KMeansIsMaximalNumberOfUnits");
      }
    }

    public double GMeansAlpha
    {
      get { return SpikeSorterSettings.GMeansAlpha; }
      set { SpikeSorterSettings.GMeansAlpha = value; OnChanged("GMeansAlpha"); }
    }
    #endregion Spike Sorter Settings
  }

}
