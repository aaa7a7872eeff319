/*
 * Builds and coordinates the digital output view models for one virtual device from a shared
 * DigitalOutSettings object. CreateVMs rebuilds one stimulus view model per BitInfo, paired by
 * index with StimulusInfos, and rebuilds the display view model. It also forwards each child's
 * start/stop event to this class's own subscribers. The Download command is enabled only while the
 * bit or stimulus XML differs from the snapshot that SetInfoXmlStrings last took, and running it
 * just raises EvtDownload. GetStimulusInfos hands the settings' stimulus list to the grid
 * code-behind, which edits groups in it directly.
 */
using Branelor.DeviceTools;
using BranelorDisplayControls.DigitalOutGeneratorDisplay;
using GalteLio.Parameter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.DigitalOut
{
    public class DigitalOutGeneratorViewModel : ViewModelBase
    {
        private readonly DigitalOutSettings _digitalOutSettings;
        private readonly int _virtualVirtualDevice;
        private DeviceID _deviceID;

        /// <summary>
        /// Snapshots of the settings' XML taken by SetInfoXmlStrings; CanDeviceDownload compares
        /// against them to detect changes since then.
        /// </summary>
        private string _digitalOutSequencerInfo;
        private string _digitalOutStimulusInfo;
        private bool _isDataAcquisitionConnected;

        private ObservableCollection<DigitalOutStimulusViewModel> _digitalOutStimulusViewModels;
        private DigitalOutGeneratorDisplayViewModel _digitalOutGeneratorDisplayViewModel;

        private ICommand _downLoad;

        /// <summary>
        /// Subscribers are held in private delegates, so only this class raises the events.
        /// </summary>
        private Action<BitInfo, bool> _evtDigitalOutStimulatorStartStop;
        public event Action<BitInfo, bool> EvtDigitalOutStimulatorStartStop
        {
            add { _evtDigitalOutStimulatorStartStop += value; }
            remove { _evtDigitalOutStimulatorStartStop -= value; }
        }

        private Action _evtDownLoad;
        public event Action EvtDownload
        {
            add { _evtDownLoad += value; }
            remove { _evtDownLoad -= value; }
        }

        public DigitalOutGeneratorViewModel() { }

        public DigitalOutGeneratorViewModel(DigitalOutSettings digitalOutSettings, int virtualVirtualDevice, DeviceID deviceID)
        {
            _virtualVirtualDevice = virtualVirtualDevice;
            _digitalOutSettings = digitalOutSettings;
            _deviceID = deviceID;

            DigitalOutStimulusViewModels = new ObservableCollection<DigitalOutStimulusViewModel>();

            // The display view model gets the same BitInfos and StimulusInfos lists, plus whether
            // the output mode is Ifb.
            DigitalOutGeneratorDisplayViewModel = new DigitalOutGeneratorDisplayViewModel(virtualVirtualDevice, digitalOutSettings.BitInfos, digitalOutSettings.StimulusInfos, digitalOutSettings.DigitalOutGeneratorDisplaySettings, digitalOutSettings.OutputMode == EnOutputMode.Ifb);

            Download = new ActionCommand(DeviceDownLoad, CanDeviceDownload);
        }
        public ObservableCollection<DigitalOutStimulusViewModel> DigitalOutStimulusViewModels
        {
            get { return _digitalOutStimulusViewModels; }
            set { _digitalOutStimulusViewModels = value; }
        }

        public DigitalOutGeneratorDisplayViewModel DigitalOutGeneratorDisplayViewModel
        {
            get { return _digitalOutGeneratorDisplayViewModel; }
            set { _digitalOutGeneratorDisplayViewModel = value; }
        }


        public ICommand Download
        {
            get { return _downLoad; }
            set { _downLoad = value; }
        }

        public bool IsAnyBitSelectedForDigitalOut
        {
            // True when at least one bit on this virtual device is assigned to the stimulator; an
            // empty BitInfos list gives false.
            get { return _digitalOutSettings.BitInfos.Any(bitInfo => bitInfo.VirtualVirtualDevice == _virtualVirtualDevice && bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.DigitalOutStimulator); }
        }

        public bool IsNoBitSelectedForDigitalOut
        {
            get{ return !IsAnyBitSelectedForDigitalOut; }
        }

        public bool IsDataAcquisitionConnected
        {
            get { return _isDataAcquisitionConnected; }
            set 
            { 
                _isDataAcquisitionConnected = value; 
                OnChanged("IsDataAcquisitionConnected");
            }
        }

        public void CreateVMs()
        {
            // Handlers are detached before clearing, so the discarded view models can no longer
            // reach this class's subscribers.
            foreach(var digitalOutStimulusViewModel in DigitalOutStimulusViewModels)
                digitalOutStimulusViewModel.EvtDigitalOutStimulatorStartStop -= OnDigitalOutStimulatorStartStop;

            DigitalOutStimulusViewModels.Clear();

            // StimulusInfos is read with the same i, so it must be at least as long as BitInfos.
            // The index i becomes DataGridTag, which is the index the grid handlers expect in
            // their grid's Tag.
            for (int i = 0; i < _digitalOutSettings.BitInfos.Count; i++)
            {
                BitInfo bitInfo = _digitalOutSettings.BitInfos[i];
                StimulusInfo stimulusInfo = _digitalOutSettings.StimulusInfos[i];
                var viewModel = new DigitalOutStimulusViewModel(_virtualVirtualDevice, _digitalOutSettings.OutputMode, bitInfo, stimulusInfo, _deviceID) { DataGridTag = i };
                viewModel.EvtDigitalOutStimulatorStartStop += OnDigitalOutStimulatorStartStop;
                DigitalOutStimulusViewModels.Add(viewModel);
            }

            DigitalOutGeneratorDisplayViewModel.CreateVMs(_digitalOutSettings.BitInfos);

            OnChanged("IsAnyBitSelectedForDigitalOut");
            OnChanged("IsNoBitSelectedForDigitalOut");
            // Taking the snapshot last leaves Download disabled until the settings change again.
            SetInfoXmlStrings();
        }

        private void OnDigitalOutStimulatorStartStop(BitInfo bitInfo, bool start)
        {
            OnEvent_DigitalOutStimulatorStartStop(bitInfo, start);
        }

        private void OnEvent_DigitalOutStimulatorStartStop(BitInfo bitInfo, bool start)
        {
            _evtDigitalOutStimulatorStartStop?.Invoke(bitInfo, start);
        }

        private void OnEvent_DownLoad()
        {
            _evtDownLoad?.Invoke();
        }

        private bool CanDeviceDownload(object arg)
        {
            // Either list's XML differing from its snapshot is enough; right after
            // SetInfoXmlStrings both match and this returns false.
            return _digitalOutSettings.GetBitInfosXmlString() != _digitalOutSequencerInfo || _digitalOutSettings.GetStimulusInfosXmlString() != _digitalOutStimulusInfo;
        }

        private void DeviceDownLoad(object obj)
        {
            OnEvent_DownLoad();
        }

        public void SetInfoXmlStrings()
        {
            _digitalOutSequencerInfo = _digitalOutSettings.GetBitInfosXmlString();
            _digitalOutStimulusInfo = _digitalOutSettings.GetStimulusInfosXmlString();
        }

        public void SetOutputMode(EnOutputMode outputMode)
        {
            foreach (var viewModel in DigitalOutStimulusViewModels)
            {
                viewModel.SetOutputMode(outputMode);
                // Each child gets the mode; the display only needs to know whether it is Ifb.
                DigitalOutGeneratorDisplayViewModel.SetOutputMode(outputMode == EnOutputMode.Ifb);
            }
        }

        public void Update()
        {
            foreach (var viewModel in DigitalOutStimulusViewModels)
                viewModel.Update();

            DigitalOutGeneratorDisplayViewModel.Update();

            // Raised again because bit assignments may have changed since CreateVMs.
            OnChanged("IsAnyBitSelectedForDigitalOut");
            OnChanged("IsNoBitSelectedForDigitalOut");
        }

        public List<StimulusInfo> GetStimulusInfos()
        {
            // Returns the settings' own list, not a copy, so edits made through it land in
            // _digitalOutSettings.
            return _digitalOutSettings.StimulusInfos;
        }
    }
}
