/*
 * Lets the user pick a saved experiment file from a sortable list. The view model holds the file
 * list and the selection, and its sort command calls back into the window's SortColumn with a
 * column tag. The window keeps the current sort header and its arrow adorner, and swaps them and
 * the list's sort description on each sort. Grouping by directory is requested through
 * ShowGroupHeader but applied only in OnLoaded, so it must be requested before the window loads.
 * OK or a double-click closes the dialog with a true result, and callers then read the selection
 * through the view model's getters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using CommonGui;

namespace ExperimenterMain.LoadSaveExperiment {

    public partial class DlgLoadExperiment : Window {
        /// <summary>
        /// Header that currently carries the sort arrow; null until OnLoaded or the first sort.
        /// </summary>
        private GridViewColumnHeader currentSortCol = null;
        /// <summary>
        /// Arrow shown on currentSortCol; its Direction decides whether the next click on the same
        /// column reverses the order.
        /// </summary>
        private BranelorWpfTools.UI.SortAdorner currentAdorner = null;
        private bool showGroupHeader = false;

        /// <summary>
        /// constructor
        /// </summary>
        public DlgLoadExperiment() {
            InitializeComponent();
        }

        /// <summary>
        /// do the sorting of the list
        /// </summary>
        /// <param name="columnTag"></param>
        public void SortColumn(string columnTag) {
            // Removes the old arrow and sort first, so only one header shows an arrow and the list
            // holds a single sort description.
            if (currentSortCol != null) {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(currentSortCol);
                layer.Remove(currentAdorner);
                FileInfoListView.Items.SortDescriptions.Clear();
            }

            // An unknown tag falls back to the file name header, ascending.
            GridViewColumnHeader newSortCol = FilenameHeader;
            string sortBy = "Filename";
            ListSortDirection newDir = ListSortDirection.Ascending;
            // Each column has its own starting direction: names and descriptions ascend, dates
            // descend so the newest come first.
            switch (columnTag) {
                case "FilenameColumn":
                    newSortCol = FilenameHeader;
                    sortBy = "FileName";
                    newDir = ListSortDirection.Ascending;
                    break;
                case "DescriptionColumn":
                    newSortCol = DescriptionHeader;
                    sortBy = "Description";
                    newDir = ListSortDirection.Ascending;
                    break;
                case "DateColumn":
                    newSortCol = DateHeader;
                    sortBy = "FileDate";
                    newDir = ListSortDirection.Descending;
                    break;
            }

            // Flips the direction only when the same column is already sorted in its starting
            // direction. For example, a second click on DateColumn gives Ascending, and a third
            // gives Descending again because the arrow then differs from the default.
            if (currentSortCol != null && currentSortCol.Equals(newSortCol)
                && currentAdorner.Direction == newDir)
                if (newDir == ListSortDirection.Ascending) {
                    newDir = ListSortDirection.Descending;
                }
                else if (newDir == ListSortDirection.Descending) {
                    newDir = ListSortDirection.Ascending;
                }

            currentSortCol = newSortCol;
            currentAdorner = new BranelorWpfTools.UI.SortAdorner(currentSortCol, newDir);
            AdornerLayer.GetAdornerLayer(currentSortCol).Add(currentAdorner);

            // Sorts through the ItemCollection's view, so the view model's collection keeps its
            // own order.
            FileInfoListView.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
        }

        /// <summary>
        /// show group header if asked
        /// </summary>
        /// <param name="show"></param>
        public void ShowGroupHeader(bool show) {
            // Only stored here; OnLoaded reads it, so a call after the window has loaded changes
            // nothing.
            showGroupHeader = show;
        }

        /// <summary>
        /// Every opening starts sorted by file name ascending, with the arrow on that header, until
        /// SortColumn replaces it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            FileInfoListView.Items.SortDescriptions.Clear();

            currentSortCol = FilenameHeader;
            currentAdorner = new BranelorWpfTools.UI.SortAdorner(currentSortCol, ListSortDirection.Ascending);
            AdornerLayer.GetAdornerLayer(currentSortCol).Add(currentAdorner);
            FileInfoListView.Items.SortDescriptions.Add(new SortDescription("FileName", ListSortDirection.Ascending));
            // Adds one group header per FileDirectory value when grouping was requested.
            if (showGroupHeader)
                FileInfoListView.Items.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("FileDirectory"));
        }

        /// <summary>
        /// button OK clicked
        /// </summary>
        private void OnButtonOK_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        /// <summary>
        /// A double-click on an item accepts the dialog just as OK does.
        /// </summary>
        private void OnListViewItem_DoubleClick(object sender, MouseButtonEventArgs e) {
            DialogResult = true;
        }

    }
    #region dlg view model

    /// <summary>
    /// Holds the files offered for loading and the selection; the runtime constructor takes the
    /// window so the sort command can reach SortColumn.
    /// </summary>
    public class DlgLoadExperimentViewModel : WpfTools.MVVM.ViewModelBase {
        private readonly DlgLoadExperiment dlgLoadExperiment;
        /// <summary>
        /// Directory reported while no file is selected.
        /// </summary>
        private readonly string rackFileDirectory;
        private ExperimentFileInfo selectedFileInfo;

        /// <summary>
        /// List of file that are digeable
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ExperimentFileInfo> AvailableExperimentInfos { get; set; }

        /// <summary>
        /// The selected Experiment.
        /// </summary>
        public ExperimentFileInfo SelectedFileInfo {
            get { return selectedFileInfo; }
            set {
                selectedFileInfo = value;
                // Raised for RackFileDirectory because that property's value follows the
                // selection.
                OnChanged("RackFileDirectory"); // notify UI (needed after move to LoadSaveExperimentDialog
            }
        }

        /// <summary>
        /// The focused directory
        /// </summary>
        public string RackFileDirectory {
            // With a selection, gives that file's own directory, which matters when files from
            // several folders are listed; otherwise gives the directory passed at construction.
            get {
                if (selectedFileInfo != null) {
                    return selectedFileInfo.FileDirectory;
                } else {
                    return rackFileDirectory;
                }
            }
        }

        /// <summary>
        /// error message if an error occurs
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// sorts column in listview
        /// </summary>
        public System.Windows.Input.ICommand CmdSortColumn { get; set; }

        /// <summary>
        /// Design time constructor
        /// </summary>
        public DlgLoadExperimentViewModel() {
            // Design time sample data: one made-up file and an error text, with no sort command.
            AvailableExperimentInfos = new System.Collections.ObjectModel.ObservableCollection<ExperimentFileInfo>();
            ExperimentFileInfo newFileInfo = new ExperimentFileInfo();
            newFileInfo.FileName = "TestFileName.xxxxxxxx";
            newFileInfo.Description = "Test Description for Design Mode";
            newFileInfo.FileDate = DateTime.Now;
            this.ErrorText = "Test Error Text";
            AvailableExperimentInfos.Add(newFileInfo);
        }

        /// <summary>
        /// Runtime constructor
        /// </summary>
        public DlgLoadExperimentViewModel(string rackFileDirectory, List<ExperimentFileInfo> availableExperimentFiles, DlgLoadExperiment dlg) {
            dlgLoadExperiment = dlg;
            // Copies the passed list into a new observable collection; a null list throws here.
            AvailableExperimentInfos = new System.Collections.ObjectModel.ObservableCollection<ExperimentFileInfo>(availableExperimentFiles);
            // Preselects the first file so OK without a click still yields a file; an empty list
            // sets an error message instead.
            if (AvailableExperimentInfos.Count > 0) {
                SelectedFileInfo = AvailableExperimentInfos[0];
            } else {
                ErrorText = "No Experiment Setup files found";
            }
            this.rackFileDirectory = rackFileDirectory;
            // Runs after the empty-list check and writes the same ErrorText, so a missing
            // directory's message replaces the empty-list one.
            if (!(System.IO.Directory.Exists(rackFileDirectory))) {
                ErrorText = "Directory does not exist. Change in the Options dialog";
            }
            // The command parameter is the column tag passed on to SortColumn; canSort allows
            // sorting at all times.
            CmdSortColumn = new WpfTools.MVVM.ActionCommand(o => SortCmd(o), o => canSort()); // type of myUserCommandParameter should be known in SortCmd() and canSort()
        }

        /// <summary>
        /// are there items in the list
        /// </summary>
        /// <returns></returns>
        private bool canSort() {
            return true;
        }

        /// <summary>
        /// do the sorting
        /// </summary>
        /// <param name="o"></param>
        private void SortCmd(Object o) {
            // The cast throws if the parameter is not a string.
            dlgLoadExperiment.SortColumn((string)o);
        }

        /// <summary>
        /// Gets the selected file name
        /// </summary>
        /// <returns>File Name</returns>
        public string GetFileName() {
            // Returns an empty string rather than null when nothing is selected; the two getters
            // below follow the same rule.
            if (SelectedFileInfo != null) {
                return SelectedFileInfo.FileName;
            } else {
                return string.Empty;
            }
        }

        /// <summary>
        /// returns the selected file directory
        /// </summary>
        /// <returns></returns>
        public string GetFileDirectory() {
            if (SelectedFileInfo != null) {
                return SelectedFileInfo.FileDirectory;
            } else {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the description of the Experiment setup
        /// </summary>
        public string GetDescription() {
            if (SelectedFileInfo != null) {
                return SelectedFileInfo.Description;
            } else {
                return string.Empty;
            }
        }
    }

    #endregion
}
