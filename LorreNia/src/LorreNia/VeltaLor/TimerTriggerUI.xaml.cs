/*
 * Code-behind for a timer trigger control whose text-change handler keeps a text box holding
 * unsigned integer text, removing the characters just added when the result fails to parse; it
 * also has a helper that tests for all-digit strings.
 */
using System.Windows.Controls;
using System.Linq;

namespace LorreNia.VeltaLor
{
    /// <summary>
    /// Interaction logic for TimerTriggerUI.xaml
    /// </summary>
    public partial class TimerTriggerUI : UserControl
    {
        public TimerTriggerUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text input Validator
        /// </summary>
        private void ValidationTextBox(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox.Text != string.Empty && !uint.TryParse(textBox.Text, out _))
            {
                // For "5-" the change has offset 1 and length 1, so Remove(1, 1) leaves "5".
                var textboxOldValue = e.Changes.ElementAt(0);
                int removeLength = textboxOldValue.AddedLength;
                int removeStart = textboxOldValue.Offset;
                textBox.Text = textBox.Text.Remove(removeStart, removeLength);
            }
        }

        /// <summary>
        /// Returns true only if every character is a digit; an empty string gives true because the
        /// loop never runs, and char.IsDigit also accepts non-ASCII decimal digits.
        /// </summary>
        private bool AccCheck(string str)
        {
            bool state = true;
            foreach (char character in str)
            {
                state &= char.IsDigit(character);
            }
            return state;
        }

        private void IntervalValidationRule(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }
    }
}
