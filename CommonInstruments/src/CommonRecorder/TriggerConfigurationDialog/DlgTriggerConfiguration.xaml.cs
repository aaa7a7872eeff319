/*
 * Code-behind for the trigger configuration dialog. The OK button asks the view model to validate
 * and closes only on success; otherwise it shows the error message. Each spinner handler uses
 * DoSpin to step the number in its text box by one and clamp it. The result goes back to both the
 * text box and the view model. The ranges are hours 0–96, minutes and seconds 0–59, and sweep
 * milliseconds 1–100.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace CommonInstruments.CommonRecorder.TriggerConfigurationDialog
{
    /// <summary>
    /// Interaction logic for DlgTriggerConfiguration.xaml
    /// </summary>
    public partial class DlgTriggerConfiguration : Window
    {
        public DlgTriggerConfiguration()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // DataContext must be a DlgTriggerConfigurationViewModel; otherwise the cast throws.
            var result = ((DlgTriggerConfigurationViewModel)DataContext).HandleOkButtonClicked();
            if(result.IsOK())
            {
                // close dialog
                DialogResult = true;
            }
            else
            {
                // stay on dialog and display message box
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
            }

        }

        private void spinnerDurationHours_Spin(object sender, SpinEventArgs e)
        {
            var vm = (DlgTriggerConfigurationViewModel)DataContext;
            // Hours are clamped to 0–96, unlike the 0–59 used for minutes and seconds.
            var newValue = DoSpin(sender, e, 0, 96);
            vm.DurationHours = newValue;
        }

        /// <summary>
        /// The spinner's Content must be a TextBox. Unparsable text starts from min and is then
        /// stepped: "abc" increased with min 0 gives 1. "59" increased with max 59 becomes 60 and
        /// is clamped back to 59.
        /// </summary>
        private static int DoSpin(object sender, SpinEventArgs e, int min, int max)
        {
            var textBox = (TextBox)((ButtonSpinner)sender).Content;
            if (!int.TryParse(textBox.Text, out var value))
            {
                value = min;
            }
            if (e.Direction == SpinDirection.Increase)
            {
                value++;
            }
            else
            {
                value--;
            }

            if (value < min)
            {
                value = min;
            }
            else if (value > max)
            {
                value = max;
            }
            // Writing the clamped value back keeps the text box in step with the value given to
            // the view model.
            textBox.Text = value.ToString();
            return value;
        }

        private void spinnerDurationMinutes_Spin(object sender, SpinEventArgs e)
        {
            var vm = (DlgTriggerConfigurationViewModel)DataContext;
            var newValue = DoSpin(sender, e, 0, 59);
            vm.DurationMinutes = newValue;
        }

        private void spinnerDurationSeconds_Spin(object sender, SpinEventArgs e)
        {
            var vm = (DlgTriggerConfigurationViewModel)DataContext;
            var newValue = DoSpin(sender, e, 0, 59);
            vm.DurationSeconds = newValue;
        }

        private void spinnerSweep_Spin(object sender, SpinEventArgs e)
        {
            var vm = (DlgTriggerConfigurationViewModel)DataContext;
            // The lower bound is 1, so the sweep can never be spun to zero.
            var newValue = DoSpin(sender, e, 1, 100);
            vm.SweepMilliseconds = newValue;
        }
    }
}
