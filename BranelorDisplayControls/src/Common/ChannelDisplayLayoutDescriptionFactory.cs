using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using WelraTra.Helper;

namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// Makes the channel layout of a display from the electrodes of an array: each electrode's
    /// hardware ID in the grid cell of the electrode, named after the electrode.
    /// </summary>
    public static class ChannelDisplayLayoutDescriptionFactory
    {
        /// <summary>
        /// The layout of <paramref name="displayLayout"/>, null if there is none or it has no
        /// electrodes.
        /// </summary>
        public static IChannelLayoutDescription GetFromElectrodeArrayLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            if (displayLayout == null || displayLayout.Electrodes.Count == 0)
            {
                return null;
            }

            var slots = displayLayout.Electrodes.ToDictionary(
                pair => pair.Key,
                pair => new List<Tuple<int, int>> { Tuple.Create(pair.Value.GridRow, pair.Value.GridColumn) });
            return new ChannelLayoutDescription(displayLayout.DisplayLayoutRows, displayLayout.DisplayLayoutColumns, slots,
                displayLayout.GetChannelDisplayNames(false));
        }
    }
}
