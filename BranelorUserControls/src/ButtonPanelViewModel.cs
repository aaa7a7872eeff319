using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace BranelorUserControls
{
    /// <summary>
    /// The buttons of one electrode array, laid out in the display grid of the array.
    /// </summary>
    public class ButtonPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// What the buttons of a panel stand for.
        /// </summary>
        public enum EnButtonPanelType
        {
            Single,
            Channels,
            OnlyMultiwells,
            Vertical,
            Channel,
            Summary,
            Selector,
            Recording,
            DataAcquisition,
            MeaButtonBoard,
            MultiPlate,
            ProgressBar,
            ActivatableByUser
        }

        private bool isEnabled = true;

        /// <summary>
        /// A panel without buttons yet; <see cref="Initialize"/> gives it those of an array.
        /// </summary>
        public ButtonPanelViewModel()
            : this(EnButtonPanelType.Single, 0, 0)
        {
        }

        public ButtonPanelViewModel(EnButtonPanelType panelType, int rows, int columns)
        {
            PanelType = panelType;
            Rows = rows;
            Columns = columns;
            Buttons = new ObservableCollection<ButtonPanelItem>();
        }

        /// <summary>
        /// Raised when the user clicked one button, or several at once.
        /// </summary>
        public event Action<ButtonPanelItem> EvtPanelButtonClicked;

        public event Action<List<ButtonPanelItem>> EvtManyPanelButtonsClicked;

        public EnButtonPanelType PanelType { get; set; }

        public int Rows { get; private set; }

        public int Columns { get; private set; }

        public ObservableCollection<ButtonPanelItem> Buttons { get; }

        /// <summary>
        /// Whether the user may click the buttons.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The size of a button in the panel's grid.
        /// </summary>
        public Size CellSize { get; set; }

        public ButtonPanelSettings Settings { get; private set; }

        /// <summary>
        /// Makes a button for every electrode of the array the settings show, in that array's
        /// display grid, with the states given per electrode ID (electrodes without one are not
        /// selected).
        /// </summary>
        public void Initialize(Size cellSize, ButtonPanelSettings settings, Dictionary<int, MeaButtonStateInfo> buttonStates,
            EnButtonPanelType panelType, bool showHardwareIDs, bool isActivatable)
        {
            CellSize = cellSize;
            Settings = settings;
            PanelType = panelType;
            MeaLayout layout = settings.MeaLayout;
            int arrayIndex = settings.MultiwellArrayIndexInDisplayArray;
            Rows = layout.DisplayGridRows(arrayIndex);
            Columns = layout.DisplayGridColumns(arrayIndex);
            Buttons.Clear();
            foreach (int hardwareID in layout.GetHardwareIDsForArray(arrayIndex))
            {
                MeaElectrode electrode = layout.GetElectrodeFromHardwareID(hardwareID);
                var button = new ButtonPanelItem(hardwareID, showHardwareIDs ? hardwareID.ToString() : electrode?.Name,
                    buttonStates.TryGetValue(electrode?.ID ?? hardwareID, out var state) ? state.ButtonState : ButtonPanelItem.EnMeaButtonState.NotSelected)
                {
                    ElectrodeID = electrode?.ID ?? hardwareID,
                    MultiwellArrayIndex = settings.IsSingleWellFromMultiwell ? settings.MultiwellArrayIndexForSingleArrayOfMultiwellMea : arrayIndex,
                    ArrayIndex = arrayIndex,
                    // A layout of one headstage carries its serial number as the name of its array.
                    SerialNumber = layout.GetSerialNumberForHWID(hardwareID) is string serial && serial.Length > 0 ? serial : layout.GetMultiwellArrayNameFromArrayIndex(arrayIndex)
                };
                Buttons.Add(button);
            }

            OnChanged(nameof(Buttons));
        }

        /// <summary>
        /// The buttons of the panel (the same as <see cref="Buttons"/>).
        /// </summary>
        public IEnumerable<ButtonPanelItem> PanelItems => Buttons;

        /// <summary>
        /// Shows the state of the button of <paramref name="electrode"/>.
        /// </summary>
        public void SetButtonSelected(MeaElectrode electrode, ButtonPanelItem.EnMeaButtonState buttonState)
        {
            ButtonPanelItem button = Buttons.FirstOrDefault(b => b.ElectrodeID == electrode.ID);
            if (button != null)
            {
                button.ButtonState = buttonState;
            }
        }

        /// <summary>
        /// The user clicked <paramref name="button"/>, setting it to <paramref name="newState"/>.
        /// </summary>
        public void ClickButton(ButtonPanelItem button, ButtonPanelItem.EnMeaButtonState newState)
        {
            button.Click(newState);
            EvtPanelButtonClicked?.Invoke(button);
        }

        /// <summary>
        /// The user set several buttons at once (e.g. a whole row) to <paramref name="newState"/>.
        /// </summary>
        public void ClickButtons(List<ButtonPanelItem> buttons, ButtonPanelItem.EnMeaButtonState newState)
        {
            foreach (ButtonPanelItem button in buttons)
            {
                button.Click(newState);
            }

            EvtManyPanelButtonsClicked?.Invoke(buttons);
        }
    }
}
