/*
 * Dialog for entering a gain value. The constructor creates the view model and makes it the
 * DataContext, and the button closes the dialog with a true result while the entered Gain stays
 * readable through ViewModel.
 */
using System.Windows;

namespace AlnoTra.SysaLio.GainDialog
{
    /// <summary>
    /// Interaction logic for DlgSetGain.xaml
    /// </summary>
    public partial class DlgSetGain : Window
    {
        private DlgSetGainViewModel mViewModel;

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        public DlgSetGainViewModel ViewModel
        {
            get
            {
                return mViewModel;
            }
            set
            {
                mViewModel = value;
            }
        }

        public DlgSetGain()
        {
            InitializeComponent();

            mViewModel = new DlgSetGainViewModel();
            DataContext = mViewModel;
        }

        private void ButtonSetGain_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
