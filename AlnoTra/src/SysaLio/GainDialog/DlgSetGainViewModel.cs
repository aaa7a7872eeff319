/*
 * Holds the single decimal gain value that DlgSetGain uses as its DataContext.
 */
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.GainDialog
{
    public class DlgSetGainViewModel : ViewModelBase
    {
        private decimal mGain;

        public decimal Gain
        {
            get
            {
                return mGain;
            }
            set
            {
                mGain = value;
            }
        }
    }
}
