using System.Collections.Generic;
using System.Linq;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// The electrodes of one array keyed by hardware ID, with the grid they are displayed in.
    /// </summary>
    public class DisplayElectrodeArrayLayout
    {
        private readonly Dictionary<int, MeaElectrode> electrodes = new Dictionary<int, MeaElectrode>();

        public int DisplayLayoutRows { get; set; }

        public int DisplayLayoutColumns { get; set; }

        public IReadOnlyDictionary<int, MeaElectrode> Electrodes => this.electrodes;

        /// <summary>
        /// A second electrode with the same hardware ID replaces the first.
        /// </summary>
        public void AddElectrode(int hardwareID, MeaElectrode electrode)
        {
            this.electrodes[hardwareID] = electrode;
        }

        /// <summary>
        /// The electrode names by hardware ID, with the hardware ID added in brackets if asked for.
        /// </summary>
        public Dictionary<int, string> GetChannelDisplayNames(bool withHardwareID)
        {
            return this.electrodes.ToDictionary(pair => pair.Key,
                pair => withHardwareID ? pair.Value.Name + " (" + pair.Key + ")" : pair.Value.Name);
        }

        /// <summary>
        /// The hardware ID of the electrode shown in the grid cell, or -1 for an empty cell.
        /// </summary>
        public int GetHwIDFromRowColumn(int row, int column)
        {
            foreach (KeyValuePair<int, MeaElectrode> pair in this.electrodes)
            {
                if (pair.Value.GridRow == row && pair.Value.GridColumn == column)
                {
                    return pair.Key;
                }
            }

            return MeaLayout.InvalidHardwareID;
        }

        /// <summary>
        /// Shows the electrodes of array <paramref name="arrayIndex"/> of <paramref name="meaLayout"/>
        /// in the cells of the electrodes with the same IDs; cells whose electrode that array lacks
        /// stay empty.
        /// </summary>
        public void ChangeArrayIndex(int arrayIndex, MeaLayout meaLayout)
        {
            var hardwareIDOfElectrode = new Dictionary<int, int>();
            foreach (int hardwareID in meaLayout.GetHardwareIDsForArray(arrayIndex))
            {
                hardwareIDOfElectrode[meaLayout.GetElectrodeIDForArray(arrayIndex, hardwareID)] = hardwareID;
            }

            List<MeaElectrode> shown = this.electrodes.Values.ToList();
            this.electrodes.Clear();
            foreach (MeaElectrode electrode in shown)
            {
                if (hardwareIDOfElectrode.TryGetValue(electrode.ID, out int hardwareID))
                {
                    MeaElectrode arrayElectrode = meaLayout.GetElectrodeFromHardwareID(hardwareID);
                    var moved = new MeaElectrode(arrayElectrode);
                    moved.SetGridPosition(electrode.GridRow, electrode.GridColumn);
                    this.electrodes[hardwareID] = moved;
                }
            }
        }
    }
}
