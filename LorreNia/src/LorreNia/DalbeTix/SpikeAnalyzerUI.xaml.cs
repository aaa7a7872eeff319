/*
 * Code-behind for a user control whose text-change handler keeps a text box holding only unsigned
 * integer text, undoing the just-added characters whenever the new text no longer parses.
 */
using System.Windows.Controls;
using System.Linq;
using BranelorDisplayControls;
using BranelorDisplayControls.SpikeAnalyzerDisplay;

namespace LorreNia.DalbeTix
{
    /// <summary>
    /// Interaction logic for SpikeAnalyzerUI.xaml
    /// </summary>
    public partial class SpikeAnalyzerUI : UserControl
    {        
        public SpikeAnalyzerUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text input Validator
        /// </summary>
        private void ValidationTextBox(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            // Empty text is let through so the box can be cleared.
            if (textBox.Text != string.Empty && 
                   !uint.TryParse(textBox.Text, out _)) {
                // Only the first change is undone, e.g. typing "a" after "12" gives offset 2 and
                // added length 1, so Remove(2, 1) restores "12".
                var textboxOldValue = e.Changes.ElementAt(0);
                int removeLength = textboxOldValue.AddedLength;
                int removeStart = textboxOldValue.Offset;
                textBox.Text = textBox.Text.Remove(removeStart, removeLength);
            }
        }
    }
}
