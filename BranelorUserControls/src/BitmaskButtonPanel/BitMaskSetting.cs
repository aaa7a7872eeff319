using System.Windows.Media;
using YAXLib;

namespace BranelorUserControls.BitmaskButtonPanel
{
    /// <summary>
    /// The button of one bit: its label, its state (a <see cref="BitMaskButtonState"/> value), its
    /// color and whether it is shown.
    /// </summary>
    public class BitMaskSetting
    {
        private object color;

        public BitMaskSetting()
        {
            Visible = true;
        }

        public string Label { get; set; }

        public int BitState { get; set; }

        public bool Visible { get; set; }

        public string ColorName { get; set; }

        /// <summary>
        /// The color of the button (kept as object, so that the settings load where WPF is
        /// missing).
        /// </summary>
        [YAXDontSerialize]
        public SolidColorBrush Color
        {
            get => (SolidColorBrush)color;
            set => color = value;
        }
    }
}
