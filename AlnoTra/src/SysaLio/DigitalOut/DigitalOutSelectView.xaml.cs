/*
 * Builds one BitInfoVm per BitInfo in the shared DigitalOutSettings and enables a download command
 * only while the settings differ from a saved baseline. The baseline is the pair of XML strings
 * that the settings produce for bit infos and stimulus infos, taken when the view models are built
 * or when SetInfoXmlStrings is called. Running the command only raises EvtDownload for a listener
 * to act on. Changing the output mode writes to the settings and raises EvtIoModeChanged.
 * CreateVMs must run before the page is used, since it sets the master device and fills the
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using static JaldeVia.DataSource;
using Branelor.DeviceTools;
using GalteLio.Parameter;
using WpfTools;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.DigitalOut
{
    public class DigitalOutSelectViewModel:ViewModelBase
    {
        private const int Ifb20BcdDevice = 0x1000;

        private readonly DeviceID _deviceID;
        private readonly int _virtualVirtualDevice;
        private int _virtVirtDevOfDOMaster;
        private string _outputVoltageDefinedInBitStrings;
        private readonly DigitalOutSettings _digitalOutSettings;
        private string _stimulusInfosXmlString;
        private bool _isDataAcquisitionConnected;
        private readonly bool _isScuStimulatorMultiInstanceMode;
        private string _ioVoltage;

        /// <summary>
        /// Leaves the settings, BitInfoVMs and Download unset.
        /// </summary>
        public DigitalOutSelectViewModel()
        {}

        public DigitalOutSelectViewModel(DigitalOutSettings digitalOutSettings, int virtualVirtualDevice, DeviceID deviceID, bool isScuStimulatorMultiInstanceMode)
        {
            _virtualVirtualDevice = virtualVirtualDevice;
            _deviceID = deviceID;
            _isScuStimulatorMultiInstanceMode = isScuStimulatorMultiInstanceMode;

            _digitalOutSettings = digitalOutSettings;
            BitInfoVMs = new ObservableCollection<BitInfoVm>();
            Download = new ActionCommand(DoOnButtonDownload, CanDownload);
        }

        public ObservableCollection<BitInfoVm> BitInfoVMs { get; set; }

        /// <summary>
        /// Stays false until CreateVMs stores the master device, unless this page's device equals
        /// the default 0.
        /// </summary>
        public bool IsDownloadButtonVisible => (_virtualVirtualDevice == _virtVirtDevOfDOMaster);

        public bool IsIFB_C => (_deviceID != null) && (_deviceID.BcdDevice == Ifb20BcdDevice);

        public string IOVoltage
        {
            get => _ioVoltage;

            set
            {
                _ioVoltage = value;
                OnChanged("IOVoltage");
            }
        }

        public EnOutputMode OutputMode
        {
            get => _digitalOutSettings.OutputMode;
            
            set
            {
                _digitalOutSettings.OutputMode = value;
                // Forwards the value read back from the settings, so listeners see what was
                // actually stored.
                OnOutputModeChanged(_digitalOutSettings.OutputMode);
            }
        }

        public ICommand Download { get; set; }

        public bool IsDataAcquisitionConnected
        {
            get => _isDataAcquisitionConnected;

            set
            {
                _isDataAcquisitionConnected = value;
                OnChanged("IsDataAcquisitionConnected");
            }
        }

        public void CreateVMs(int virtVirtDeviceOfDigitalOutMaster)
        {
            _virtVirtDevOfDOMaster = virtVirtDeviceOfDigitalOutMaster;
            // Clearing first keeps repeated calls from duplicating entries.
            BitInfoVMs.Clear();
            foreach (var bitInfo in _digitalOutSettings.BitInfos)
            {
                this.BitInfoVMs.Add(new BitInfoVm(_virtualVirtualDevice, virtVirtDeviceOfDigitalOutMaster, _deviceID, _digitalOutSettings.StimulationLayoutConfigurationForMea21_256, _isScuStimulatorMultiInstanceMode, bitInfo));
            }
            // Taking the baseline here disables Download until the user edits something.
            SetInfoXmlStrings();
        }

        /// <summary>
        /// Calling this again resets the baseline that CanDownload compares against.
        /// </summary>
        public void SetInfoXmlStrings()
        {
            _outputVoltageDefinedInBitStrings = _digitalOutSettings.GetBitInfosXmlString();
            _stimulusInfosXmlString = _digitalOutSettings.GetStimulusInfosXmlString();
        }

        public event Action<EnOutputMode> EvtIoModeChanged;

        private void OnOutputModeChanged(EnOutputMode outputMode) => EvtIoModeChanged?.Invoke(outputMode);

        public event Action EvtDownload;

        private void OnDownload() => EvtDownload?.Invoke();

        /// <summary>
        /// Either string differing from its baseline enables the button, so editing a bit or a
        /// stimulus alone is enough.
        /// </summary>
        private bool CanDownload(object arg) => 
            _digitalOutSettings.GetBitInfosXmlString() != _outputVoltageDefinedInBitStrings || _digitalOutSettings.GetStimulusInfosXmlString() != _stimulusInfosXmlString;

        /// <summary>
        /// Only raises the event; the baseline is not refreshed here.
        /// </summary>
        private void DoOnButtonDownload(object obj)
        {
            OnDownload();
        }
    }
}
