using System.Windows.Controls;

namespace BranelorDisplayControls.SweepsDisplay
{
    /// <summary>
    /// The display of the sweeps around the triggers (SweepsDisplayViewModel). A renderer: a plain
    /// control with the controls its owner shows or hides, keeping the view model it is given as
    /// DataContext.
    /// </summary>
    public class SweepsDisplay : UserControl
    {
        public SweepsDisplay()
        {
            var panel = new StackPanel();
            panel.Children.Add(OverlayComboBox);
            panel.Children.Add(CheckBoxShowAverage);
            panel.Children.Add(ButtonExport);
            panel.Children.Add(CheckBoxOverviewShowMeanPlusMinusStdDev);
            panel.Children.Add(CheckBoxZoomShowMeanPlusMinusStdDev);
            Content = panel;
        }

        public ComboBox OverlayComboBox { get; } = new ComboBox();

        public CheckBox CheckBoxShowAverage { get; } = new CheckBox();

        public Button ButtonExport { get; } = new Button();

        public CheckBox CheckBoxOverviewShowMeanPlusMinusStdDev { get; } = new CheckBox();

        public CheckBox CheckBoxZoomShowMeanPlusMinusStdDev { get; } = new CheckBox();
    }
}
