/*
 * Connects W2100 video-sync settings with the device data source and an optional remote sync link.
 * A new frame rate or enable flag is written into the settings object and then sent to the data
 * source through ConfigureVideoSync. Reading EnableVideoSynchronization queries the data source
 * and, as a side effect, updates IsVideoSyncSupported and the error text. Once
 * SetRemoteVideoSyncCommunicator supplies a RemoteVideoSync, its state events set remote
 * availability and remote control, and its enable and frame-rate commands override local values
 * while remote control is on. IsVideoSyncConfigurable combines four flags, and its change is
 * announced whenever any of them is set.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using JaldeVia;
using Branelor.DeviceTools;
using GalteLio.IPC.VideoSync;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    internal class W2100VideoSyncConfigCtrlViewModel : ViewModelBase
    {
        private readonly DataSource _dataSource;
        private readonly int _instanceIndex;
        private RemoteVideoSync _remote;

        private bool _isRemoteEnabled;
        private bool _isRemoteAvailable;
        private bool _isVideoSyncSupported;
        private bool _isAcquisitionRunning;
        private W2100VideoSyncSettings _settings;
        private string _videoSyncSupportedError;
        private ICommand _openRemoteLog;

        private W2100VideoDigInOutAssignmentCollection digInOutAssignment;
        private W2100VideoDigInOutAssignmentViewModel _digInOutAssignmentViewModel;

        public W2100VideoSyncSettings VideoSyncSettings
        {
            get => _settings;
            set => _settings = value;
        }

        public string VideoSyncSupportedError
        {
            get => _videoSyncSupportedError;
            set => _videoSyncSupportedError = value;
        }

        /// <summary>
        /// Returns the static list held by the settings class, so every instance shows the same
        /// frame-rate choices.
        /// </summary>
        public ObservableCollection<int> AvailableVideoFrameRates => W2100VideoSyncSettings.AvailableFrameRates;

        public bool IsVideoSyncSupported
        {
            get => _isVideoSyncSupported; 
            set
            {
                _isVideoSyncSupported = value;
                OnChanged(nameof(IsVideoSyncSupported));
                OnChanged(nameof(IsVideoSyncConfigurable));
            }
        }

        /// <summary>
        /// Local editing needs all four conditions. For example, a Connected state sets both remote
        /// flags to true, so this is false until the user turns remote control off.
        /// </summary>
        public bool IsVideoSyncConfigurable => IsVideoSyncSupported && 
                                               !IsDataAcquisitionRunning && 
                                               IsRemoteSyncAvailable && 
                                               !EnableRemoteVideoSync;

        public int SelectedVideoFrameRate
        {
            // There is no backing field; the value lives in the settings object, and setting it
            // also sends the new rate to the data source before notifying.
            get => VideoSyncSettings.FrameRate;
            set
            {
                VideoSyncSettings.FrameRate = value;
                ApplyVideoSyncSettings();
                OnChanged(nameof(SelectedVideoFrameRate));
            }
        }

        public bool EnableVideoSynchronization
        {
            get
            {
                bool isEnabled;
                if (_dataSource != null)
                {
                    // Item1 is the status checked with IsOK; when it fails, Item2 decides whether
                    // the firmware-update message is shown or the error text is cleared.
                    var result = _dataSource.IsVideoSyncEnabled(out isEnabled);
                    if (result.Item1.IsOK())
                    {
                        VideoSyncSupportedError = string.Empty;
                        IsVideoSyncSupported = true;
                    }
                    else
                    {
                        VideoSyncSupportedError = result.Item2 ? "Video Sync is not supported. Please update the W2100 firmware" : string.Empty;
                        IsVideoSyncSupported = false;
                    }
                }
                else
                {
                    // With no data source, the flag reads false and sync is reported as
                    // unsupported.
                    isEnabled = false;
                    IsVideoSyncSupported = false;
                }
                return isEnabled;
            }
            set
            {
                // The getter asks the data source rather than reading this settings value, so the
                // bound value shows what the device reports after the change is applied.
                VideoSyncSettings.IsEnabled = value;
                ApplyVideoSyncSettings();
                OnChanged(nameof(EnableVideoSynchronization));
            }
        }
        public bool EnableRemoteVideoSync
        {
            get => _isRemoteEnabled;
            set
            {
                _isRemoteEnabled = value;
                // SetRemoteVideoSyncCommunicator must have run first, because this call is made on
                // _remote without a null check.
                _remote.EnableRemoteSync(_isRemoteEnabled);
                OnChanged(nameof(EnableRemoteVideoSync));
                OnChanged(nameof(IsVideoSyncConfigurable));
            }
        }

        public bool IsRemoteSyncAvailable
        {
            get => _isRemoteAvailable;
            set
            {
                _isRemoteAvailable = value;
                OnChanged(nameof(IsRemoteSyncAvailable));
                OnChanged(nameof(IsVideoSyncConfigurable));
            }
        }

        private bool IsMasterInstance()
        {
            // Instance index 0 counts as the master.
            return _instanceIndex == 0;
        }

        public bool IsDataAcquisitionRunning
        {
            get => _isAcquisitionRunning;
            set
            {
                _isAcquisitionRunning = value;
                OnChanged(nameof(IsDataAcquisitionRunning));
                OnChanged(nameof(IsVideoSyncConfigurable));
            }
        }

        public ICommand OpenRemoteLog
        {
            get => _openRemoteLog;
            set => _openRemoteLog = value;
        }

        public W2100VideoDigInOutAssignmentCollection DigInOutAssignment
        {
            get => digInOutAssignment;
            set => digInOutAssignment = value;
        }

        public W2100VideoDigInOutAssignmentViewModel DigInOutAssignmentViewModel
        {
            get => _digInOutAssignmentViewModel;
            set => _digInOutAssignmentViewModel = value;
        }

        public W2100VideoSyncConfigCtrlViewModel(W2100VideoSyncSettings settings, DataSource branelorDataSource, int instanceIndex)
        {
            _dataSource = branelorDataSource;
            _instanceIndex = instanceIndex;
            VideoSyncSettings = settings;

            Initialize();
        }

        private void Initialize()
        {
            // Assigning the stored rate through the property sends the saved IsEnabled and
            // FrameRate to the data source during construction; with default settings, that is
            // disabled at 50.
            var fps = VideoSyncSettings.FrameRate;
        
            SelectedVideoFrameRate = fps;
            DigInOutAssignment = VideoSyncSettings.DigOutAssignment;
            VideoSyncSupportedError = string.Empty;

            // The log command is enabled only while video sync is reported as supported.
            OpenRemoteLog = new ActionCommand(OpenLogExecute, CanOpenLogExecute);

            DigInOutAssignmentViewModel = new W2100VideoDigInOutAssignmentViewModel();
            // The assignment view model works on the settings' own collection, so edits made
            // through it change this settings object.
            DigInOutAssignmentViewModel.Initialize(DigInOutAssignment);
        }

      
        private void ApplyVideoSyncSettings()
        {
            // With no data source, nothing is sent to the device.
            _dataSource?.ConfigureVideoSync(VideoSyncSettings.IsEnabled, VideoSyncSettings.FrameRate);
        }

        public void SetRemoteVideoSyncCommunicator(RemoteVideoSync remote)
        {
            // When a communicator is replaced, its handlers are detached first, so the old link no
            // longer drives this view model.
            if (_remote != null)
            {
                _remote.EvtSetSyncEnabled -= OnRemoteSetSyncEnabled;
                _remote.EvtSetFrameRate -= OnRemoteSetFrameRate;
                _remote.EvtSetNumCameras -= OnRemoteSetNumCameras;
                _remote.EvtState -= OnRemoteStateChanged;
            }

            _remote = remote;

            _remote.EvtSetSyncEnabled += OnRemoteSetSyncEnabled;
            _remote.EvtSetFrameRate += OnRemoteSetFrameRate;
            _remote.EvtSetNumCameras += OnRemoteSetNumCameras;
            _remote.EvtState += OnRemoteStateChanged;

            // A disconnected client is started in the background on its ServerHostName and not
            // awaited; the outcome arrives later through EvtState.
            if (_remote.State == RemoteVideoSync.enState.Disconnected)
            {
                Task.Run(RemoteClientStart);
            }
        }

        private void OnRemoteStateChanged(object sender, RemoteVideoSync.StateEventArgs e)
        {
            // Connected turns both remote availability and remote control on, and any other state
            // turns both off; the EnableRemoteVideoSync setter also passes the value back to the
            // communicator.
            IsRemoteSyncAvailable = (e.State == RemoteVideoSync.enState.Connected);
            EnableRemoteVideoSync = (e.State == RemoteVideoSync.enState.Connected);
        }

        private void OnRemoteSetSyncEnabled(object sender, VideoCommunicator.SyncEnabledEventArgs e)
        {
            // Remote commands are ignored while remote control is off.
            if (EnableRemoteVideoSync)
            {
                EnableVideoSynchronization = e.Enabled;
            }
        }

        private void OnRemoteSetFrameRate(object sender, VideoCommunicator.FrameRateEventArgs e)
        {
            if (EnableRemoteVideoSync)
            {
                SelectedVideoFrameRate = e.FrameRate;
            }
        }

        private void OnRemoteSetNumCameras(object sender, VideoCommunicator.NumCameraEventArgs e)
        {
        }

        private void OpenLogExecute(object obj)
        {
            // Opens a non-modal DlgVideoSync window for the current communicator.
            var log = new DlgVideoSync(_remote);
            log.Show();
        }

        private bool CanOpenLogExecute(object arg)
        {
            return IsVideoSyncSupported;
        }

        private Task RemoteClientStart()
        {
            return _remote.StartClient(_remote.ServerHostName);
        }
    }
}
