using Xceed.Wpf.Toolkit;

namespace ExampleUserControls.DataAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for DataAnalyzerDisplay.xaml
    /// </summary>
    public partial class DataAnalyzerDisplay
    {
        public DataAnalyzerDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the button click on the upper spinner of the lower overview voltage spinner control
        /// </summary>
        /// <param name="sender">Sender who has triggered the click</param>
        /// <param name="e">Spin information</param>
        private void ButtonSpinnerSpinOverviewLowerVoltage(object sender, SpinEventArgs e)
        {
            // The DataContext must be a DataAnalyzerDisplayViewModel. With any other context, the
            // cast yields null and the call below throws NullReferenceException.
            DataAnalyzerDisplayViewModel viewModel = this.DataContext as DataAnalyzerDisplayViewModel;
            // The spin direction maps directly to the resolution method: Increase steps up and any
            // other direction steps down.
            if (e.Direction == SpinDirection.Increase)
            {
                viewModel.IncreaseLowerOverviewVoltageResolution();
            }
            else
            {
                viewModel.DecreaseLowerOverviewVoltageResolution();
            }
        }

        /// <summary>
        /// Handles the button click on the upper spinner of the upper overview voltage spinner control
        /// </summary>
        /// <param name="sender">Sender who has triggered the click</param>
        /// <param name="e">Spin information</param>
        private void ButtonSpinnerSpinOverviewUpperVoltage(object sender, SpinEventArgs e)
        {
            // Same DataContext requirement as the lower overview handler.
            DataAnalyzerDisplayViewModel viewModel = this.DataContext as DataAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                viewModel.IncreaseUpperOverviewVoltageResolution();
            }
            else
            {
                viewModel.DecreaseUpperOverviewVoltageResolution();
            }
        }

        /// <summary>
        /// Handles the button click on the upper spinner of the Lower zoom voltage spinner control
        /// </summary>
        /// <param name="sender">Sender who has triggered the click</param>
        /// <param name="e">Spin information</param>
        private void ButtonSpinnerSpinZoomLowerVoltage(object sender, SpinEventArgs e)
        {
            // Zoom handlers change only the zoom ranges, so the overview chart is left unchanged.
            DataAnalyzerDisplayViewModel viewModel = this.DataContext as DataAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                viewModel.IncreaseLowerZoomVoltageResolution();
            }
            else
            {
                viewModel.DecreaseLowerZoomVoltageResolution();
            }
        }

        /// <summary>
        /// Handles the button click on the upper spinner of the upper zoom voltage spinner control
        /// </summary>
        /// <param name="sender">Sender who has triggered the click</param>
        /// <param name="e">Spin information</param>
        private void ButtonSpinnerSpinZoomUpperVoltage(object sender, SpinEventArgs e)
        {
            // Same DataContext requirement; the upper and lower zoom bounds step independently.
            DataAnalyzerDisplayViewModel viewModel = this.DataContext as DataAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                viewModel.IncreaseUpperZoomVoltageResolution();
            }
            else
            {
                viewModel.DecreaseUpperZoomVoltageResolution();
            }
        }
    }
}
