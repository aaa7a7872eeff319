/*
 * Carries a single export request from the sweep analyzer view model to handlers of
 * EvtExportResults: all channels or selected ones, plus the parameters to export.
 */
using System;
using System.Collections.Generic;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSweepAnalyzer
{
    public class SweepExportEventArgs
    {
        public bool All { get; private set; }
        /// <summary>
        /// Null for an all-channel export; otherwise, each tuple pairs a hardware ID with a channel
        /// name.
        /// </summary>
        public List<Tuple<int, string>> SelectedChannels { get; private set; }
        public List<EnSweepAnalyzerParameter> SelectedSweepAnalyzerParameters { get; private set; }

        public SweepExportEventArgs(bool all, List<Tuple<int, string>> selectedChannels, List<EnSweepAnalyzerParameter> selectedSweepAnalyzerParameters)
        {
            SelectedChannels = selectedChannels;
            SelectedSweepAnalyzerParameters = selectedSweepAnalyzerParameters;
            All = all;
        }
    }
}
