/*
 * Lets the user choose a display grid of rows and columns with two spinners, and accepts it only
 * after the view model validates it. Each spin changes the view model directly, within fixed
 * limits. The accept button closes the dialog with a true result only when validation passes;
 * otherwise a message box shows the reason and the dialog stays open.
 */
using System.Windows;

namespace AlnoTra.SysaLio.DisplayLayout
{
    public partial class DlgDisplayLayout : Window
    {
        /// <summary>
        /// Upper limits for the spinners; the handlers below apply a lower limit of 1.
        /// </summary>
        private const int MaxRows = 50;
        private const int MaxColumns = 50;

        private DlgDisplayLayoutViewModel ViewModel
        {
            // This is an explicit cast, so DataContext must hold a DlgDisplayLayoutViewModel
            // before any spin or click handler runs.
            get { return (DlgDisplayLayoutViewModel) DataContext; }
        }
        #region Constructor

        public DlgDisplayLayout()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region ButtonSpinner

        private void ButtonSpinnerRows_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            switch (e.Direction)
            {
                case Xceed.Wpf.Toolkit.SpinDirection.Increase:
                    // Keeps rows within 1..MaxRows: at 50 an Increase spin leaves the value at 50,
                    // and at 1 a Decrease spin leaves it at 1.
                    if (ViewModel.DisplayLayoutRows < MaxRows)
                    {
                        ViewModel.DisplayLayoutRows++;
                    }
                    break;

                case Xceed.Wpf.Toolkit.SpinDirection.Decrease:
                    if (ViewModel.DisplayLayoutRows > 1)
                    {
                        ViewModel.DisplayLayoutRows--;
                    }
                    break;
            }
        }

        private void ButtonSpinnerColumns_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            switch (e.Direction)
            {
                case Xceed.Wpf.Toolkit.SpinDirection.Increase:
                    // Columns use the same limits, 1..MaxColumns.
                    if (ViewModel.DisplayLayoutColumns < MaxColumns)
                    {
                        ViewModel.DisplayLayoutColumns++;
                    }
                    break;

                case Xceed.Wpf.Toolkit.SpinDirection.Decrease:
                    if (ViewModel.DisplayLayoutColumns > 1)
                    {
                        ViewModel.DisplayLayoutColumns--;
                    }
                    break;
            }
        }

        #endregion ButtonSpinner

        #region Control Elements

        private void ButtonSetAsDisplayedLayout_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateDisplayLayouts())
            {
                // Setting DialogResult on a window shown with ShowDialog closes it and makes
                // ShowDialog return true.
                DialogResult = true;
            }
        }

        private bool ValidateDisplayLayouts()
        {
            var validationResult = ViewModel.Validate();

            if (!validationResult.IsOK())
            {
                MessageBox.Show(validationResult.Message);
                return false;
            }

            return true;
        }
        #endregion Control Elements
    }
}
