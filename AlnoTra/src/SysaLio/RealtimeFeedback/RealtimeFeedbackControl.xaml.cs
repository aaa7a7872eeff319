/*
 * Code-behind that routes this control's UI events to the RealtimeFeedbackViewModel found in
 * DataContext. On first load it subscribes to the view model's panel-button event and hooks mouse
 * press and release on the spinner parts of four DecimalUpDown fields. A press sets the view
 * model's MouseDown flag, and a release downloads the feedback parameters and then clears it.
 * Button clicks forward to view model methods, and the forwarding handlers do nothing when
 * DataContext is not that view model.
 */
namespace AlnoTra.SysaLio.RealtimeFeedback
{
    using BranelorUserControls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// Interaction logic for RealtimeFeedbackControl.xaml.
    /// </summary>
    public partial class RealtimeFeedbackControl : UserControl
    {
        /// <summary>
        /// Is the control loaded for the first time? Making sure this happens only once.
        /// </summary>
        private bool wasLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="RealtimeFeedbackControl"/> class.
        /// </summary>
        public RealtimeFeedbackControl()
        {
            this.InitializeComponent();
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the control re-enters the visual tree, so this flag
            // keeps subscriptions from being added twice and handlers from running twice per
            // event.
            if (!this.wasLoaded)
            {
                RealtimeFeedbackViewModel viewModel = this.DataContext as RealtimeFeedbackViewModel;
                if (viewModel != null)
                {
                    // DataContext is read only once here, so a view model assigned later never
                    // gets this subscription.
                    viewModel.FeedbackMultiwellButtonPanelViewModel.EvtPanelButtonClicked += this.OnPanelButtonClicked;
                }

                this.HookSpinnerEvents(this.NudAbsoluteRisingThreshold);
                this.HookSpinnerEvents(this.NudAbsoluteFallingThreshold);
                this.HookSpinnerEvents(this.NudRisingStdDev);
                this.HookSpinnerEvents(this.NudFallingStdDev);

                this.wasLoaded = true;
            }

            e.Handled = true;
        }

        private void HookSpinnerEvents(DecimalUpDown decimalUpDown)
        {
            // Forces the template to be built so PART_Spinner exists even if the field has not
            // rendered yet.
            decimalUpDown.ApplyTemplate();
            UIElement buttonSpinner = (ButtonSpinner)decimalUpDown.Template.FindName("PART_Spinner", decimalUpDown);
            // Preview events tunnel before the spinner handles the click, so the flag is set
            // before this press changes the value.
            buttonSpinner.PreviewMouseLeftButtonDown += this.PreviewValueChanged;
            buttonSpinner.PreviewMouseLeftButtonUp += this.PostValueChanged;
        }

        private void PreviewValueChanged(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            RealtimeFeedbackViewModel viewModel = this.DataContext as RealtimeFeedbackViewModel;
            if (viewModel != null)
            {
                viewModel.MouseDown = true;
            }
        }

        private void PostValueChanged(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            RealtimeFeedbackViewModel viewModel = this.DataContext as RealtimeFeedbackViewModel;
            if (viewModel != null)
            {
                // Parameters are sent while MouseDown is still true, and the flag is cleared only
                // afterwards.
                viewModel.DownloadRealtimeFeedbackParameters();
                viewModel.MouseDown = false;
            }
        }

        private void OnPanelButtonClicked(ButtonPanelItem obj)
        {
            (this.DataContext as RealtimeFeedbackViewModel)?.OnEvtPanelButtonClicked(obj);
        }

        private void OnApplyAbsoluteThresholdClick(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.DataContext as RealtimeFeedbackViewModel)?.ApplyAbsoluteThreshold();
            e.Handled = true;
        }

        private void OnRemeasureStatisticsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.DataContext as RealtimeFeedbackViewModel)?.RemeasureStatistics(false);
            e.Handled = true;
        }

        private void OnRemeasureAllStatisticsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.DataContext as RealtimeFeedbackViewModel)?.RemeasureStatistics(true);
            // Same as the single remeasure button, but passes true.
            e.Handled = true;
        }
    }
}
