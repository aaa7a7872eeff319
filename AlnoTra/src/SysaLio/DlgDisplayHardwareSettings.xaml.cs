/*
 * Window whose OK button sets DialogResult to true, which in WPF closes a window shown with
 * ShowDialog.
 */
namespace AlnoTra.SysaLio
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for DlgDisplayHardwareSettings.xaml
	/// </summary>
	public partial class DlgDisplayHardwareSettings : Window
	{
		public DlgDisplayHardwareSettings()
		{
			InitializeComponent();
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
