using System.Windows;
using System.Windows.Controls;

namespace AlnoTra.SysaLio.HardwareInfoDialog
{
    /// <summary>
    /// Interaction logic for DlgFilterInfo.xaml
    /// Overview dialog for hardware filter information of DataStreaming and Experiment Control plugin.
    /// </summary>
    public partial class DlgFilterInfo : Window
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DlgFilterInfo"/> class.
        /// </summary>
        public DlgFilterInfo()
        {
            // The XAML sets no DataContext; the caller assigns a FilterInfoViewModel before
            // showing the dialog.
            InitializeComponent();
        }
        #endregion Constructors
    }
}
