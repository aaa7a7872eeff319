/*
 * Holds the interval histograms of the shown array, by hardware ID, together with that array's
 * layout. SetLayout drops stale histograms, and SetHistograms replaces them whole.
 */
using System.Collections.Generic;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SpikeAnalyzerDisplay
{
    /// <summary>
    /// The inter-spike interval histograms of the electrodes of the shown array, as they are given.
    /// </summary>
    public class SpikeAnalyzerHistoDisplayViewModel : ViewModelBase
    {
        public int ArrayIndex { get; private set; }

        public MeaLayout Layout { get; private set; }

        public Dictionary<int, long[]> Histograms { get; private set; } = new Dictionary<int, long[]>();

        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            // Histograms are kept only when the same array is set again without reinitialize, so
            // counts set for the previous array are not carried over.
            if (reinitialize || arrayIndex != ArrayIndex)
            {
                Histograms = new Dictionary<int, long[]>();
            }

            ArrayIndex = arrayIndex;
            Layout = meaLayout;
            OnChanged(nameof(Layout));
        }

        public void SetHistograms(Dictionary<int, long[]> histograms)
        {
            Histograms = histograms;
            OnChanged(nameof(Histograms));
        }
    }
}
