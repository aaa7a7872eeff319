using GalteLio.IPC.VideoSync;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    /// <summary>
    /// View model for the video sync dialog; Initialize must be called before the host name or
    /// commands are used, as they dereference the RemoteVideoSync.
    /// </summary>
    public class DlgVideoSyncViewModel : WpfTools.MVVM.ViewModelBase
    {
        /// <summary>   Manages the business logic for the VideoSync communication. </summary>
        private RemoteVideoSync remoteVideoSync;

        private string statusString;
        /// <summary>Human-readable string for the current state of communication.</summary>
        public string StatusString
        {
            get => statusString;
            set
            {
                statusString = value;
                OnChanged(nameof(StatusString));
            }
        }

        /// <summary>Text that the user entered into the dialog. To be used as host name for the Remote VideoSync.</summary>
        private string userEnteredHostname;
        /// <summary>Text that the user entered into the dialog. To be used as host name for the Remote VideoSync.</summary>
        public string UserEnteredHostname
        {
            get => userEnteredHostname;
            set
            {
                // Renaming between "localhost" and this machine's name counts as the same host and
                // does not restart the client.
                if (IsHostnameDifferenceSignificant(userEnteredHostname, value))
                {
                    userEnteredHostname = value;
                    // Starting the client runs off the UI thread; the new host name is stored
                    // before the task starts.
                    System.Threading.Tasks.Task.Run(() => remoteVideoSync.StartClient(userEnteredHostname));
                }
            }
        }

        private Branelor.VideoControl.Sync.CommunicationLog log;
        /// <summary>Communication log of VideoSync</summary>
        public Branelor.VideoControl.Sync.CommunicationLog Log
        {
            get => log;
            set
            {
                log = value;
                OnChanged(nameof(Log));
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<string> availableHostNames;
        /// <summary>List of host names known for the remote VideoSync.</summary>
        public System.Collections.ObjectModel.ObservableCollection<string> AvailableHostNames
        {
            get => availableHostNames;
            set
            {
                availableHostNames = value;
                OnChanged(nameof(AvailableHostNames));
            }
        }

        private string selectedHostname;
        /// <summary>Host name which was selected by the user from the list of available host names.</summary>
        public string SelectedHostname
        {
            get => selectedHostname;
            set
            {
                selectedHostname = value;
                OnChanged(nameof(SelectedHostname));
            }
        }

        public System.Windows.Input.ICommand CmdTestConnection { get; set; }
        public System.Windows.Input.ICommand CmdSaveLog { get; set; }

        /// <summary> Constructs a new view model with empyt/inactive communication log. </summary>
        public DlgVideoSyncViewModel()
        {
            CmdTestConnection = new WpfTools.MVVM.ActionCommand(
                obj => { ExecuteTest(obj); },
                obj => { return true; });

            CmdSaveLog = new WpfTools.MVVM.ActionCommand(
                obj => SaveLog(obj),
                obj => { return true; });

            // Assigned to the field without notification because no binding exists yet during
            // construction.
            log = new Branelor.VideoControl.Sync.CommunicationLog();

            AvailableHostNames = new System.Collections.ObjectModel.ObservableCollection<string>();
            AvailableHostNames.Add("Localhost");

            SelectedHostname = "Localhost";
            // Set through the field so the setter does not start a client before Initialize has
            // supplied one.
            userEnteredHostname = SelectedHostname;

            StatusString = "Disconnected";
        }

        /// <summary>
        /// Fills the dialog with content.
        /// The RemoteVideoSync must belong to the same IPC instance to get valid data for state and communication log.
        /// </summary>
        public void Initialize(IRemoteSyncDialog dlg, RemoteVideoSync videoSync)
        {
            remoteSyncDialog = dlg;

            remoteVideoSync = videoSync;

            // Subscriptions made here are released in Finish.
            remoteVideoSync.EvtState += RemoteVideoSync_OnStateChange;
            remoteVideoSync.Log.CollectionChanged += Log_CollectionChanged;

            // Shares the remote's collection, so hosts added to it also appear in the drop-down.
            AvailableHostNames = videoSync.KnownHostnames;
            SelectedHostname = videoSync.ServerHostName;

            StatusString = remoteVideoSync.State.ToString();
            log = remoteVideoSync.Log;

            OnChanged(nameof(Log));
        }

        /// <summary>
        /// Case-insensitive; both arguments must be non-null or Equals throws.
        /// </summary>
        private bool IsHostnameDifferenceSignificant(string hostname1, string hostname2)
        {
            // Decide wether a difference concerns the host of interest
            // If, e.g. we are on 'localhost' ignore the difference to the machine name
            if (hostname1.Equals(hostname2, StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (hostname1.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) && hostname2.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (hostname2.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) && hostname1.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase))
                return false;

            return true;
        }

        /// <summary>
        /// May be raised on a worker thread, so collection additions are marshalled to the UI
        /// dispatcher.
        /// </summary>
        private void RemoteVideoSync_OnStateChange(object sender, RemoteVideoSync.StateEventArgs e)
        {
            StatusString = e.State.ToString();
            switch (e.State)
            {
                case RemoteVideoSync.enState.Connected:
                    // Both lists are checked because AvailableHostNames may be a different
                    // collection if Initialize was not called.
                    if (!remoteVideoSync.KnownHostnames.Contains(remoteVideoSync.ServerHostName, StringComparer.InvariantCultureIgnoreCase))
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { remoteVideoSync.KnownHostnames.Add(remoteVideoSync.ServerHostName); }));
                    if (!AvailableHostNames.Contains(remoteVideoSync.ServerHostName, StringComparer.InvariantCultureIgnoreCase))
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { AvailableHostNames.Add(remoteVideoSync.ServerHostName); }));
                    break;
            }
        }

        private IRemoteSyncDialog remoteSyncDialog;

        private void Log_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            remoteSyncDialog.UpdateLog();
        }

        /// <summary>
        /// Called when the window closes, so state and log changes no longer reach a closed
        /// dialog.
        /// </summary>
        public void Finish()
        {
            if (remoteVideoSync != null)
                remoteVideoSync.EvtState -= RemoteVideoSync_OnStateChange;
            if (remoteVideoSync?.Log != null)
                remoteVideoSync.Log.CollectionChanged -= Log_CollectionChanged;
        }

        private void ExecuteTest(object obj)
        {
            System.Threading.Tasks.Task.Run(() => remoteVideoSync.ExecuteTest());
        }

        /// <summary>
        /// Saves Log as .txt file on the disk.
        /// </summary>
        private void SaveLog(object obj)
        {
            // Returns without writing if the user cancels.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save Log File",
                Filter = "Text File (*.txt)|*.txt"
            };

            if (dlg.ShowDialog() == true)
            {
                string logString = remoteVideoSync.Log.ToString();
                System.IO.File.WriteAllText(dlg.FileName, logString);
            }
        }
    }

    /// <summary>
    /// Interaction logic for DlgVideoSync.xaml
    /// </summary>
    public partial class DlgVideoSync : Window, IRemoteSyncDialog
    {
        public DlgVideoSync(RemoteVideoSync remote)
        {
            InitializeComponent();

            (DataContext as DlgVideoSyncViewModel)?.Initialize(this, remote);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on the UI thread because log changes can arrive from other threads; keeps the last
        /// entry visible.
        /// </summary>
        public void UpdateLog()
        {
            // Signal to UI-Thread
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LogBox.Items.MoveCurrentToLast();
                LogBox.ScrollIntoView(LogBox.Items.CurrentItem);
            }));
        }

        /// <summary>
        /// Dialog is about to be closed in a user-triggered fashion (e.g. close button, Alt-F4)
        /// and stop logging updates which probably won't arrive...
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (DataContext as DlgVideoSyncViewModel)?.Finish();
        }
    }
}
