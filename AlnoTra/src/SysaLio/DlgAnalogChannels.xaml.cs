/*
 * Dialog whose OK button closes it with a true DialogResult, while DlgAnalogChannels_Closing
 * cancels any close, OK included, and shows a message box when the AnalogChannelsViewModel's
 * overall conversion factor is zero.
 */
namespace AlnoTra.SysaLio
{
	using System.ComponentModel;
	using System.Windows;

	/// <summary>
	/// Interaction logic for DlgAnalogChannels.xaml
	/// </summary>
	public partial class DlgAnalogChannels
	{
		public DlgAnalogChannels()
		{
			this.InitializeComponent();
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		private bool TryTest(out string errorString)
		{
			// The hard cast throws if DataContext is of another type, and a null DataContext fails
			// here.
			if (((AnalogChannelsViewModel)this.DataContext).OverallConversionFactor == 0)
			{
				errorString = "Conversion factor cannot be 0";
				return false;
			}

			errorString = string.Empty;
			return true;
		}

		private void DlgAnalogChannels_Closing(object sender, CancelEventArgs e)
		{
			if (!this.TryTest(out string errorString))
			{
				e.Cancel = true;
				MessageBox.Show(errorString);
			}
		}
	}
}
