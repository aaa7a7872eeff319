/*
 * Holds a unit name and an unsigned 64-bit factor as a view model, raising a change notification
 * whenever either is set.
 */
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.DigitalOut
{
    public class Unit : ViewModelBase
    {
        private ulong _unitFactor;
        private string _unitName;
        public ulong UnitFactor
        {
            get { return _unitFactor; }
            // Notifies even when the new value equals the old one, since nothing is compared
            // first.
            set 
            { 
                _unitFactor = value;
                OnChanged("UnitFactor");
            }
        }

        public string UnitName
        {
            get { return _unitName; }
            set 
            { 
                _unitName = value;
                OnChanged("UnitName");
            }
        }
    }
}
