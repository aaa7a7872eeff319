using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Branelor.FormsTools;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// How the host sets up the stimulation tool: stimulator count and layout, what the views
    /// show, their colors and line widths, and the ports and start modes to offer.
    /// </summary>
    public class ConfigStimulationTool
    {
        public enum EnDockPosition
        {
            Top,
            Bottom,
            Left,
            Right,
            TopLeft,
            TopRight
        }

        public int NumberOfStimulators { get; set; } = 3;
        public int NumberOfStimulatorGroups { get; set; } = 1;
        public int NumberOfStimulatorsPerHeadstage { get; set; } = 3;
        public int NumberOfStimulatorButtonsPerHeadstage { get; set; } = 3;
        public int OffsetOfFirstStimulus { get; set; }
        public bool HasNoElectrodeLayoutGrid { get; set; }
        public int MaxNumberOfListModePatterns { get; set; }
        public ScuInfo ScuInfo { get; set; } = new ScuInfo();

        public List<enPrimitiveType> SupportedPrimitives { get; set; } = new List<enPrimitiveType>
        {
            enPrimitiveType.BiPhasicPulse,
            enPrimitiveType.PositivePulse,
            enPrimitiveType.BiPhasicRamp,
            enPrimitiveType.Sinus,
            enPrimitiveType.Constant,
            enPrimitiveType.Arbitrary,
            enPrimitiveType.Loop
        };

        public List<SettingsStimulator.enStartMode> SelectableStartModes { get; set; } =
            Enum.GetValues(typeof(SettingsStimulator.enStartMode)).Cast<SettingsStimulator.enStartMode>().ToList();
        public List<int> SelectableMarkerPortIDs { get; set; } = new List<int>();
        public List<int> SelectableDigitalInputBits { get; set; } = new List<int>();
        public List<int> SelectableFeedbackPortIDs { get; set; } = new List<int>();

        public enOutputRestriciton OutputRestriction { get; set; } = enOutputRestriciton.None;
        public enStimulatorProtocol StimulatorProtocol { get; set; } = enStimulatorProtocol.Step;
        public bool SingleElectrodeSelection { get; set; }
        public bool ToggleElectrodeSelection { get; set; }
        public bool DownloadAndStart { get; set; }
        public string PathToStimulusPatternFiles { get; set; } = string.Empty;

        public bool ShowMarkerPort { get; set; } = true;
        public bool ShowDlgStimulusDefinitionStartStimulusMode { get; set; } = true;
        public bool ShowSelectionViewButtonArtefactSuppression { get; set; } = true;
        public bool ShowSelectionViewButtonDisplayActivityMap { get; set; } = true;
        public bool ShowSelectionViewButtonDefineStimulus { get; set; } = true;
        public bool ShowSelectionViewButtonSettings { get; set; } = true;
        public bool ExternalStimulationPanelVisible { get; set; } = true;
        public bool MeaLayoutTitlePanelVisible { get; set; } = true;

        public bool ElectrodeAutoSize { get; set; } = true;
        public int ElectrodeSize { get; set; } = 6;
        public SelectionGrid.enStyle ElectrodeStyle { get; set; } = SelectionGrid.enStyle.GridLines;

        public bool LabelsOnElectrodeVisible { get; set; }
        public int ElectrodeLabelFontSize { get; set; } = 8;

        public Color ColorPanel { get; set; } = SystemColors.Control;
        public Color ColorToolBar { get; set; } = SystemColors.Control;
        public Color ColorDisplayBackground { get; set; } = Color.White;
        public Color ColorDisplayForeground { get; set; } = Color.Black;
        public bool ShowDisplayGrid { get; set; } = true;
        public bool UseIndividualStimulusColorsInDefinitionViewDisplays { get; set; }
        public EnDockPosition DockPositionElectrodeSelectionViewToolBar { get; set; } = EnDockPosition.Top;
        public EnDockPosition DockPositionStimulusDefinitionViewToolBar { get; set; } = EnDockPosition.Top;

        public int LineWidthPrimitive { get; set; } = 1;
        public int LineWidthSeriesStimulus { get; set; } = 1;
        public int LineWidthSeriesMarker { get; set; } = 3;
        public int LineWidthSeriesOverlay { get; set; } = 1;

        public string DigitalInputLabel { get; set; } = "DigIn";
        public string DigitalOutputLabel { get; set; } = "DigOut";
        public string FeedbackLabel { get; set; } = "Feedback";

        public void SetElectrodeStyleCircles()
        {
            ElectrodeStyle = SelectionGrid.enStyle.Circles;
        }
    }
}
