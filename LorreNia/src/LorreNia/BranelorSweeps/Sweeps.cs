/*
 * Builds the Sweeps plugin's WPF view and keeps it fed with data. LoadUI creates a SweepsUI whose
 * root and two display panels bind to the shared sweepsViewModel and its two child view models. It
 * then shows or hides each panel's controls so that the panels differ. PlotData passes each
 * incoming segment, and any average, to those child view models through UIAction. ThemeChanged
 * records the new theme and forwards it to the view model.
 */
using System;
using System.Linq;
using System.Windows;
using NorneMex.Core.ExtensionDefinitions;
using System.ComponentModel;
using YAXLib;
using Branelor.DataStream;
using BranelorDisplayControls;
using System.Windows.Controls;
using Microsoft.Win32;
using BranelorDisplayControls.SweepsDisplay;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using WelraTra.Helper;
using CommonInstruments.CommonSweeps;

namespace LorreNia.BranelorSweeps
{
    [BranelorExtensionMetadata(
        UniqueName = "Sweeps",
        Description = "Generate sweeps from raw data input",
        DisplayName = "Sweeps",
        DeviceCategory = "None",
        PaletteCategory = "General",
        Guid = "F6DA7CD9-0D7F-475E-9862-4E2ED707DC3C",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "LorreNia",
        Author = "Northwind Instruments",
        Copyright = "(c) 2014 - 2023 Northwind Instruments. All rights reserved.",
        Url = "http://www.northwind-instruments.example",
        IconImagePath = "Resources/SweepsIcon.png"
        )]
    public class Sweeps
        : SweepsBase
    {
        /// <summary>
        /// Load the UI of the Sweeps plugin.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            // The root binds to the plugin's view model, and each display panel is rebound below
            // to its own child view model, so the panels' bindings resolve against separate data.
            var sweepsUI = new SweepsUI
            {
                DataContext = sweepsViewModel
            };

            sweepsUI.SweepsDisplay.DataContext = sweepsViewModel.SweepsDisplayViewModel;
            sweepsUI.AverageDisplay.DataContext = sweepsViewModel.AverageDisplayViewModel;

            // The sweeps panel keeps the overlay selector but hides export and the mean plus or
            // minus standard deviation options.
            sweepsUI.SweepsDisplay.OverlayComboBox.Visibility = Visibility.Visible;
            sweepsUI.SweepsDisplay.CheckBoxShowAverage.Visibility = Visibility.Collapsed;
            sweepsUI.SweepsDisplay.ButtonExport.Visibility = Visibility.Collapsed;
            sweepsUI.SweepsDisplay.CheckBoxOverviewShowMeanPlusMinusStdDev.Visibility = Visibility.Collapsed;
            sweepsUI.SweepsDisplay.CheckBoxZoomShowMeanPlusMinusStdDev.Visibility = Visibility.Collapsed;

            // The average panel is the reverse: no overlay selector, but export and the standard
            // deviation options are shown.
            sweepsUI.AverageDisplay.OverlayComboBox.Visibility = Visibility.Collapsed;
            sweepsUI.AverageDisplay.CheckBoxShowAverage.Visibility = Visibility.Collapsed;
            sweepsUI.AverageDisplay.ButtonExport.Visibility = Visibility.Visible;
            sweepsUI.AverageDisplay.CheckBoxOverviewShowMeanPlusMinusStdDev.Visibility = Visibility.Visible;
            sweepsUI.AverageDisplay.CheckBoxZoomShowMeanPlusMinusStdDev.Visibility = Visibility.Visible;

            GuiTheme = GlobalEnvironment.Theme;

            // Passing the current theme as both old and new applies it to the freshly built view.
            sweepsViewModel.ThemeChanged(GlobalEnvironment.Theme, GlobalEnvironment.Theme);

            return sweepsUI;
        }

        /// <summary>
        /// Receives a segment and draws it on the sweeps and average plots
        /// </summary>
        protected override void PlotData(int hwid, DataSegment<int> dataSegment, DataAverage<int> dataAverage)
        {
            // When the instrument window is closed, incoming data is dropped and nothing is queued
            // for display.
            if (!Settings.IsInstrumentWindowOpen)
                return;
            // The view-model updates run inside the delegate handed to UIAction.BeginInvoke, not
            // directly on the calling thread.
            UIAction.BeginInvoke(delegate
            {
                SweepsDisplayViewModel sdvm = sweepsViewModel.SweepsDisplayViewModel;
                sdvm.AddSegmentData(hwid, dataSegment);

                // A null average leaves the average panel showing its previous data; only the
                // sweeps panel is updated.
                if (dataAverage != null)
                {
                    sweepsViewModel.AverageDisplayViewModel.AddAverageData(hwid, dataAverage);
                }
            });
        }

        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            // GuiTheme is updated before forwarding, so both hold the same theme.
            GuiTheme = newTheme;
            sweepsViewModel.ThemeChanged(oldTheme, newTheme);
        }
    }
}

namespace LorreNia.BranelorSweeps
{
    /// <summary>
    /// Interaction logic for SweepsUI.xaml
    /// </summary>
    public partial class SweepsUI : UserControl
    {
        public SweepsUI()
        {
            // Creates the named SweepsDisplay and AverageDisplay elements that LoadUI configures.
            InitializeComponent();
        }
    }
}
