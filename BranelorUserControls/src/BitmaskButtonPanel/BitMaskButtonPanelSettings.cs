using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace BranelorUserControls.BitmaskButtonPanel
{
    /// <summary>
    /// The buttons of a bit mask panel, one per bit, bit 0 first. All bits start ignored.
    /// </summary>
    public class BitMaskButtonPanelSettings
    {
        public BitMaskButtonPanelSettings()
        {
            BitMaskSettings = new List<BitMaskSetting>();
        }

        /// <summary>
        /// <paramref name="numberOfBits"/> buttons labelled with their bit numbers.
        /// </summary>
        public BitMaskButtonPanelSettings(int numberOfBits)
            : this()
        {
            for (int bit = 0; bit < numberOfBits; bit++)
            {
                BitMaskSettings.Add(new BitMaskSetting { Label = bit.ToString() });
            }
        }

        /// <summary>
        /// <paramref name="numberOfBits"/> buttons with the given labels, colors (name and brush) and
        /// visibilities, bit i taking entry i of each list.
        /// </summary>
        public BitMaskButtonPanelSettings(int numberOfBits, List<string> labels, List<Tuple<string, SolidColorBrush>> colors, List<bool> visibilities)
            : this()
        {
            for (int bit = 0; bit < numberOfBits; bit++)
            {
                BitMaskSettings.Add(new BitMaskSetting
                {
                    Label = labels[bit],
                    ColorName = colors[bit].Item1,
                    Color = colors[bit].Item2,
                    Visible = visibilities[bit]
                });
            }
        }

        public List<BitMaskSetting> BitMaskSettings { get; set; }
    }
}
