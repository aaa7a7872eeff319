using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using GalteLio;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// The spike sorter's displays: the cutouts per electrode (overview and zoom of the focused
    /// electrode), the cutouts per unit, and the clusters per electrode (overview and zoom).
    /// </summary>
    public class SpikeSorterDisplayViewModel : ViewModelBase
    {
        public SpikeSorterDisplayViewModel(SpikeSorterDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            SpikeSorterOverviewDisplayViewModel = new SpikeSorterTraceDisplayViewModel();
            SpikeSorterZoomDisplayViewModel = new SpikeSorterTraceDisplayViewModel();
            SpikeSorterUnitsDisplayViewModel = new SpikeSorterTraceDisplayViewModel();
            SpikeSorterClusterOverviewDisplayViewModel = new SpikeSorterClusterDisplayViewModel();
            SpikeSorterClusterZoomDisplayViewModel = new SpikeSorterClusterDisplayViewModel();
            GainValues = new ElectrodeGains();
            FocusedChannel = -1;
        }

        public SpikeSorterDisplaySettings DisplaySettings { get; }

        public SpikeSorterTraceDisplayViewModel SpikeSorterOverviewDisplayViewModel { get; }

        public SpikeSorterTraceDisplayViewModel SpikeSorterZoomDisplayViewModel { get; }

        public SpikeSorterTraceDisplayViewModel SpikeSorterUnitsDisplayViewModel { get; }

        public SpikeSorterClusterDisplayViewModel SpikeSorterClusterOverviewDisplayViewModel { get; }

        public SpikeSorterClusterDisplayViewModel SpikeSorterClusterZoomDisplayViewModel { get; }

        /// <summary>
        /// The electrode the zoom displays show, -1 for none.
        /// </summary>
        public int FocusedChannel { get; private set; }

        /// <summary>
        /// How long (µs) cutouts stay overlaid in the displays.
        /// </summary>
        public long OverlayDuration { get; set; }

        public decimal ElectrodeSampleRate { get; set; }

        public decimal ElectrodeAdcStepFactor { get; set; }

        public ElectrodeGains GainValues { get; set; }

        /// <summary>
        /// Raised when the user picks points of a cluster display: the electrode and the points.
        /// </summary>
        public event Action<int, List<ClusterData>> eventParameterPointSelection;

        public void ResetFocusedChannel()
        {
            FocusedChannel = -1;
            SpikeSorterZoomDisplayViewModel.ClearData();
            SpikeSorterClusterZoomDisplayViewModel.ClearData();
        }

        /// <summary>
        /// Shows sorted cutouts of an electrode: in its overview cell, in the cell of their unit, and
        /// in the zoom if the electrode is focused. <paramref name="to"/> is the time the data reaches.
        /// </summary>
        public void AddSegmentData(int hardwareID, List<DataSegment<int>> segments, long to)
        {
            SpikeSorterOverviewDisplayViewModel.AddSegments(hardwareID, segments);
            foreach (var unit in segments.GroupBy(s => s.Tag))
            {
                SpikeSorterUnitsDisplayViewModel.AddSegments(unit.Key, unit);
            }

            if (hardwareID == FocusedChannel)
            {
                SpikeSorterZoomDisplayViewModel.AddSegments(hardwareID, segments);
            }
        }

        public void AddClusterData(int hardwareID, List<ClusterData> clusterData, long to)
        {
            SpikeSorterClusterOverviewDisplayViewModel.AddClusterData(hardwareID, clusterData);
            if (hardwareID == FocusedChannel)
            {
                SpikeSorterClusterZoomDisplayViewModel.AddClusterData(hardwareID, clusterData);
            }
        }

        public void ClearData()
        {
            SpikeSorterOverviewDisplayViewModel.ClearData();
            SpikeSorterZoomDisplayViewModel.ClearData();
            SpikeSorterUnitsDisplayViewModel.ClearData();
            SpikeSorterClusterOverviewDisplayViewModel.ClearData();
            SpikeSorterClusterZoomDisplayViewModel.ClearData();
        }
    }
}
