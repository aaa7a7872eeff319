using System.Windows;
using System.Windows.Input;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.GainDialog
{
    /// <summary>
    /// View model for DlgGrapheneCalib
    /// </summary>
    public class DlgGrapheneCalibViewModel : ViewModelBase
    {
        #region Data

        /// <summary>
        /// Plain fields with no change notification; the OneWay bindings read them only when the
        /// dialog loads.
        /// </summary>
        private int mVds;
        private int mVgs;
        private string mHeadstageName;

        private ICommand mCloseCommand;
        #endregion Data

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DlgGrapheneCalibViewModel"/> class.
        /// </summary>
        public DlgGrapheneCalibViewModel()
        {
            // Sets DialogResult before closing so ShowDialog returns true to the caller; the
            // parameter must be the owning Window.
            CloseCommand = new ActionCommand(
                o =>
                {
                    var window = (Window)o;
                    window.DialogResult = true;
                    window.Close();
                },
                o => true);
        }
        #endregion Constructors
        #region Properties

        /// <summary>
        /// Gets or sets the Vds.
        /// </summary>
        public int Vds
        {
            get
            {
                return mVds;
            }
            set
            {
                mVds = value;
            }
        }

        /// <summary>
        /// Gets or sets the Vgs.
        /// </summary>
        public int Vgs
        {
            get
            {
                return mVgs;
            }
            set
            {
                mVgs = value;
            }
        }

        /// <summary>
        /// HeadstageName of calibration values which can be Graphene or InVitro headstages
        /// </summary>
        public string HeadstageName
        {
            get
            {
                return mHeadstageName;
            }
            set
            {
                mHeadstageName = value;
            }
        }

        /// <summary>
        /// Command for closing dialog by setting dialog to true.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return mCloseCommand;
            }
            set
            {
                mCloseCommand = value;
            }
        }
        #endregion Properties
    }
}
