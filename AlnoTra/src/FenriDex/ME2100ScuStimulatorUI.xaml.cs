/*
 * Shows the selection, stimulus definition and overlay views of a StimulationTool inside this
 * control's hosts. The constructor only stores the tool, and the views are attached later in
 * GetReadyToDisplay.
 */
using Branelor.StimulationTool;
using AlnoTra.Common2100Stimulator;
using System.Windows;
using System.Windows.Controls;
using W = System.Windows.Forms;

namespace AlnoTra.FenriDex
{
    /// <inheritdoc cref="UserControl" />
    public partial class ME2100ScuStimulatorUI : UserControl
    {
        #region Private-Methods
        private StimulationTool m_stimTool;

        public ME2100ScuStimulatorUI(StimulationTool stimTool)
        {
            m_stimTool = stimTool;
            InitializeComponent();
            labelDefineStimulus.Content = "No stimulus selected.";
        }

        /// <summary>
        /// The definition view's font is saved before the view is re-parented into its host and
        /// restored afterwards, so the host does not change it. The overlay view fills its host and
        /// scales by DPI, while the other two views use no auto-scaling.
        /// </summary>
        private void GetReadyToDisplay(object sender, RoutedEventArgs e)
        {
            m_stimTool.SelectionView.AutoScaleMode = W.AutoScaleMode.None;
            HostStimulationToolElectrodeView.Child = m_stimTool.SelectionView;
            var originalFont = m_stimTool.StimulusDefinitionView.Font;
            m_stimTool.StimulusDefinitionView.Dock = W.DockStyle.None;
            m_stimTool.StimulusDefinitionView.AutoScaleMode = W.AutoScaleMode.None;
            HostStimulationToolDefinitionView.Child = m_stimTool.StimulusDefinitionView;
            m_stimTool.StimulusDefinitionView.Font = originalFont;

            m_stimTool.StimulusOverlayView.Dock = W.DockStyle.Fill;
            m_stimTool.StimulusOverlayView.AutoScaleMode = W.AutoScaleMode.Dpi;
            HostStimulationToolOverlay.Child = m_stimTool.StimulusOverlayView;
        }
        #endregion Private-Methods
    }
}
