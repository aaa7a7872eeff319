// Stand-in for Syncfusion's SfDataGrid (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry
// serves: a plain control that keeps its records, columns, merged ranges and settings, draws
// nothing, and asks its owner for merged ranges and unbound values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    public class SfDataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid));

        public static readonly DependencyProperty RowHeaderContentProperty =
            DependencyProperty.Register(nameof(RowHeaderContent), typeof(object), typeof(SfDataGrid));

        private readonly List<CoveredCellInfo> coveredRanges = new List<CoveredCellInfo>();

        public SfDataGrid()
        {
            VisualContainer = new VisualContainer(this);
        }

        public event EventHandler<CurrentCellDropDownSelectionChangedEventArgs> CurrentCellDropDownSelectionChanged;

        public event EventHandler<CurrentCellEndEditEventArgs> CurrentCellEndEdit;

        public event EventHandler<GridQueryCoveredRangeEventArgs> QueryCoveredRange;

        public event EventHandler<GridUnboundColumnEventsArgs> QueryUnboundColumnValue;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object RowHeaderContent
        {
            get => GetValue(RowHeaderContentProperty);
            set => SetValue(RowHeaderContentProperty, value);
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        public DataTemplate RowHeaderCellTemplate { get; set; }

        public GridLinesVisibility GridLinesVisibility { get; set; }

        public bool AutoGenerateColumns { get; set; }

        public EditTrigger EditTrigger { get; set; }

        public bool AllowEditing { get; set; }

        public bool AllowResizingColumns { get; set; }

        public GridLengthUnitType ColumnSizer { get; set; }

        public bool CanCommitEdit { get; set; }

        public double HeaderRowHeight { get; set; }

        public double RowHeight { get; set; }

        public ScrollMode ScrollMode { get; set; }

        public double RowHeaderWidth { get; set; }

        public GridSelectionMode SelectionMode { get; set; }

        public NavigationMode NavigationMode { get; set; }

        public GridSelectionUnit SelectionUnit { get; set; }

        public bool ShowRowHeader { get; set; }

        internal VisualContainer VisualContainer { get; }

        /// <summary>
        /// The records of the items, in order.
        /// </summary>
        internal IList Records => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>
        /// The ranges of cells shown merged.
        /// </summary>
        public IReadOnlyList<CoveredCellInfo> CoveredRanges => coveredRanges;

        /// <summary>
        /// Asks the owner whether the cell is part of a merged range, and keeps the range.
        /// </summary>
        public CoveredCellInfo GetCoveredRange(RowColumnIndex rowColumnIndex)
        {
            var args = new GridQueryCoveredRangeEventArgs(rowColumnIndex);
            QueryCoveredRange?.Invoke(this, args);
            if (args.Handled && args.Range != null)
            {
                coveredRanges.Add(args.Range);
            }

            return args.Handled ? args.Range : null;
        }

        public void RemoveRange(CoveredCellInfo range)
        {
            coveredRanges.RemoveAll(r => r.Left == range.Left && r.Right == range.Right && r.Top == range.Top && r.Bottom == range.Bottom);
        }

        /// <summary>
        /// Asks the owner for the unbound value of the record.
        /// </summary>
        public object QueryUnboundValue(object record)
        {
            var args = new GridUnboundColumnEventsArgs(UnBoundActions.QueryData, record, null);
            QueryUnboundColumnValue?.Invoke(this, args);
            return args.Value;
        }

        /// <summary>
        /// Hands the value the user typed into the unbound cell of the record to the owner.
        /// </summary>
        public void CommitUnboundValue(object record, object value)
        {
            QueryUnboundColumnValue?.Invoke(this, new GridUnboundColumnEventsArgs(UnBoundActions.CommitData, record, value));
        }

        public void EndEdit(RowColumnIndex rowColumnIndex)
        {
            CurrentCellEndEdit?.Invoke(this, new CurrentCellEndEditEventArgs(rowColumnIndex));
        }

        public void SelectDropDownItem(object selectedItem)
        {
            CurrentCellDropDownSelectionChanged?.Invoke(this, new CurrentCellDropDownSelectionChangedEventArgs(selectedItem));
        }
    }
}
