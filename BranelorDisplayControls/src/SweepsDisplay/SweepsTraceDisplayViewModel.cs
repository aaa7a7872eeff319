using System.Collections.Generic;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SweepsDisplay
{
    /// <summary>
    /// The overview or zoom of a sweeps display: the last OverlayNumber sweeps per electrode, and
    /// whether the mean and its standard deviation band are drawn.
    /// </summary>
    public class SweepsTraceDisplayViewModel : ViewModelBase
    {
        public int OverlayNumber { get; set; }

        public bool ShowMean { get; set; }

        public bool ShowMeanPlusMinusStdDev { get; set; }

        /// <summary>
        /// The sweeps shown, by hardware ID, oldest first.
        /// </summary>
        public Dictionary<int, List<int[]>> Sweeps { get; } = new Dictionary<int, List<int[]>>();

        public void AddSweep(int hardwareID, int[] sweep)
        {
            if (!Sweeps.TryGetValue(hardwareID, out var list))
            {
                list = new List<int[]>();
                Sweeps[hardwareID] = list;
            }

            list.Add(sweep);
            while (OverlayNumber > 0 && list.Count > OverlayNumber)
            {
                list.RemoveAt(0);
            }
        }

        public void ClearAllData()
        {
            Sweeps.Clear();
        }
    }
}
