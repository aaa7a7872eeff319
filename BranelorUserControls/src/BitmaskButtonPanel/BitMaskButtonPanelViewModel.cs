using System;
using System.Collections.ObjectModel;
using WpfTools.MVVM;

namespace BranelorUserControls.BitmaskButtonPanel
{
    /// <summary>
    /// View model of a <see cref="BitMaskButtonPanelControl"/>: a button per bit of the panel's
    /// settings. A button the user changes is reported through <see cref="EvtButtonChanged"/>; the
    /// owner keeps the settings and shows them again with <see cref="UpdateButtonStates"/>.
    /// </summary>
    public class BitMaskButtonPanelViewModel : ViewModelBase
    {
        private bool enableBitMaskButtonPanelControl;

        public ObservableCollection<BitMaskButtonViewModel> Buttons { get; } = new ObservableCollection<BitMaskButtonViewModel>();

        public event Action<BitMaskButtonPanelChangedEventArgs> EvtButtonChanged;

        public bool EnableBitMaskButtonPanelControl
        {
            get => enableBitMaskButtonPanelControl;
            set
            {
                enableBitMaskButtonPanelControl = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The panel of all input bits.
        /// </summary>
        public void Initialize(BitMaskButtonPanelSettings settings)
        {
            Fill(settings);
        }

        /// <summary>
        /// The simple panel of the interface board's inputs.
        /// </summary>
        public void InitializeIfb21ViewModel(BitMaskButtonPanelSettings settings)
        {
            Fill(settings);
        }

        /// <summary>
        /// The simple panel of the wireless inputs.
        /// </summary>
        public void InitializeWirelessViewModel(BitMaskButtonPanelSettings settings)
        {
            Fill(settings);
        }

        /// <summary>
        /// Shows the states of <paramref name="settings"/> on the buttons without reporting them.
        /// </summary>
        public void UpdateButtonStates(BitMaskButtonPanelSettings settings)
        {
            for (int index = 0; index < Buttons.Count && index < settings.BitMaskSettings.Count; index++)
            {
                Buttons[index].ShowState(settings.BitMaskSettings[index].BitState);
            }
        }

        private void Fill(BitMaskButtonPanelSettings settings)
        {
            Buttons.Clear();
            for (int index = 0; index < settings.BitMaskSettings.Count; index++)
            {
                Buttons.Add(new BitMaskButtonViewModel(index, settings.BitMaskSettings[index], OnButtonChanged));
            }
        }

        private void OnButtonChanged(BitMaskButtonViewModel button)
        {
            EvtButtonChanged?.Invoke(new BitMaskButtonPanelChangedEventArgs(button.Index, button.BitState));
        }
    }
}
