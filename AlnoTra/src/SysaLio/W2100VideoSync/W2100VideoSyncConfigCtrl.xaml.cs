/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    /// <summary>
    /// Interaction logic for W2100VideoSyncConfigCtrl.xaml
    /// </summary>
    public partial class W2100VideoSyncConfigCtrl : UserControl
    {
        public W2100VideoSyncConfigCtrl()
        {
            InitializeComponent();
        }
    }
}
