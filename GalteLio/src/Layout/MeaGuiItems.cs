using System.Collections.ObjectModel;
using System.Linq;

namespace GalteLio.Layout
{
    /// <summary>
    /// The MEA layouts offered for selection, all for the same number of electrode channels.
    /// </summary>
    public class MeaGuiItems : ObservableCollection<MeaGuiItem>
    {
        /// <summary>
        /// The number of electrode channels of the layouts last added.
        /// </summary>
        public int NumberOfElectrodeChannels { get; private set; }

        public void Add((string meaID, string meaName, string iconFile, int numArrays) layout, int numberOfElectrodeChannels)
        {
            NumberOfElectrodeChannels = numberOfElectrodeChannels;
            Add(new MeaGuiItem(layout));
        }

        /// <summary>
        /// The entry of the layout with this id, or null.
        /// </summary>
        public MeaGuiItem FindMea(string meaID)
        {
            return this.FirstOrDefault(item => item.MeaID.MeaID == meaID);
        }
    }
}
