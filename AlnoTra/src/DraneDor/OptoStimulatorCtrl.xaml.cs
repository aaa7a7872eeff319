/*
 * Filters typed input so that only text made entirely of decimal digits gets through.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlnoTra.DraneDor
{
    /// <summary>
    /// Interaktionslogik für OptoStimulatorCtrl.xaml
    /// </summary>
    public partial class OptoStimulatorCtrl : UserControl
    {
        public OptoStimulatorCtrl()
        {
            InitializeComponent();
        }

        private void numberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the composed text before the receiving control gets
            // it.
            e.Handled = !IsTextAllowed(e.Text);
            base.OnPreviewTextInput(e);
        }

        private bool IsTextAllowed(string str)
        {
            // Starts true, so an empty string passes; char.IsDigit also accepts non-ASCII Unicode
            // decimal digits.
            bool res = true;
            int length = str.Length;
            for (int i = 0; i < length; i++)
                res &= char.IsDigit(str[i]);
            return res;
        }
    }
}
