/*
 * Holds the name for saving a display layout; the constructor presets it to "DisplayLayout", so
 * the dialog opens with a default already filled in.
 */
using WpfTools.MVVM;
using Branelor.Tools;

namespace AlnoTra.SysaLio.DisplayLayout
{
    public class DlgSaveDisplayLayoutAsViewModel : ViewModelBase
    {
        private string mFilename;
        public string Filename
        {
            get
            {
                return mFilename;
            }
            set
            {
                mFilename = value;
            }
        }

        public DlgSaveDisplayLayoutAsViewModel()
        {
            Filename = "DisplayLayout";
        }
    }
}
