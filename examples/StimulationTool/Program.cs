using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Branelor.StimulationTool;

namespace StimulationToolExample
{
    /// <summary>
    /// Creates the stimulation tool as the Stimulator instrument does and shows its electrode
    /// selection view and stimulus definition view in a form, where the instrument's WPF view
    /// would host them.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // The configuration the Stimulator instrument gives the tool for an MEA2100 device.
            var config = new ConfigStimulationTool
            {
                ShowMarkerPort = false,
                ShowDlgStimulusDefinitionStartStimulusMode = true,
                ShowSelectionViewButtonArtefactSuppression = false,
                ShowSelectionViewButtonDisplayActivityMap = false,
                ShowSelectionViewButtonDefineStimulus = false,
                ShowSelectionViewButtonSettings = true,
                ElectrodeAutoSize = false,
                ElectrodeSize = 28,
                ColorPanel = Color.White,
                ColorToolBar = Color.LightGray,
                ColorDisplayBackground = Color.Black,
                ColorDisplayForeground = Color.White,
                ShowDisplayGrid = false,
                DockPositionElectrodeSelectionViewToolBar = ConfigStimulationTool.EnDockPosition.Left,
                DockPositionStimulusDefinitionViewToolBar = ConfigStimulationTool.EnDockPosition.Right,
                UseIndividualStimulusColorsInDefinitionViewDisplays = true,
                DigitalInputLabel = "Digital In",
                DigitalOutputLabel = "Digital Out",
                FeedbackLabel = "Feedback",
                DownloadAndStart = true,
                ToggleElectrodeSelection = true,
                SelectableDigitalInputBits = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 },
                SelectableMarkerPortIDs = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 },
                SelectableFeedbackPortIDs = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7 },
                LineWidthPrimitive = 2,
                LineWidthSeriesStimulus = 2,
                LineWidthSeriesMarker = 3,
                LineWidthSeriesOverlay = 2,
                ExternalStimulationPanelVisible = false,
                MeaLayoutTitlePanelVisible = true,
                LabelsOnElectrodeVisible = true,
                ElectrodeLabelFontSize = 8
            };
            config.SetElectrodeStyleCircles();
            var stimulationTool = new StimulationTool(config, null);

            // Hosted as StimulatorUI hosts them: no auto scaling, the definition view keeps its
            // own size.
            var form = new Form { Text = "Stimulation Tool", ClientSize = new Size(1150, 420) };
            stimulationTool.SelectionView.AutoScaleMode = AutoScaleMode.None;
            stimulationTool.SelectionView.Dock = DockStyle.Left;
            stimulationTool.SelectionView.Width = 350;
            stimulationTool.StimulusDefinitionView.AutoScaleMode = AutoScaleMode.None;
            stimulationTool.StimulusDefinitionView.Dock = DockStyle.Fill;
            form.Controls.Add(stimulationTool.StimulusDefinitionView);
            form.Controls.Add(stimulationTool.SelectionView);
            Application.Run(form);
        }
    }
}
