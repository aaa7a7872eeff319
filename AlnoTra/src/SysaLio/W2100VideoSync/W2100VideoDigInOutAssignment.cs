/*
 * Links one digital input to a list of output assignments and keeps them in step. Setting DigIn
 * pushes the new input to every existing assignment. AddDigOut ignores an output that is already
 * present and subscribes to the new assignment's changes. Those changes are re-raised as a
 * DigOutAssignments change, and RemoveDigOut detaches the handler.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlnoTra.SysaLio.W2100VideoSync;

public class W2100VideoDigInOutAssignment : INotifyPropertyChanged
{
    private DigIn digIn;
    private readonly ObservableCollection<DigInDigOutAssignment> digOutAssignments;

    public DigIn DigIn
    {
        get { return digIn; }
        set
        {
            if (digIn == value)
                return;

            digIn = value;
            // The constructor sets DigIn before it creates the collection, so on that first call
            // the list is still null.
            if (digOutAssignments is not null)
                foreach (var digOutWithAssignedDigIn in digOutAssignments)
                    digOutWithAssignedDigIn.DigIn = digIn;
            NotifyOfPropertyChange();
        }
    }

    public ObservableCollection<DigInDigOutAssignment> DigOutAssignments => digOutAssignments;

    public W2100VideoDigInOutAssignment(DigIn digIn)
    {
        DigIn = digIn;
        digOutAssignments = new ObservableCollection<DigInDigOutAssignment>();
    }

    public void AddDigOut(DigOutWithAssignedDigIn digOut)
    {
        if (FindAssignment(digOut.DigOut) is not null)
            return;

        // The assignment is built with this object's current input field, not with any input
        // carried by the argument.
        var digInDigOutAssignment = new DigInDigOutAssignment(digIn, digOut);
        digInDigOutAssignment.PropertyChanged += DigOutPropertyChanged;
        DigOutAssignments.Add(digInDigOutAssignment);
    }

    private void DigOutPropertyChanged(object sender, PropertyChangedEventArgs e) => NotifyOfPropertyChange(nameof(DigOutAssignments));

    public void RemoveDigOut(DigOut digOut)
    {
        var assignment = FindAssignment(digOut);
        if (assignment is null)
            return;

        // Detach before removing so a removed assignment no longer raises changes on this object.
        assignment.PropertyChanged -= DigOutPropertyChanged;
        DigOutAssignments.Remove(assignment);
    }

    private DigInDigOutAssignment FindAssignment(DigOut digOut) => DigOutAssignments.FirstOrDefault(x => x.DigOutAssignment.DigOut == digOut);

    public bool ContainsDigOut(DigOut digOut) => FindAssignment(digOut) is not null;

    /// <summary>
    /// Returns false when the output is not in the list.
    /// </summary>
    public bool IsAssigned(DigOut digOut) => FindAssignment(digOut)?.Assigned ?? false;

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    private void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
