/*
 * A WPF user control that loads its XAML layout and blocks any text input reaching its handler
 * unless every typed character is a digit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlnoTra.DraneDor
{
    public partial class NeuroStimulatorCtrl : UserControl
    {
        #region constructors/destructors

        public NeuroStimulatorCtrl()
        {
            InitializeComponent();
        }

        #endregion

        #region methods

        private void PreviewValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Uses char.IsDigit, which accepts any Unicode decimal digit and not just 0-9. An empty
        /// string stays true, so it passes. For input "12a", the 'a' clears the flag and the input
        /// is rejected.
        /// </summary>
        private static bool IsTextAllowed(string str)
        {
            var isNumeric = true;
            for (int i = 0, l = str.Length; i < l; ++i)
            {
                var c = str[i];
                isNumeric &= char.IsDigit(c);
            }

            return isNumeric;
        }
        #endregion
    }
}
