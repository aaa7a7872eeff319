/*
 * Hosts the stimulation tool's three Windows Forms views (electrode selection, stimulus definition
 * and stimulus overlay) inside this WPF control. The views are attached when the control loads,
 * not in the constructor, and each one's docking and auto-scaling are set before it is hosted.
 */
using Branelor.StimulationTool;
using Branelor.Tools;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AlnoTra.PellaRa
{
	/// <summary>
	/// Interaction logic for StimulatorUI.xaml
	/// </summary>
	public partial class StimulatorUI : System.Windows.Controls.UserControl
	{
		StimulationTool StimulationToolInstance { get; set; }

		public StimulatorUI(StimulationTool stimulationTool)
		{
			StimulationToolInstance = stimulationTool;
			this.InitializeComponent();
			labelDefineStimulus.Content = "No stimulus selected.";
		}

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
				StimulationToolInstance.SelectionView.AutoScaleMode = AutoScaleMode.None;
				hostStimulationToolElectrodeView.Child = StimulationToolInstance.SelectionView;    //Electrode View

				// The definition view's font is captured before hosting and assigned back
				// afterwards, so it keeps the font it had before hosting.
				var old = StimulationToolInstance.StimulusDefinitionView.Font;
				StimulationToolInstance.StimulusDefinitionView.Dock = DockStyle.None;
				StimulationToolInstance.StimulusDefinitionView.AutoScaleMode = AutoScaleMode.None;
				hostStimulationToolDefinitionView.Child = StimulationToolInstance.StimulusDefinitionView;                             //Definition View
				StimulationToolInstance.StimulusDefinitionView.Font = old;
				
				// Unlike the other two views, the overlay fills its host and scales with DPI.
				StimulationToolInstance.StimulusOverlayView.Dock = DockStyle.Fill;
				StimulationToolInstance.StimulusOverlayView.AutoScaleMode = AutoScaleMode.Dpi;
			
				hostStimulationToolOverlay.Child = StimulationToolInstance.StimulusOverlayView;						//Stimulus Drawing View
		}
	}
}
