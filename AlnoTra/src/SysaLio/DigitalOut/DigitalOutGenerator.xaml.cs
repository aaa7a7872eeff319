/*
 * Lets the user hold Left Ctrl and click the last column of each data grid to mark runs of
 * consecutive rows as groups. Each group shows as one merged cell that holds an editable repeat
 * count. Each grid's Tag is an index into the view model's stimulus list, and the handlers edit
 * that stimulus's Groups in place, with grid row r standing for group index r - 1. A group starts
 * open, with only Begin set, and later clicks close, grow, shrink or remove it. After each change
 * the layout is invalidated so QueryCoveredRange merges the cells again, and the display view
 * model rebuilds its entry for that index.
 */
using Branelor.DeviceTools;
using BranelorDisplayControls.DigitalOutGeneratorDisplay;
using GalteLio.Parameter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfTools.MVVM;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace AlnoTra.SysaLio.DigitalOut
{
    public partial class DigitalOutGenerator : UserControl
    {
        public DigitalOutGenerator()
        {
            // Registers this assembly with the grid resource wrapper before InitializeComponent
            // loads the XAML.
            GridResourceWrapper.SetResources(Assembly.GetExecutingAssembly());
            InitializeComponent();
        }

        private void myGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Plain clicks return at once and are left to the grid untouched.
            if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                return;
            var grid = sender as SfDataGrid;
            var visualContainer = grid.GetVisualContainer();
            var selectedRow = visualContainer.PointToCellRowColumnIndex(e.GetPosition(visualContainer));

            // Only the last column, which holds the merged repeat cells, reacts.
            if (selectedRow.ColumnIndex < visualContainer.ColumnCount - 1)
                return;

            // Grid row 0 and rows past the last are ignored; from here on RowIndex - 1 is the
            // clicked group index.
            if (selectedRow.RowIndex < 1 || selectedRow.RowIndex > SelectionHelper.GetLastRowIndex(grid)) 
                return;

            int i = (int)grid.Tag;

            var groups = (DataContext as DigitalOutGeneratorViewModel).GetStimulusInfos()[i].Groups;

            foreach (var group in groups)
            {
                // Clicking the row right after an open group's Begin closes it as a two-row group.
                // For example, with Begin 2, a click on grid row 4 gives index 3 and End 3. Other
                // clicks skip the open group here.
                if(group.End == null)
                {
                    if (selectedRow.RowIndex - 1 - group.Begin == 1)
                    {
                        group.End = selectedRow.RowIndex - 1;
                        visualContainer.InvalidateMeasureInfo();
                        (DigitalOutDisplay.DataContext as DigitalOutGeneratorDisplayViewModel).CreateVM(i);
                        return;
                    }
                    else
                        continue;
                }
                else if(selectedRow.RowIndex - 1 - group.End == 1)
                {
                    // Clicking the row just below a closed group grows it by one, unless another
                    // group begins there. For example, Begin 2 and End 3 with a click on grid row
                    // 5 gives End 4.
                    if (groups.All(g => g.Begin != selectedRow.RowIndex - 1))
                    {
                        // The old merged range is removed with the bounds from before End changes.
                        grid.RemoveRange(new CoveredCellInfo(visualContainer.ColumnCount - 1, visualContainer.ColumnCount - 1, group.Begin + 1, group.End.Value + 1));
                        group.End = selectedRow.RowIndex - 1;
                        visualContainer.InvalidateMeasureInfo();
                        (DigitalOutDisplay.DataContext as DigitalOutGeneratorDisplayViewModel).CreateVM(i);
                        return;
                    }
                }
                else if(selectedRow.RowIndex - 1 - group.End == -1)
                {
                    // Clicking a group's last row shrinks it by one. If that row is also Begin,
                    // the group had two rows and is removed, so this handler never leaves a closed
                    // one-row group.
                    grid.RemoveRange(new CoveredCellInfo(visualContainer.ColumnCount - 1, visualContainer.ColumnCount - 1, group.Begin + 1, group.End.Value + 1));
                    if (group.Begin == selectedRow.RowIndex - 1)
                    {
                        groups.Remove(group);
                        visualContainer.InvalidateMeasureInfo();
                        (DigitalOutDisplay.DataContext as DigitalOutGeneratorDisplayViewModel).CreateVM(i);
                        return;
                    }
                    group.End = selectedRow.RowIndex - 1;
                    visualContainer.InvalidateMeasureInfo();
                    (DigitalOutDisplay.DataContext as DigitalOutGeneratorDisplayViewModel).CreateVM(i);
                    return;
                }
            }

            foreach (var group in groups)
            {
                // Clicks on a group's rows or the row just above it start nothing. An open group
                // fails this test, because comparing with a null End is false, so it is dropped
                // and the new click becomes the open start instead.
                if (selectedRow.RowIndex - 1 >= group.Begin - 1 && selectedRow.RowIndex - 1 <= group.End)
                    return;
                else if (!group.End.HasValue)
                {
                    groups.Remove(group);
                    break;
                }
            }

            groups.Add(new GroupInfo(selectedRow.RowIndex - 1, null, null));
        }

        private void myGrid_QueryCoveredRange(object sender, GridQueryCoveredRangeEventArgs e)
        {
            var grid = sender as SfDataGrid;
            int i = (int)grid.Tag;
            var groups = (DataContext as DigitalOutGeneratorViewModel).GetStimulusInfos()[i].Groups;
            if(groups != null)
            {
                var visualContainer = grid.GetVisualContainer();
                foreach (var group in groups)
                {
                    // Rows Begin + 1 to End + 1 of the last column merge into one cell; an open
                    // group has no End, so its row never merges.
                    if (e.RowColumnIndex.ColumnIndex == visualContainer.ColumnCount - 1 && e.RowColumnIndex.RowIndex >= group.Begin + 1 && e.RowColumnIndex.RowIndex <= group.End + 1)
                    {
                        e.Range = new CoveredCellInfo(e.RowColumnIndex.ColumnIndex, e.RowColumnIndex.ColumnIndex, group.Begin + 1, group.End.Value + 1);
                        e.Handled = true;
                    }
                }
            }
        }

        private void myGrid_CurrentCellEndEdit(object sender, CurrentCellEndEditEventArgs args)
        {
            var grid = sender as SfDataGrid;
            (DigitalOutDisplay.DataContext as DigitalOutGeneratorDisplayViewModel).CreateVM((int)grid.Tag);
            // Every row's unbound value is queried again, so all rows of a group show the new
            // Repeat.
            int lastRowIndex = SelectionHelper.GetLastRowIndex(grid);
            for (int rowIndex = 0; rowIndex <= lastRowIndex; rowIndex++)
            {
                var record = SelectionHelper.GetRecordAtRowIndex(grid, rowIndex);
                GridHelper.UpdateUnboundColumns(grid, record);
            }
            grid.GetVisualContainer().InvalidateMeasureInfo();
        }

        private void myGrid_CurrentCellDropDownSelectionChanged(object sender, CurrentCellDropDownSelectionChangedEventArgs args)
        {
            var grid = sender as SfDataGrid;
            (DigitalOutDisplay.DataContext as DigitalOutGeneratorDisplayViewModel).CreateVM((int)grid.Tag);
        }

        private void myGrid_QueryUnboundColumnValue(object sender, GridUnboundColumnEventsArgs e)
        {
            var grid = sender as SfDataGrid;
            int rowIndex = GridIndexResolver.ResolveToRowIndex(grid, e.Record);
            int i = (int)grid.Tag;
            var groups = (DataContext as DigitalOutGeneratorViewModel).GetStimulusInfos()[i].Groups;
            if (e.UnBoundAction == UnBoundActions.CommitData)
            {
                foreach(var group in groups)
                {
                    if(group.Begin <= rowIndex - 1 && group.End >= rowIndex - 1)
                    {
                        // A numeric entry such as "12" sets Repeat to 12, a non-numeric one leaves
                        // Repeat as it was, and an empty one clears it to null; rows outside all
                        // groups store nothing.
                        if (!string.IsNullOrEmpty(e.Value.ToString()))
                        {
                            try
                            {
                                int result;

                                if (int.TryParse(e.Value.ToString(), out result))
                                    group.Repeat = result;
                            }
                            catch (Exception)
                            {
                                return;
                            }
                        }
                        else
                            group.Repeat = null;
                        return;
                    }
                }
            }
            else if (e.UnBoundAction == UnBoundActions.QueryData)
            {
                foreach (var group in groups)
                {
                    if (group.Begin <= rowIndex - 1 && group.End >= rowIndex - 1)
                    {
                        e.Value = group.Repeat;
                        return;
                    }
                }
                // Rows outside every group, and rows of an open group, show an empty cell.
                e.Value = string.Empty;
            }
        }
    }
}
