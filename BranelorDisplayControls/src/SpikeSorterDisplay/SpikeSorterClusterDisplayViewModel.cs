/*
 * Keeps the points of a cluster display per electrode hardware ID, appending each batch as it
 * arrives. Setting a layout drops every stored point and then raises a change of Layout, while a
 * new unit list is stored without any notification.
 */
using System.Collections.Generic;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// A display of the sorted spikes in feature space, per electrode, coloured by unit.
    /// </summary>
    public class SpikeSorterClusterDisplayViewModel : ViewModelBase
    {
        public DisplayElectrodeArrayLayout Layout { get; private set; }

        public List<int> Units { get; private set; } = new List<int>();

        public Dictionary<int, List<ClusterData>> Clusters { get; } = new Dictionary<int, List<ClusterData>>();

        public void SetLayout(DisplayElectrodeArrayLayout layout)
        {
            Layout = layout;
            // Clearing before the notification means that views redrawing for the new layout see
            // none of the previous layout's points.
            ClearData();
            OnChanged(nameof(Layout));
        }

        public void SetUnits(List<int> units)
        {
            // The caller's list itself is stored, so later changes the caller makes to it show
            // here too.
            Units = units;
        }

        public void AddClusterData(int hardwareID, IEnumerable<ClusterData> clusterData)
        {
            // An electrode's list is created on its first batch, and later batches are appended to
            // it, so points pile up until ClearData or SetLayout.
            if (!Clusters.TryGetValue(hardwareID, out var list))
            {
                list = new List<ClusterData>();
                Clusters[hardwareID] = list;
            }

            list.AddRange(clusterData);
        }

        public void ClearData()
        {
            Clusters.Clear();
        }
    }
}
