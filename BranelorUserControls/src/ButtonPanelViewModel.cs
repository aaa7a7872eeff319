using System.Collections.ObjectModel;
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
            Vertical
        }

        public ButtonPanelViewModel(EnButtonPanelType panelType, int rows, int columns)
        {
            PanelType = panelType;
            Rows = rows;
            Columns = columns;
            Buttons = new ObservableCollection<ButtonPanelItem>();
        }

        public EnButtonPanelType PanelType { get; }

        public int Rows { get; }

        public int Columns { get; }

        public ObservableCollection<ButtonPanelItem> Buttons { get; }
    }
}
