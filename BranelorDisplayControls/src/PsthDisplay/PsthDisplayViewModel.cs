using System.Collections.Generic;
using System.Collections.ObjectModel;
using Branelor.MeaConfigurations;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// The PSTH display: per electrode of the shown array its histogram, the spike counts per bin
    /// it is given.
    /// </summary>
    public class PsthDisplayViewModel : ViewModelBase
    {
        public PsthDisplayViewModel()
        {
            Histograms = new Dictionary<int, long[]>();
            Electrodes = new ObservableCollection<int>();
        }

        public int ArrayIndex { get; private set; }

        public DisplayElectrodeArrayLayout Layout { get; private set; }

        public ObservableCollection<int> Electrodes { get; }

        /// <summary>
        /// The spike counts per bin, by hardware ID.
        /// </summary>
        public Dictionary<int, long[]> Histograms { get; private set; }

        public void SetLayout(int arrayIndex, DisplayElectrodeArrayLayout layout, Dictionary<int, List<Roi>> roiMap)
        {
            ArrayIndex = arrayIndex;
            Layout = layout;
            Electrodes.Clear();
            foreach (int hardwareID in layout.Electrodes.Keys)
            {
                Electrodes.Add(hardwareID);
            }

            OnChanged(nameof(Layout));
        }

        public void SetHistograms(Dictionary<int, long[]> histograms)
        {
            Histograms = histograms;
            OnChanged(nameof(Histograms));
        }
    }
}
