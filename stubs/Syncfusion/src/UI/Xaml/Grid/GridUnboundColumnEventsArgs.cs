// Stand-in for Syncfusion's GridUnboundColumnEventsArgs (Syncfusion.UI.Xaml.Grid, WPF data grid),
// which no registry serves: asks for (QueryData) or hands on (CommitData) the value of an unbound
// cell of a record.
using System;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridUnboundColumnEventsArgs : EventArgs
    {
        public GridUnboundColumnEventsArgs(UnBoundActions unBoundAction, object record, object value)
        {
            UnBoundAction = unBoundAction;
            Record = record;
            Value = value;
        }

        public UnBoundActions UnBoundAction { get; }

        public object Record { get; }

        public object Value { get; set; }
    }
}
