using System;
using System.Collections.ObjectModel;
using System.Linq;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;
using WpfTools.MVVM;

namespace BranelorUserControls
{
    /// <summary>
    /// View model of a <see cref="MultiwellLayout"/>: one button panel per electrode array of the
    /// layout, whose buttons are the button states kept in the <see cref="MultiwellLayoutSettings"/>.
    /// </summary>
    public class MultiwellLayoutViewModel : ViewModelBase
    {
        private bool isArrayLayoutEnabled = true;
        private int selectedArrayIndex;

        public MultiwellLayoutViewModel()
        {
            ButtonPanels = new ObservableCollection<ButtonPanelViewModel>();
        }

        /// <summary>
        /// A layout whose button states are kept in <paramref name="settings"/>.
        /// </summary>
        public MultiwellLayoutViewModel(MultiwellLayoutSettings settings)
            : this()
        {
            Settings = settings;
        }

        /// <summary>
        /// Raised when the user changes the state of a channel's button.
        /// </summary>
        public event Action<ButtonChangedEventArgs> EvtChannelButtonChanged;

        /// <summary>
        /// Raised with the index of the electrode array the user chose.
        /// </summary>
        public event Action<int> EvtSelectedElectrodeArrayChanged;

        /// <summary>
        /// Whether the user may change the buttons; off while data acquisition runs.
        /// </summary>
        public bool IsArrayLayoutEnabled
        {
            get => isArrayLayoutEnabled;
            set
            {
                isArrayLayoutEnabled = value;
                OnChanged();
            }
        }

        public MeaLayout Layout { get; private set; }

        public MultiwellLayoutSettings Settings { get; private set; }

        public ObservableCollection<ButtonPanelViewModel> ButtonPanels { get; }

        public string Title => Settings?.Title;

        /// <summary>
        /// Builds a button panel for each array of <paramref name="layout"/> from the button states of
        /// <paramref name="settings"/>. With <paramref name="reinitialize"/> the states start anew in
        /// <paramref name="defaultState"/>; electrodes that have no state yet get it as well.
        /// </summary>
        public void InitializeLayout(bool reinitialize, MeaLayout layout, MultiwellLayoutSettings settings, ButtonPanelViewModel.EnButtonPanelType panelType, ButtonPanelItem.EnMeaButtonState defaultState)
        {
            Layout = layout;
            Settings = settings;
            ButtonPanels.Clear();
            if (reinitialize)
            {
                settings.InitButtonStates(layout, null, defaultState);
            }

            var states = settings.GetMeaButtonStates();
            for (int arrayIndex = 0; arrayIndex < layout.GetNumberOfArrays(); arrayIndex++)
            {
                var panel = new ButtonPanelViewModel(panelType, layout.DisplayGridRows(arrayIndex), layout.DisplayGridColumns(arrayIndex));
                foreach (int hardwareID in layout.GetHardwareIDsForArray(arrayIndex))
                {
                    if (!states.TryGetValue(hardwareID, out var button))
                    {
                        button = new ButtonPanelItem(hardwareID, layout.GetElectrodeFromHardwareID(hardwareID)?.Name, defaultState)
                        {
                            ElectrodeID = layout.GetElectrodeIDForArray(arrayIndex, hardwareID),
                            MultiwellArrayIndex = arrayIndex,
                            ArrayIndex = arrayIndex
                        };
                        states[hardwareID] = button;
                    }

                    button.SerialNumber = layout.GetSerialNumberForHWID(hardwareID);

                    panel.Buttons.Add(button);
                }

                panel.EvtPanelButtonClicked += OnPanelButtonClicked;
                ButtonPanels.Add(panel);
            }

            OnChanged(nameof(Layout));
            OnChanged(nameof(Title));
        }

        /// <summary>
        /// Shows no layout until one is known.
        /// </summary>
        /// <summary>
        /// Shows the single array of <paramref name="layout"/> (e.g. one well taken from a
        /// multiwell MEA), every electrode not selected, to pick electrodes from.
        /// </summary>
        public void InitializeLayoutForDisplayLayout(MeaLayout layout, ButtonPanelViewModel.EnButtonPanelType panelType)
        {
            InitializeLayout(true, layout, new MultiwellLayoutSettings(), panelType, ButtonPanelItem.EnMeaButtonState.NotSelected);
        }

        public MeaLayout GetMeaLayout() => Layout;

        /// <summary>
        /// The array shown and its display grid.
        /// </summary>
        public int GetSelectedArrayIndex() => selectedArrayIndex;

        public void SetSelectedArrayIndex(int arrayIndex)
        {
            selectedArrayIndex = arrayIndex;
            OnChanged(nameof(LayoutRows));
            OnChanged(nameof(LayoutColumns));
        }

        public int LayoutRows => Layout != null && selectedArrayIndex < Layout.GetNumberOfArrays() ? Layout.DisplayGridRows(selectedArrayIndex) : 0;

        public int LayoutColumns => Layout != null && selectedArrayIndex < Layout.GetNumberOfArrays() ? Layout.DisplayGridColumns(selectedArrayIndex) : 0;

        /// <summary>
        /// Sets every button selected, or not.
        /// </summary>
        public void ResetButtonPanelStates(bool selected)
        {
            foreach (var button in ButtonPanels.SelectMany(panel => panel.Buttons))
            {
                button.ButtonState = selected ? ButtonPanelItem.EnMeaButtonState.Selected : ButtonPanelItem.EnMeaButtonState.NotSelected;
            }
        }

        private void OnPanelButtonClicked(ButtonPanelItem button)
        {
            EvtChannelButtonChanged?.Invoke(new ButtonChangedEventArgs(button.HardwareID, Layout.GetHardwareIDWithoutOffset(button.HardwareID), button.SerialNumber, button.ButtonState));
        }

        public void InitNotSetLayout(ButtonPanelViewModel.EnButtonPanelType panelType)
        {
            Layout = null;
            ButtonPanels.Clear();
            ButtonPanels.Add(new ButtonPanelViewModel(panelType, 0, 0));
            OnChanged(nameof(Layout));
        }

        /// <summary>
        /// Shows the state of a channel on its button: a selected channel is selected, any other
        /// state is not.
        /// </summary>
        public void SetButtonSelected(int arrayIndex, int hardwareID, ChannelStateMap.EnChannelState channelState)
        {
            SetButtonSelected(arrayIndex, hardwareID, channelState == ChannelStateMap.EnChannelState.Selected
                ? ButtonPanelItem.EnMeaButtonState.Selected
                : ButtonPanelItem.EnMeaButtonState.NotSelected);
        }

        public void SetButtonSelected(int arrayIndex, int hardwareID, ButtonPanelItem.EnMeaButtonState buttonState)
        {
            if (arrayIndex < 0 || arrayIndex >= ButtonPanels.Count)
            {
                return;
            }

            var button = ButtonPanels[arrayIndex].Buttons.FirstOrDefault(b => b.HardwareID == hardwareID);
            if (button != null)
            {
                button.ButtonState = buttonState;
            }
        }
    }
}
