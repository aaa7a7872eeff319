/*
 * Code-behind for a WPF dialog where input channels are dragged from input list views onto slots
 * of two output list views, choosing the source channel of each analog output. A left-button press
 * on an input list starts a drag carrying the hit list item and its ChannelInfo. A drop on an
 * output list finds the target slot and passes both to HandleOutPortChannelChange, which updates
 * the view model's collections and raises its source-changed callback. A routed command on an
 * output list clears a slot by assigning the invalid channel. GetData is the shared hit test that
 * maps a mouse position to a list item and its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.Annotations;

namespace AlnoTra.SysaLio.ScuAnalogOutDialog
{
    /// <summary>
    /// Interaction logic for DlgScuAnalogOut.xaml
    /// </summary>
    public partial class DlgScuAnalogOut
    {
        public DlgScuAnalogOut()
        {
            InitializeComponent();
            // Preview routing lets the dialog see Escape before a focused child control handles
            // it.
            PreviewKeyDown += HandleKeyDown;
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        /// <summary>
        /// View model.
        /// </summary>
        public DlgScuAnalogOutViewModel ViewModel
        {
            // The view model is held as DataContext, so the XAML bindings and this code share one
            // instance; the cast throws if DataContext holds some other type.
            get => (DlgScuAnalogOutViewModel) DataContext;
            set => DataContext = value;
        }

        #region List View of Input channels

        private void OnInChannelList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListView source = sender as ListView;

            // A press outside every item gives null and starts no drag.
            var hitTestResult = GetData(source, e.GetPosition(source));
            if (hitTestResult == null) return;

            var dragData = Tuple.Create(hitTestResult.Item1, (DlgScuAnalogOutViewModel.ChannelInfo) hitTestResult.Item2);

            // DoDragDrop blocks until the drag ends, so the selection reset below runs after any
            // drop handler has finished.
            DragDrop.DoDragDrop(source, dragData, DragDropEffects.Move);
            InListView1.UnselectAll();
            InListView2.UnselectAll();
            InListView3.UnselectAll();
            InListView4.UnselectAll();
            OutListView1.UnselectAll();
            OutListView2.UnselectAll();
        }


        #endregion

        #region List View of Output ports


        private void OnOutChannelLabelDrop1(object sender, DragEventArgs e)
        {
            HandleListViewOnDrop(sender, e, 0);
        }

        private void OnOutChannelLabelDrop2(object sender, DragEventArgs e)
        {
            HandleListViewOnDrop(sender, e, 1);
        }
        /// <summary>
        /// The index is 0 for OutListView1 and 1 for OutListView2; a drop that misses every item,
        /// or carries anything but the tuple built at drag start, changes nothing.
        /// </summary>
        private void HandleListViewOnDrop(object sender, DragEventArgs e, int outChannelListIndex)
        {
            // Find item that is dropped on
            ListView source = sender as ListView;
            var hitTestResult = GetData(source, e.GetPosition(source));

            if (hitTestResult != null)
            {
                // Retrieve the item at that position
                var dropData = Tuple.Create(hitTestResult.Item1, (DlgScuAnalogOutViewModel.ExtendedChannelInfo) hitTestResult.Item2);

                // Retrieve the dragged item
                var dragData = e.Data.GetData(typeof(Tuple<ListViewItem, DlgScuAnalogOutViewModel.ChannelInfo>))
                    as Tuple<ListViewItem, DlgScuAnalogOutViewModel.ChannelInfo>;

                // And then apply the changes
                if (dragData == null) return;
                HandleOutPortChannelChange(outChannelListIndex, dropData.Item2, dragData.Item2);
            }
        }

        private void OnOutChannelLabelKeyDown(object sender, ExecutedRoutedEventArgs e)
        {
            ListView source = e.Source as ListView;
            if (source == null) return;
            
            var outChannelListIndex = -1;
            if (source.Name == "OutListView1")
                outChannelListIndex = 0;
            else if (source.Name == "OutListView2")
                outChannelListIndex = 1;
            else
                return;

            var originalSource = e.OriginalSource as ListViewItem;
            // A command raised from a list item clears that item's slot; otherwise the list's
            // current selection is used, which is null when nothing is selected.
            var dropData = originalSource is null ? (DlgScuAnalogOutViewModel.ExtendedChannelInfo)source.SelectedItem : (DlgScuAnalogOutViewModel.ExtendedChannelInfo)originalSource.Content; 

            // And then apply the changes
            if (dropData != null)
            {
                // Clearing is an ordinary assignment of the invalid channel, so the previous input
                // channel is unmarked and the callback receives the invalid channel's source ID.
                HandleOutPortChannelChange(outChannelListIndex, dropData, DlgScuAnalogOutViewModel.ChannelInfo.MakeInvalidChannel());
            }
        }

        private void OnOutChannelLabelCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        private void HandleOutPortChannelChange(int outChannelListIndex, DlgScuAnalogOutViewModel.ExtendedChannelInfo dropChannelInfo, DlgScuAnalogOutViewModel.ChannelInfo dragChannelInfo)
        {
            // A slot that held a real channel releases it: the equal input entry, matched by
            // headstage and source channel ID, is unmarked so it no longer shows as in use.
            if (dropChannelInfo.ChannelInfo.Equals(DlgScuAnalogOutViewModel.ChannelInfo.MakeInvalidChannel()) == false)
            {
                var res = FindSelectedInChannelListViewAndItem(dropChannelInfo.ChannelInfo);
                ViewModel.InChannelLists[res.Item1][res.Item2].IsSelected = false;
            }

            // Index is 1-based, hence Index-1. The slot gets a new ExtendedChannelInfo holding a
            // copy of the dragged channel with IsSelected false, and setting through the indexer
            // makes the ObservableCollection raise a replace notification.
            ViewModel.OutChannelLists[outChannelListIndex][dropChannelInfo.Index-1] = new DlgScuAnalogOutViewModel.ExtendedChannelInfo(
                dropChannelInfo.Index, 
                new DlgScuAnalogOutViewModel.ChannelInfo(
                    dragChannelInfo.HeadstageID, 
                    dragChannelInfo.SourceChannelID, dragChannelInfo.Label, false));
            // The dragged object is the input list's own entry, so this marks that input channel
            // as assigned.
            dragChannelInfo.IsSelected = true;

            // Output IDs are flattened at 32 per list: list 1, slot Index 5 gives 1*32 + 5 - 1 =
            // 36.
            ViewModel.SetAnalogOutSource(outChannelListIndex*32 + dropChannelInfo.Index-1, dragChannelInfo.SourceChannelID);
        }

        /// <summary>
        /// Linear search over all input lists for the first entry equal to channelInfo, returning
        /// its list index and position, or null when none matches.
        /// </summary>
        private Tuple<int, int> FindSelectedInChannelListViewAndItem(DlgScuAnalogOutViewModel.ChannelInfo channelInfo)
        {
            for (var i = 0; i < ViewModel.InChannelLists.Count; ++i)
            {
                var channelInfos = ViewModel.InChannelLists[i];
                for (var j = 0; j < channelInfos.Count; ++j)
                {
                    if (channelInfos[j].Equals(channelInfo))
                    {
                        return Tuple.Create(i, j);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Climbs from the hit-tested element up the visual tree to the item container, and returns
        /// that container with its data item. Returns null when nothing is hit or when the climb
        /// reaches the ListView first.
        /// </summary>
        [CanBeNull]
        private static Tuple<ListViewItem, object> GetData(ListView source, Point point)
        {
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                // ItemFromContainer returns UnsetValue for elements that are not item containers,
                // such as text inside a row, so each pass moves up one parent.
                while (data == DependencyProperty.UnsetValue)
                {
                    data = source.ItemContainerGenerator.ItemFromContainer(element);
                    if (data == DependencyProperty.UnsetValue)
                        element = VisualTreeHelper.GetParent(element) as UIElement;

                    if (element == source)
                        return null;
                }
                if (data != DependencyProperty.UnsetValue)
                    return Tuple.Create((ListViewItem) element, data);
            }
            return null;
        }
    }
}
