/*
 * Holds the user's choices for an ASCII export of spike analyzer results: the electrodes, the text
 * format, and on/off switches for the instantaneous, binned and histogram data and for numerical
 * results. The top-level config owns one sub-config per data kind. The constructor creates each
 * sub-config, and each sub-config's constructor turns all of its switches on, so a new instance
 * exports everything. CreateFromViewModel writes the electrode selection and format onto the view
 * model's existing config. The binned and instantaneous sub-configs answer per-parameter queries
 * through IsParameterEnabled.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using NorneMex;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSpikeAnalyzer
{
  public class SpikeAnalyzerAsciiExportConfig
  {
    /// <summary>
    /// The constructor leaves this null; it stays null until CreateFromViewModel assigns the view
    /// model's selection.
    /// </summary>
    public List<int> Electrodes { get; set; }
    public EnAsciiFormat AsciiFormat { get; set; }
    public InstantaneousExportConfig InstantaneousExportConfig { get; set; }
    public BinnedExportConfig BinnedExportConfig { get; set; }
    public HistogramExportConfig HistogramExportConfig { get; set; }
    public bool NumericalResults { get; set; }
    
    public const string InstantaneousFileSuffix = "Inst";
    public const string BinnedFileSuffix = "Bins";
    public const string HistogramFileSuffix = "Hist";
    public const string NumericalResultsFileSuffix = "Num";

    public SpikeAnalyzerAsciiExportConfig()
    {
      InstantaneousExportConfig = new InstantaneousExportConfig();
      BinnedExportConfig = new BinnedExportConfig();
      HistogramExportConfig = new HistogramExportConfig();
      // Like every sub-config switch, this defaults to true, so an untouched config requests all
      // output kinds.
      NumericalResults = true;
    }

    /// <summary>
    /// Changes and returns the view model's own ExportConfig instance rather than a new object.
    /// </summary>
    public static SpikeAnalyzerAsciiExportConfig CreateFromViewModel(SpikeAnalyzerAsciiExportDialogViewModel vm)
    {
      SpikeAnalyzerAsciiExportConfig exportConfig = vm.ExportConfig;
      // Each call replaces the previous selection on the shared instance rather than merging with
      // it.
      exportConfig.Electrodes = vm.GetSelectedElectrodes();
      exportConfig.AsciiFormat = vm.AsciiFormat;
      return exportConfig;
    }
  }

  public class HistogramExportConfig
  {
    public bool Enabled { get; set; }
    public bool Isi { get; set; }

    public HistogramExportConfig()
    {
      Enabled = true;
      Isi = true;
    }
  }

  public class BinnedExportConfig
  {
    private bool enabled;
    public bool Enabled
    {
      get => enabled;
      set => enabled = value;
    }

    public bool Number { get; set; }
    public bool Frequency { get; set; }

    public BinnedExportConfig()
    {
      Enabled = true;
      Number = true;
      Frequency = true;
    }

    public override string ToString()
    {
      return $"Enabled: {Enabled}, Number: {Number}, Freq: {Frequency}";
    }

    /// <summary>
    /// Parameters without their own switch returns true, so they are always exported.
    /// </summary>
    public bool IsParameterEnabled(EnSpikeAnalyzerBinParameter parameter)
    {
      // Enabled is not consulted here, so a caller must check it separately; for example, Number
      // returns true even while Enabled is false.
      switch (parameter)
      {
        case EnSpikeAnalyzerBinParameter.Number:
          return Number;
        case EnSpikeAnalyzerBinParameter.Frequency:
          return Frequency;
        default:
          return true;
      }
    }
  }

  public class InstantaneousExportConfig
  {
    private bool enabled;
    public bool Enabled {
      get => enabled;
      set => enabled = value;
    }

    public bool Isi { get; set; }
    public bool Frequency { get; set; }

    public InstantaneousExportConfig()
    {
      Enabled = true;
      Isi = true;
      Frequency = true;
    }

    public override string ToString()
    {
      return $"Enabled: {Enabled}, ISI: {Isi}, Freq: {Frequency}";
    }

    /// <summary>
    /// As with the binned config, parameters without a flag of their own count as enabled.
    /// </summary>
    public bool IsParameterEnabled(EnSpikeAnalyzerParameter parameter)
    {
      // Enabled is ignored here as well; Frequency returns the Frequency flag whether or not the
      // whole block is enabled.
      switch (parameter)
      {
        case EnSpikeAnalyzerParameter.Isi:
          return Isi;
        case EnSpikeAnalyzerParameter.Frequency:
          return Frequency;
        default:
          return true;
      }
    }
  }
}
