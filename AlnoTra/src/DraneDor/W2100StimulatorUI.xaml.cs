/*
 * User control for the stimulator that gives its two child stimulator controls their own view
 * models and accepts only typed digits. InitDataContext must run after DataContext is set to a
 * W2100StimulatorViewModel.
 */
namespace AlnoTra.DraneDor {
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  /// Interaction logic for W2100StimulatorUI.xaml
  /// </summary>
  public partial class W2100StimulatorUI : UserControl {
    #region Constructor W2100StimulatorUI

    /// <summary>
    /// Constructor
    /// </summary>
    public W2100StimulatorUI() {
      this.InitializeComponent();
    }

    public void InitDataContext() {
      // An exception is thrown if DataContext is null or not a W2100StimulatorViewModel.
      OptoStimulatorCtrl.DataContext = ((W2100StimulatorViewModel)DataContext).OptoStimulatorCtrlViewModel;
      NeuroStimulatorCtrl.DataContext = ((W2100StimulatorViewModel)DataContext).NeuroStimulatorCtrlViewModel;

    }

    #endregion Constructor W2100StimulatorUI

    #region Methods

    // Only digits inside the textbox
    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
      // A handled event drops the input, so typing "12a" as one chunk is rejected entirely.
      e.Handled = !IsTextNumeric(e.Text);
      base.OnPreviewTextInput(e);
    }

    private bool IsTextNumeric(string str) {
      foreach (char c in str) {
        if (!Char.IsDigit(c)) {
          return false;
        }
      }

      // An empty string also counts as numeric and passes.
      return true;
    } // bool IsTextNumeric

    #endregion Methods

  }
}
