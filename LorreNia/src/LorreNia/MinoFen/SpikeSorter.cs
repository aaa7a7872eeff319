/*
 * Provides the spike sorting instrument. The metadata attribute supplies its names, palette
 * category, version and icon path. All behaviour comes from SpikeSorterBase except LoadUI, which
 * builds a SpikeSorterUI bound to the inherited spikeSorterViewModel.
 */
using System;
using System.Windows;
using CommonInstruments.CommonSpikeSorter;
using NorneMex.Core.ExtensionDefinitions;

namespace LorreNia.MinoFen
{
    [BranelorExtensionMetadata(
        UniqueName = "SpikeSorter",
        Description = "Online spike sorting instrument",
        DisplayName = "Spike Sorter",
        DeviceCategory = "None",
        PaletteCategory = "Neuro",
        Guid = "25F632C3-D50D-4636-9A6B-21AE83C693DA",
        OperationMode = "Experimenter",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "LorreNia",
        Author = "Sample Devices Ltd",
        Copyright = "(c) 2018 - 2023 Sample Devices Ltd. All rights reserved.",
        Url = "http://www.sampledevices.example",
        IconImagePath = "Resources/MinoFenIcon.png")]
    public class SpikeSorter : SpikeSorterBase
    {
        protected override FrameworkElement LoadUI()
        {
            var spikeSorterUI = new SpikeSorterUI
            {
                DataContext = spikeSorterViewModel
            };
            // The embedded display gets its own sub-view-model as DataContext instead of
            // inheriting the root one, so its bindings resolve against
            // spikeSorterDisplayViewModel.
            spikeSorterUI.SpikeSorterDisplay.DataContext = spikeSorterViewModel.spikeSorterDisplayViewModel;
            return spikeSorterUI;
        }
    }
}
