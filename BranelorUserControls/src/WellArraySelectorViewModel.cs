using System;
using System.Windows.Input;
using WpfTools.MVVM;

namespace BranelorUserControls
{
    /// <summary>
    /// The selection of one well (array) of a multiwell MEA in a well selector: choosing a well
    /// tells the owner its array index.
    /// </summary>
    public class WellArraySelectorViewModel : ViewModelBase
    {
        private int selectedArrayIndex;

        public WellArraySelectorViewModel(int numberOfWells)
        {
            NumberOfWells = numberOfWells;
            CmdSelectArray = new ActionCommand(arg => SelectArray(Convert.ToInt32(arg)), arg => true);
        }

        public event Action<int> EvtSelectedElectrodeArrayChanged;

        public int NumberOfWells { get; }

        /// <summary>
        /// The selected well; setting it shows the selection without telling the owner.
        /// </summary>
        public int SelectedArrayIndex
        {
            get => selectedArrayIndex;
            set
            {
                selectedArrayIndex = value;
                OnChanged();
            }
        }

        public ICommand CmdSelectArray { get; }

        /// <summary>
        /// The user chose the well <paramref name="arrayIndex"/>.
        /// </summary>
        public void SelectArray(int arrayIndex)
        {
            SelectedArrayIndex = arrayIndex;
            EvtSelectedElectrodeArrayChanged?.Invoke(arrayIndex);
        }
    }
}
