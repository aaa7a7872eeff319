/*
 * Restricts typed text in the recorder control to digits: a preview-text-input handler blocks any
 * composition that contains a non-digit character.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CommonInstruments.CommonRecorder {
  /// <summary>
  /// Interaction logic for BranelorRecorderUI.xaml
  /// </summary>
  [DesignTimeVisibleAttribute(false)] 
  public partial class BranelorRecorderUI : UserControl {

    //--------------------------------------------------------------------------------------------
    /// <summary>
    /// BranelorRecorderUI class constructor
    /// </summary>
    public BranelorRecorderUI() {
      InitializeComponent();
    }

    private void DigitsOnly(object sender, TextCompositionEventArgs e) {
      // Setting Handled stops the text from reaching the control, so rejected input never appears.
      e.Handled = !IsTextAllowed(e.Text);
      base.OnPreviewTextInput(e);
    }

    private bool IsTextAllowed(String str) {
      bool result = true;
      var length = str.Length;
      for (int i = 0; i < length; i++) {
        var chr = str[i];
        // Char.IsDigit accepts any Unicode decimal digit, not only 0-9, and an empty string stays
        // true, so it is allowed.
        result &= Char.IsDigit(chr);
      }

      return result;
    }
  }
}
