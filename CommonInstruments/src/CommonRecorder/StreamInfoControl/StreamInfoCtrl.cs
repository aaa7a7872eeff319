using System.Windows.Controls;

namespace CommonInstruments.CommonRecorder.StreamInfoControl
{
    /// <summary>
    /// The list of the streams the recorder records, over a <see cref="StreamInfoCtrlViewModel"/>
    /// that its owner sets as DataContext: a plain control that shows each stream's entry.
    /// </summary>
    public class StreamInfoCtrl : UserControl
    {
        public StreamInfoCtrl()
        {
            var list = new ItemsControl();
            list.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(StreamInfoCtrlViewModel.StreamInfoCollection)));
            Content = list;
        }
    }
}
