using ExampleUserControls.Utilities;

namespace BranelorDisplayControls
{
    /// <summary>
    /// The trace of one slot of an overview display: where it stands in the layout, the channel it
    /// shows (hardware ID -1 for an empty slot) and the channel's data.
    /// </summary>
    public class ChannelTraceViewModel : TraceViewModel
    {
        public ChannelTraceViewModel(DisplayIdent displayIdent, string label)
            : base(displayIdent.HardwareID, label, new[] { "Data" })
        {
            DisplayIdent = displayIdent;
        }

        public DisplayIdent DisplayIdent { get; }

        public DataSeries Data => RenderableSeriesViewModels[0].DataSeries;
    }
}
