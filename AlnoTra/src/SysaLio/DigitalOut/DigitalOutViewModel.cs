/*
 * Combines a digital-out selection view model and a generator view model, both built on the same
 * settings, device ID and virtual device. A download request from either child refreshes both
 * children's XML info strings and then raises EvtDownloadDigitalOutSelection. Generator start/stop
 * requests are re-raised as EvtDigitalOutStimulatorStartStop. Output mode changes on the selection
 * side are pushed to the generator, and the connection flag is written to both children.
 */
using System;
using System.Xml.Serialization;
using Branelor.DeviceTools;
using GalteLio.Parameter;
using WpfTools.MVVM;
using YAXLib;

namespace AlnoTra.SysaLio.DigitalOut
{
    public class DigitalOutViewModel : ViewModelBase
    {
        #region Fields

        private DigitalOutSelectViewModel _digitalOutSelectViewModel;
        private DigitalOutGeneratorViewModel _digitalOutGeneratorViewModel;

        #endregion

        #region Constructors

        public DigitalOutViewModel(DigitalOutSettings digitalOutSettings, DeviceID deviceID, bool isScuStimulatorMultiInstanceMode)
        {
            // get virtual device
            var virtualVirtualDevice = deviceID.GetVirtualVirtualDevice();

            // DigitalOutSelection
            DigitalOutSelectViewModel = new DigitalOutSelectViewModel(digitalOutSettings, virtualVirtualDevice,  deviceID, isScuStimulatorMultiInstanceMode);            
            // Both children feed the same download handler, so a download from either side sends
            // the combined state.
            DigitalOutSelectViewModel.EvtDownload += DigitalOutViewModel_EvtDownload;
            DigitalOutSelectViewModel.EvtIoModeChanged += DigitalOutSelectViewModelOnEvtIoModeChanged;

            // DigitalOutGenerator
            DigitalOutGeneratorViewModel = new DigitalOutGeneratorViewModel(digitalOutSettings, virtualVirtualDevice, deviceID);
            DigitalOutGeneratorViewModel.EvtDownload += DigitalOutViewModel_EvtDownload;
            DigitalOutGeneratorViewModel.EvtDigitalOutStimulatorStartStop += DigitalOutGeneratorViewModelOnEvtDigitalOutStimulatorStartStop;
        }

        #endregion

        #region Properties

        public DigitalOutSelectViewModel DigitalOutSelectViewModel
        {
            get { return _digitalOutSelectViewModel; }
            set { _digitalOutSelectViewModel = value; }
        }

        public DigitalOutGeneratorViewModel DigitalOutGeneratorViewModel
        {
            get { return _digitalOutGeneratorViewModel; }
            set { _digitalOutGeneratorViewModel = value; }
        }

        #endregion

        #region Event-handling methods

        /// <summary>
        /// Both strings are refreshed before the event is raised, so handlers see current XML from
        /// both children no matter which child asked.
        /// </summary>
        private void DigitalOutViewModel_EvtDownload()
        {
            // The DigitalIOMode must be downloaded before signals (eg. Pulses) can be downloaded - therefore they must also share the same xml string
            DigitalOutSelectViewModel.SetInfoXmlStrings();
            DigitalOutGeneratorViewModel.SetInfoXmlStrings();

            // download to hw
            DownloadDigitalOutSelection();
        }

        private void DigitalOutGeneratorViewModelOnEvtDigitalOutStimulatorStartStop(BitInfo bitInfo, bool start)
        {
            // download to hw
            DigitalOutStimulatorStartStop(bitInfo, start);
        }

        /// <summary>
        /// Keeps the generator's output mode in step with the mode chosen on the selection side.
        /// </summary>
        private void DigitalOutSelectViewModelOnEvtIoModeChanged(EnOutputMode outputMode)
        {
            DigitalOutGeneratorViewModel.SetOutputMode(outputMode);
        }

        #endregion

        public void SetDigitalIOVoltagString(string s)
        {
            DigitalOutSelectViewModel.IOVoltage = s;
        }
        
        /// <summary>
        /// Write-only: it passes the flag on to both children and stores nothing here.
        /// </summary>
        public bool IsDataAcquisitionConnected {
            set
            {
                DigitalOutSelectViewModel.IsDataAcquisitionConnected = value;
                DigitalOutGeneratorViewModel.IsDataAcquisitionConnected = value;
            }
        }

        #region Events

        public event Action EvtDownloadDigitalOutSelection;

        public event Action<BitInfo, bool> EvtDigitalOutStimulatorStartStop;

        private void DownloadDigitalOutSelection()
        {
            // With no subscriber, the download request is silently dropped.
            EvtDownloadDigitalOutSelection?.Invoke();
        }

        private void DigitalOutStimulatorStartStop(BitInfo bitInfo, bool start)
        {
            // Likewise does nothing when there are no subscribers.
            EvtDigitalOutStimulatorStartStop?.Invoke(bitInfo, start);
        }

        #endregion
    }
}
