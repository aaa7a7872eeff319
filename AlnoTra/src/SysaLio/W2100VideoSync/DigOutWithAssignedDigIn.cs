/*
 * Pairs one output channel with the input currently assigned to it, raising PropertyChanged for
 * either property only when the stored reference actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace AlnoTra.SysaLio.W2100VideoSync
{
    public class DigOutWithAssignedDigIn : INotifyPropertyChanged
    {
        DigIn assignedDigIn;
        DigOut digOut;
        public DigIn AssignedDigIn
        {
            get => assignedDigIn;
            set
            {
                if (assignedDigIn != value)
                {
                    assignedDigIn = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public DigOut DigOut
        {
            get => digOut;
            set
            {
                if (digOut != value)
                {
                    digOut = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public DigOutWithAssignedDigIn(DigOut digOut)
        {
            this.digOut = digOut;
            // Goes through the setter, but no handler can be subscribed yet, so construction
            // raises no event; the output starts with W2100DigIO.UndefinedDigIn assigned.
            this.AssignedDigIn = W2100DigIO.UndefinedDigIn;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
