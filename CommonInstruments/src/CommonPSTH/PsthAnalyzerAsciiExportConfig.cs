/*
 * Holds what a PSTH ASCII export should contain: the chosen electrodes, the ASCII format and
 * per-parameter flags. The dialog view model's parameter properties read and write the nested
 * ParameterExportConfig directly, so those flags are already set when CreateFromViewModel adds the
 * electrodes and format. The export side can then ask IsParameterEnabled for each parameter.
 */
using System.Collections.Generic;
using GalteLio.Parameter;

namespace CommonInstruments.CommonPSTH
{
    public class PsthAnalyzerAsciiExportConfig
    {
        public const string ParameterFileSuffix = "Param";

        public List<int> Electrodes { get; set; }

        public EnAsciiFormat AsciiFormat { get; set; }

        public ParameterExportConfig ParameterExportConfig { get; set; }

        public PsthAnalyzerAsciiExportConfig()
        {
            // The nested parameter config is created here so the dialog's parameter properties
            // never meet a null object.
            ParameterExportConfig = new ParameterExportConfig();
        }

        /// <summary>
        /// Writes the selection into the view model's own config object and returns that same
        /// instance, not a copy.
        /// </summary>
        public static PsthAnalyzerAsciiExportConfig CreateFromViewModel(PsthAnalyzerAsciiExportDialogViewModel vm)
        {
            var export = vm.ExportConfig;
            // The list holds the selected electrode IDs in ascending order and replaces any
            // earlier list.
            export.Electrodes = vm.GetSelectedElectrodes();
            export.AsciiFormat = vm.AsciiFormat;

            return export;
        }
    }

    public class ParameterExportConfig
    {
        private bool enabled;

        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public bool MeanSpikeFrequency { get; set; }
        public bool NumberOfSpikes { get; set; }
        public bool RelativeTimeOfFirstSpike { get; set; }

        public ParameterExportConfig()
        {
            // Every flag starts on, so a fresh config exports all parameters until the user clears
            // one.
            Enabled = true;
            MeanSpikeFrequency = true;
            NumberOfSpikes = true;
            RelativeTimeOfFirstSpike = true;
        }

        public override string ToString()
        {
            return $"Enabled: {Enabled}, MeanSpikeFrequency: {MeanSpikeFrequency}, NumberOfSpikes: {NumberOfSpikes}, RelativeTimeOfFirstSpike: {RelativeTimeOfFirstSpike}";
        }

        /// <summary>
        /// Parameters without their own flag are always exported; the Enabled flag is not checked
        /// here.
        /// </summary>
        public bool IsParameterEnabled(EnPsthAnalyzerParameter parameter)
        {
            switch (parameter)
            {
                case EnPsthAnalyzerParameter.MeanSpikeFrequency:
                    return MeanSpikeFrequency;
                case EnPsthAnalyzerParameter.NumberOfSpikes:
                    return NumberOfSpikes;
                case EnPsthAnalyzerParameter.RelativeTimestampOfFirstSpike:
                    return RelativeTimeOfFirstSpike;
                default:
                    return true;
            }
        }
    }
}
