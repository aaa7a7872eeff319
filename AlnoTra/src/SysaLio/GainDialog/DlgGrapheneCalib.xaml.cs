/*
 * Shows the calibration values in a dialog whose view model the caller supplies. Both value boxes
 * use the current culture for number formatting. The change handlers copy each new box value into
 * the view model, so the view model holds what the user last entered.
 */
using System.Globalization;
using System.Windows;

namespace AlnoTra.SysaLio.GainDialog
{
    /// <summary>
    /// Interaction logic for DlgGrapheneCalib.xaml
    /// DlgGrapheneCalib shows calibrated Vg and Vds values
    /// </summary>
    public partial class DlgGrapheneCalib : Window
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DlgGrapheneCalib"/> class.
        /// </summary>
        public DlgGrapheneCalib(DlgGrapheneCalibViewModel dlgGrapheneCalibViewModel)
        {
            // InitializeComponent must run before the next lines, because it creates the named
            // VgTextBox and VdTextBox elements.
            InitializeComponent();
            DataContext = dlgGrapheneCalibViewModel;
            // Numbers are formatted and parsed with the user's regional settings, for example the
            // decimal separator.
            VgTextBox.Culture = CultureInfo.CurrentCulture;
            VdTextBox.Culture = CultureInfo.CurrentCulture;
        }
        #endregion Constructors
        #region Methods

        private void OnPropertyChanged_Vgs(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DlgGrapheneCalibViewModel viewModel = DataContext as DlgGrapheneCalibViewModel;

            if (viewModel != null)
            {
                // The new value arrives as a boxed long, so it is unboxed to long first and then
                // narrowed to int; unboxing it directly to int would throw InvalidCastException.
                viewModel.Vgs = (int)(long)e.NewValue;
            }
        }

        private void OnPropertyChanged_Vds(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DlgGrapheneCalibViewModel viewModel = DataContext as DlgGrapheneCalibViewModel;

            if (viewModel != null)
            {
                viewModel.Vds = (int)(long)e.NewValue;
            }
        }
        #endregion
    }
}
