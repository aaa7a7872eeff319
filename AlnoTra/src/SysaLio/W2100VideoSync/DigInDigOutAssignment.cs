/*
 * Represents one input-to-output pairing as a bindable yes/no flag: Assigned is true when the
 * wrapped output's AssignedDigIn is this row's DigIn, compared by reference. Writes go through to
 * the shared DigOutWithAssignedDigIn, and its AssignedDigIn notifications are re-raised as
 * Assigned, so every row over the same output refreshes together.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    public class DigInDigOutAssignment : INotifyPropertyChanged
    {
        DigIn digIn;
        readonly DigOutWithAssignedDigIn digOut;

        public bool Assigned
        {
            get
            {
                return DigOutAssignment.AssignedDigIn == this.DigIn;
            }
            set
            {
                if (value)
                {
                    DigOutAssignment.AssignedDigIn = this.DigIn;
                }
                else
                {
                    // Clearing resets the output only when this row holds the assignment, so
                    // unticking a row that isn't assigned leaves another input's assignment
                    // intact.
                    if (Assigned)
                    {
                        DigOutAssignment.AssignedDigIn = W2100DigIO.UndefinedDigIn;
                    }
                }
                NotifyPropertyChanged();
            }
        }
        public DigIn DigIn
        {
            get => digIn;
            internal set => digIn = value;
        }

        public DigOutWithAssignedDigIn DigOutAssignment => digOut;

        public DigInDigOutAssignment(DigIn digIn, DigOutWithAssignedDigIn digOut)
        {
            this.DigIn = digIn;
            this.digOut = digOut;
            digOut.PropertyChanged += DigOutOnPropertyChanged;
        }

        void DigOutOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AssignedDigIn")
                NotifyPropertyChanged("Assigned");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
