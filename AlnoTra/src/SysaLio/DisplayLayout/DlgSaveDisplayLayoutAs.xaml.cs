using System.Windows;
using Branelor.Tools;

namespace AlnoTra.SysaLio.DisplayLayout
{
    /// <summary>
    /// Interaction logic for DlgSaveDisplayLayoutAs.xaml
    /// </summary>
    public partial class DlgSaveDisplayLayoutAs : Window
    {
        #region C'tors and Dtor

        /// <summary>
        /// The only C'tor.
        /// </summary>
        public DlgSaveDisplayLayoutAs()
        {
            InitializeComponent();
        }

        #endregion

        #region EventHandlers of event OnClick

        /// <summary>
        /// Event handler for even Click on the okButton. Will check, if file name 
        /// is empty or invalid; only a valid file name closes the dialog.
        /// </summary>
        /// <param name="sender">Refers to the okButton.</param>
        /// <param name="e">Event data.</param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Returning here leaves DialogResult unset, so an empty or invalid name keeps the
            // dialog open with no message shown.
            if (!IsDisplayLayoutNameValid(this))
                return;

            // Setting DialogResult on a modal window closes it; the caller reads true as "a name
            // was accepted".
            DialogResult = true;
        }

        #endregion
        private bool IsDisplayLayoutNameValid(DependencyObject dlgSaveDisplayLayoutAs)
        {
            //Process file name
            string newDisplayLayout = DisplayLayoutNameTextBox.Text;
            // Acts as a plain if: the body always returns, so the loop never runs twice.
            // Whitespace-only names are not empty and pass this check.
            while (newDisplayLayout == string.Empty)
            {
                return false;
            }

            //Check if desired configuration name contains invalid characters
            if (!StringTools.ContainsInvalidFileChars(DisplayLayoutNameTextBox.Text))
            {
                //name is valid, so continue...
                return true;
            }

            // Reached only when the name contains characters not allowed in file names.
            return false;
        }
    }
}
