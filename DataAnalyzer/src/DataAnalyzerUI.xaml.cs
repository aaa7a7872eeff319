/*
 * Code-behind for the analyzer view; the constructor only loads the markup, and the instrument
 * assigns its data contexts.
 */
using System.Windows;
using System.Windows.Controls;
using ExampleUserControls.Utilities;

namespace DataAnalyzer
{
    /// <summary>
    /// Interaction logic for DataAnalyzerUI.xaml
    /// </summary>
    public partial class DataAnalyzerUI : UserControl
    {
        public DataAnalyzerUI()
        {
            this.InitializeComponent();
        }
    }
}
