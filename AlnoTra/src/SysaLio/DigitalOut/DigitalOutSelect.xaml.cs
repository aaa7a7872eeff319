using System.Windows.Controls;

namespace AlnoTra.SysaLio.DigitalOut
{
    /// <summary>
    /// Interaction logic for DigitalOutSelect.xaml
    /// </summary>
    public partial class DigitalOutSelect : UserControl
    {
        /// <summary>
        /// Holds no logic; the radio buttons are laid out in the XAML.
        /// </summary>
        public DigitalOutSelect()
        {
            InitializeComponent();
        }
    }
}
