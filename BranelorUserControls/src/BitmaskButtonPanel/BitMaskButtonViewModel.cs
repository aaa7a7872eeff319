using System;
using WpfTools.MVVM;

namespace BranelorUserControls.BitmaskButtonPanel
{
    /// <summary>
    /// One button of a bit mask panel (its color is that of its setting). A state the user sets is
    /// handed to the panel, which tells
    /// its owner; a state the panel sets from the settings is only shown.
    /// </summary>
    public class BitMaskButtonViewModel : ViewModelBase
    {
        private readonly Action<BitMaskButtonViewModel> onUserChange;
        private int bitState;

        public BitMaskButtonViewModel(int index, BitMaskSetting setting, Action<BitMaskButtonViewModel> onUserChange)
        {
            this.onUserChange = onUserChange;
            Index = index;
            Label = setting.Label;
            Visible = setting.Visible;
            bitState = setting.BitState;
        }

        public int Index { get; }

        public string Label { get; }

        public bool Visible { get; }

        public int BitState
        {
            get => bitState;
            set
            {
                bitState = value;
                OnChanged();
                onUserChange(this);
            }
        }

        internal void ShowState(int state)
        {
            bitState = state;
            OnChanged(nameof(BitState));
        }
    }
}
