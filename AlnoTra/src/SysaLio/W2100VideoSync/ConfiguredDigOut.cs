/*
 * Keeps one chosen digital output together with the list a user may pick from, which is a private
 * copy of a shared pool of free outputs plus the current choice. Changing the choice gives the old
 * output back to the pool and takes the new one out of it. A pool listener mirrors pool changes
 * into the private list of every other instance that shares the same pool.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlnoTra.SysaLio.W2100VideoSync
{
  public class ConfiguredDigOut : INotifyPropertyChanged
  {
    private DigOut _selectedDigOut;
    private ObservableCollection<DigOut> _availableDigOuts;
    private DigOut _lastSelectedDigOut;
    /// <summary>
    /// While false, pool changes are not mirrored into SelectableDigOuts. The setter clears it
    /// around its own pool edits, so this instance keeps both the old and the new output
    /// selectable.
    /// </summary>
    private bool _dirtyFlag = true;
    private readonly ObservableCollection<DigOut> _selectableItems;

    public DigOut SelectedDigOut
    {
      get { return _selectedDigOut; }
      set
      {
        if (_selectedDigOut != value)
        {
          _dirtyFlag = false;
          if (_availableDigOuts != null)
          {
            // The old choice goes back to the shared pool and is remembered before it is replaced.
            _availableDigOuts.AddSortedElement(_selectedDigOut);
            LastSelectedDigOut = _selectedDigOut;
          }
          _selectedDigOut = value;
          // Taking the new choice out of the pool makes the handlers of other instances drop it
          // from their lists.
          _availableDigOuts?.Remove(_selectedDigOut);
          _dirtyFlag = true;
          OnPropertyChanged();
        }
      }
    }

    public DigOut LastSelectedDigOut
    {
      get => _lastSelectedDigOut;
      private set => _lastSelectedDigOut = value;
    }

    public ObservableCollection<DigOut> SelectableDigOuts => _selectableItems;

    public ConfiguredDigOut(DigOut digOut, ObservableCollection<DigOut> availableDigOuts)
    {
      _selectedDigOut = digOut;
      LastSelectedDigOut = digOut;
      _availableDigOuts = availableDigOuts;
      _availableDigOuts.CollectionChanged += OnAvailableDigOutsChanged;
      // Starts from a snapshot of the pool and adds this instance's own choice so that it stays
      // pickable.
      _selectableItems = new ObservableCollection<DigOut>(_availableDigOuts);
      SelectableDigOuts.AddSortedElement(SelectedDigOut);
    }

    private void OnAvailableDigOutsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_dirtyFlag)
      {
        if (e.NewItems != null)
        {
          foreach (var item in e.NewItems)
          {
            SelectableDigOuts.Add((DigOut)item);
          }
        }
        if (e.OldItems != null)
        {
          foreach (var item in e.OldItems)
          {
            SelectableDigOuts.Remove((DigOut)item);
          }
        }
      }
    }

    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
