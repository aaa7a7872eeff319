/*
 * Spike analyzer extension that builds on a shared base class and adds its own user interface. The
 * constructor turns on tracking in two of the view model's display view models, and LoadUI creates
 * the control, binding it to the whole view model and each of its three displays to its own
 * sub-view-model.
 */
using System.Windows;
using CommonInstruments.CommonSpikeAnalyzer;
using NorneMex.Core.ExtensionDefinitions;
using LorreNia.DalbeTix;
using System.ComponentModel;
using System;

/// <summary>
/// Registration metadata giving the extension its unique name and display name, placing it in the
/// Neuro palette category and allowing multiple instances.
/// </summary>
[BranelorExtensionMetadata(
    UniqueName = "SpikeAnalyzer",
    Description = "Analyzes spikes",
    DisplayName = "Spike Analyzer",
    DeviceCategory = "None",
    PaletteCategory = "Neuro",
    Guid = "F5780448-72FC-4BCE-9126-E11B55B7C304",
    OperationMode = "Experimenter",
    VersionMajor = 1,
    VersionMinor = 0,
    VersionPatchLevel = 0,
    VersionBuild = "0",
    ReleaseTag = "Public",
    StatusTag = "Standard",
    Cardinality = "Multiple",
    BundleName = "LorreNia",
    Author = "Example Instruments Ltd",
    Copyright = "(c) 2023 Example Instruments Ltd. All rights reserved.",
    Url = "http://www.instruments.example",
    IconImagePath = "Resources/DalbeTixIcon.png"
    )]
class SpikeAnalyzerExtension : SpikeAnalyzerBase
{
    public SpikeAnalyzerExtension()
    {
        spikeAnalyzerViewModel.SpikeAnalyzerDisplayViewModel.EnableTracking = true;
        spikeAnalyzerViewModel.SpikeAnalyzerBinDisplayViewModel.EnableTracking = true;
    }


    protected override System.Windows.FrameworkElement LoadUI()
    {
        SpikeAnalyzerUI userControl = new SpikeAnalyzerUI
        {
            DataContext = this.spikeAnalyzerViewModel
        };

        // Each display gets its own DataContext; without these lines it would inherit the
        // control's, the whole view model.
        userControl.SpikeAnalyzerOfflineDisplay.DataContext = this.spikeAnalyzerViewModel.SpikeAnalyzerDisplayViewModel;
        userControl.SpikeAnalyzerOfflineBinDisplay.DataContext = this.spikeAnalyzerViewModel.SpikeAnalyzerBinDisplayViewModel;
        userControl.SpikeAnalyzerOfflineHistoDisplay.DataContext = this.spikeAnalyzerViewModel.SpikeAnalyzerHistoDisplayViewModel;
        
        return userControl;
    }
}
