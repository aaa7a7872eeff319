using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.InstrumentBase;
using Branelor.StimulationTool;
using Branelor.Usb;

namespace StimulationToolExample
{
    /// <summary>
    /// Creates the stimulation tool as the Stimulator instrument does for an MEA2100 with one
    /// 60-electrode MEA: its three default stimulators, the MEA's electrodes, and the preview of a
    /// defined stimulus through the device library. It shows the tool's electrode selection view
    /// and stimulus definition view in a form, where the instrument's WPF view would host them.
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
            config.SelectableStartModes.Remove(SettingsStimulator.enStartMode.DacqStart);
            var stimulationTool = new StimulationTool(config, null);

            // The default stimulators, for an acquisition at 20 kHz (a tick of 50 µs), and the
            // output range and resolution of the device.
            for (int id = 1; id <= 3; id++)
            {
                stimulationTool.SetStimulator(new SettingsStimulator(id)
                {
                    SerialNumber = "60MEA200/30iR",
                    MarkerPortID = -1,
                    OutputMode = enOutputMode.Voltage,
                    RetriggerAction = SettingsStimulator.enRetriggerAction.Restart,
                    StartMode = SettingsStimulator.enStartMode.DigitalInput,
                    StimulatorProtocol = enStimulatorProtocol.Step,
                    Tick = 20,
                    TriggerPortID = config.SelectableDigitalInputBits[0],
                    FeedbackPortID = config.SelectableFeedbackPortIDs[0],
                    DataAcquisitionTick = 50
                });
            }

            stimulationTool.SetArtefactSuppression(SettingsStimulator.enArtefactSuppression.Blanking);
            stimulationTool.SetOutputCapabilities(1500000, 50, 12000000, 571);

            // The electrodes of an 8 x 8 MEA without its corners, named by column and row.
            var electrodes = new List<InfoSite>();
            for (int column = 1; column <= 8; column++)
            {
                foreach (int row in Enumerable.Range(1, 8).Where(row => (column != 1 && column != 8) || (row != 1 && row != 8)))
                {
                    electrodes.Add(new InfoSite { ID = electrodes.Count, Name = $"{column}{row}", GridX = column, GridY = row });
                }
            }

            stimulationTool.SetLayout(electrodes, "60MEA200/30iR", "60MEA200/30iR", null, 0);

            // The device library unrolls each defined stimulus for the preview.
            stimulationTool.EvtStimulus += e =>
            {
                var unrolled = new CStimulusFunctionNet().PrepareData(e.StimulusID,
                    e.StgSignals.Stimulus.Select(p => p.Value).ToArray(),
                    e.StgSignals.Stimulus.Select(p => (ulong)p.Time).ToArray(), STG_DestinationEnumNet.CSTG2XX_DD_VOLTAGE);
                stimulationTool.SetUnrolledStimulus(e.StimulusID,
                    unrolled.UnrolledAmplitude.Zip(unrolled.UnrolledDuration, (value, time) => new DataPoint((long)time, value)).ToList());
            };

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
