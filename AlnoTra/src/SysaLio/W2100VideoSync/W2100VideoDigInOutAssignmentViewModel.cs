/*
 * Mirrors a W2100VideoDigInOutAssignmentCollection into two observable lists for binding: the
 * digital input of each video assignment, and one ConfiguredDigOut per digital output taken from
 * the first assignment. Initialize fills both lists and subscribes to the collection's
 * selection-changed event, moving the subscription off any earlier collection so only the latest
 * one drives updates. After that, outputs the collection reports as added or removed create or
 * drop entries. A new selection made on an entry is sent back to the collection as a reassignment
 * from the previous output to the new one.
 */
using System.Collections.ObjectModel;
using System.Linq;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    public class W2100VideoDigInOutAssignmentViewModel : ViewModelBase
    {
        private W2100VideoDigInOutAssignmentCollection _digInOutAssignments;

        public ObservableCollection<ConfiguredDigOut> ConfiguredDigOuts
        {
            get; set;
        }

        public ObservableCollection<DigIn> DigIns { get; set; }

        public W2100VideoDigInOutAssignmentCollection DigInOutAssignments => _digInOutAssignments;

        public W2100VideoDigInOutAssignmentViewModel()
        {
            ConfiguredDigOuts = new ObservableCollection<ConfiguredDigOut>();
            DigIns = new ObservableCollection<DigIn>();
        }

        public void Initialize(W2100VideoDigInOutAssignmentCollection assignments)
        {
            // On the first call there is no earlier collection, so there is no handler to detach.
            if (_digInOutAssignments != null)
            {
                _digInOutAssignments.EvtDigOutSelectionChanged -= OnEvtDigOutSelectionChanged;
            }

            _digInOutAssignments = assignments;
            _digInOutAssignments.EvtDigOutSelectionChanged += OnEvtDigOutSelectionChanged;

            DigIns.Clear();
            foreach (var video in _digInOutAssignments.VideoDigInOutAssignments)
            {
                DigIns.Add(video.DigIn);
            }

            ConfiguredDigOuts.Clear();
            if (_digInOutAssignments.VideoDigInOutAssignments.Count > 0)
            {
                // Output entries are built from the first assignment only; when there are no
                // assignments, the output list stays empty.
                foreach (var assignment in _digInOutAssignments.VideoDigInOutAssignments[0].DigOutAssignments)
                {
                    AddConfiguredDigOut(assignment.DigOutAssignment.DigOut);
                }
            }
        }

        private void OnEvtDigOutSelectionChanged(object sender, W2100VideoDigInOutAssignmentCollection.DigOutSelectionChangedEventArgs e)
        {
            // Any modification other than Added is handled as a removal.
            if (e.Modification == W2100VideoDigInOutAssignmentCollection.enDigInOutModification.Added)
            {
                AddConfiguredDigOut(e.DigOut);
            }
            else
            {
                RemoveConfiguredDigOut(e.DigOut);
            }
        }

        private void AddConfiguredDigOut(DigOut digOut)
        {
            // Each entry gets the collection's AvailableDigOuts as its choices; the handler
            // attached here is detached in RemoveConfiguredDigOut.
            var configured = new ConfiguredDigOut(digOut, _digInOutAssignments.AvailableDigOuts);
            configured.PropertyChanged += ConfiguredDigOutPropertyChanged;
            ConfiguredDigOuts.Add(configured);
        }

        private void RemoveConfiguredDigOut(DigOut digOut)
        {
            // Entries are matched by their currently selected output; if none has it selected,
            // nothing is removed.
            var configured = ConfiguredDigOuts.FirstOrDefault(x => x.SelectedDigOut == digOut);
            if (configured != null)
            {
                configured.PropertyChanged -= ConfiguredDigOutPropertyChanged;
                ConfiguredDigOuts.Remove(configured);
            }
        }

        private void ConfiguredDigOutPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only SelectedDigOut changes are forwarded; LastSelectedDigOut names the output being
            // replaced.
            if (e.PropertyName == "SelectedDigOut")
            {
                var configured = (ConfiguredDigOut)sender;
                _digInOutAssignments.ReassignDigOut(configured.LastSelectedDigOut, configured.SelectedDigOut);
            }
        }

    }
}
