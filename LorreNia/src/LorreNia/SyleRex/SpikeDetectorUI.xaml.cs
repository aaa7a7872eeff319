/*
 * Forwards button clicks in the spike detector panel to the view model bound as the control's
 * DataContext. Each handler does nothing unless that DataContext is a SpikeDetectorPanelViewModel,
 * so clicks are ignored while it is unset or of another type.
 */
namespace LorreNia.SyleRex
{
    using System.Windows;
    using System.Windows.Controls;
    using CommonInstruments.CommonSpikeDetector;
    using BranelorUserControls;

    /// <summary>
    /// Interaction logic for SpikeDetectorUI.xaml
    /// </summary>
    public partial class SpikeDetectorUI : UserControl
    {
        #region  Constructor

        public SpikeDetectorUI()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Button Events

        /// <summary>
        /// The rising handler passes true to RemeasureStatistics and the falling handler passes
        /// false; both mark the click handled.
        /// </summary>
        private void BtRecalculateRisingOnClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SpikeDetectorPanelViewModel)
            {
                ((SpikeDetectorPanelViewModel)this.DataContext).RemeasureStatistics(true);
                e.Handled = true;
            }
        }

        private void BtRecalculateFallingOnClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SpikeDetectorPanelViewModel)
            {
                ((SpikeDetectorPanelViewModel)this.DataContext).RemeasureStatistics(false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one leaves the routed event unhandled, so it keeps
        /// routing to parent elements.
        /// </summary>
        private void BtApplyToAllClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SpikeDetectorPanelViewModel)
            {
                ((SpikeDetectorPanelViewModel)this.DataContext).ApplySelectedDetectorToAllArrays();
            }
        }

        private void CalculateThresholded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SpikeDetectorPanelViewModel)
            {
                ((SpikeDetectorPanelViewModel)this.DataContext).ApplyAbsoluteThresholds();
                e.Handled = true;
            }
        }

        #endregion
    }
}
