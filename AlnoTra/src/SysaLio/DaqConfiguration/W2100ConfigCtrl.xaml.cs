/*
 * Code-behind for the W2100 configuration control. It binds the video sync and button panel
 * sub-controls to view models held by its W2100ConfigCtrlViewModel DataContext. It also enforces
 * headstage selection rules in the list box: at least one headstage stays selected, single mode
 * allows one, and multi mode allows up to MaxTimeSlotNrForW2100MultiHeadstageMode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using AlnoTra.SysaLio.W2100VideoSync;
using BranelorUserControls;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    /// <summary>
    /// Interaction logic for W2100ConfigCtrl.xaml
    /// </summary>
    public partial class W2100ConfigCtrl : UserControl
    {
        public W2100ConfigCtrl()
        {
            this.InitializeComponent();
        }

        public void InitVideoSync()
        {
            // Casts the DataContext, so this must be called after the W2100ConfigCtrlViewModel has
            // been assigned.
            this.W2100VideoSyncConfigCtrl.DataContext = ((W2100ConfigCtrlViewModel)this.DataContext).VideoSyncViewModel;
        }

        private void OnW2100ConfigurationPanelLoaded(object sender, RoutedEventArgs e)
        {
            MeaLayoutButtonPanel.DataContext = ((W2100ConfigCtrlViewModel)this.DataContext).MultiwellButtonPanelViewModel;
        }

        private void headstagesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox d = sender as ListBox;
            // If the change removed the last selected headstage, the removed item is selected
            // again so the list never ends up empty.
            if (d != null && e.RemovedItems?.Count == 1 && d.SelectedItems.Count == 0)
            {
                    //revert removal
                    var removedItem = e.RemovedItems[0];
                    d.SelectedItems.Add(removedItem);
                    e.Handled = true;
            }

            if (((W2100ConfigCtrlViewModel)this.DataContext).IsMultiHeadstageMode == false)
            {
                if (d != null && e.AddedItems != null && e.AddedItems.Count == 1)
                {
                    //we have a single selection in a single mode
                    var addedItem = e.AddedItems[0];
                    //deselect others
                    while (d.SelectedItems.Count > 1)
                    {
                        // Removing from SelectedItems while enumerating it would throw, so the
                        // loop removes one other item per pass, breaks out and enumerates again
                        // until only the added item is left.
                        foreach (var item in d.SelectedItems)
                        {
                            if (item != addedItem)
                            {
                                d.SelectedItems.Remove(item);
                                break;
                            }
                        }
                    }
                    //lock, so no more of them....
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                //multi-mode
                if (d != null && e.AddedItems != null)
                {
                    if (e.AddedItems.Count == 1)
                    {
                        // Example: with a limit of 4, picking a fifth headstage makes the count 5,
                        // so the item just added is deselected again.
                        if (d.SelectedItems.Count > ((W2100ConfigCtrlViewModel)this.DataContext).MaxTimeSlotNrForW2100MultiHeadstageMode)
                        {
                            var itemToRemove = e.AddedItems[0];
                            foreach (var item in d.SelectedItems)
                            {
                                if (item == itemToRemove)
                                {
                                    d.SelectedItems.Remove(item);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

}
