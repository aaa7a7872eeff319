using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WpfTools.MVVM;

namespace BranelorUserControls.DisplayLayoutControl
{
    /// <summary>
    /// The grid of a display layout being edited; the cells it is given are kept in the settings.
    /// </summary>
    public class DisplayLayoutViewModel : ViewModelBase
    {
        private readonly DisplayLayoutSettings settings;

        public DisplayLayoutViewModel(DisplayLayoutSettings settings)
        {
            this.settings = settings ?? new DisplayLayoutSettings();
        }

        public int Rows
        {
            get => settings.Rows;
            set
            {
                settings.Rows = value;
                OnChanged();
            }
        }

        public int Columns
        {
            get => settings.Columns;
            set
            {
                settings.Columns = value;
                OnChanged();
            }
        }

        public ObservableCollection<DisplayLayoutItem> LayoutItems { get; } = new ObservableCollection<DisplayLayoutItem>();

        public void SetLayout(int rows, int columns, List<DisplayLayoutItem> items)
        {
            Rows = rows;
            Columns = columns;
            LayoutItems.Clear();
            foreach (var item in items)
            {
                LayoutItems.Add(item);
            }

            settings.DisplayLayoutItems = items.ToList();
        }

        public List<DisplayLayoutItem> GetLayoutItems()
        {
            return LayoutItems.ToList();
        }

        public int GetNumberOfNonEmptyChannels()
        {
            return LayoutItems.Count(item => !item.IsEmpty);
        }
    }
}
