/*
 * Code-behind for a dialog window whose close button sets DialogResult to true, which in WPF
 * closes a window opened with ShowDialog and makes that call return true.
 */
using System.Windows;
#region Additional Namespace Import

#endregion
namespace ExperimenterMain
{
	/// <summary>
	/// Interaction logic for DlgShowInstrumentInfo.xaml
	/// </summary>
	public partial class DlgShowInstrumentInfo : Window
	{
		public DlgShowInstrumentInfo()
		{
			InitializeComponent();
		}   
		private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}
