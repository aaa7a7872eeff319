/*
 * Wraps one digital-out bit setting for UI binding, letting the user pick which device the bit
 * targets and which instrument drives it. Both choices come from tables in DigitalOutSettings
 * keyed on the device ID, so each getter looks up the stored value and each setter writes back
 * into the wrapped BitInfo. Changing the target device can make the stored instrument invalid, so
 * that setter resets it and raises notifications for every property derived from the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static JaldeVia.DataSource;
using Branelor.DeviceTools;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.DigitalOut
{
    public class BitInfoVm : ViewModelBase
    {
        private readonly BitInfo _bitInfo;
        private readonly DeviceID _deviceID;
        /// <summary>
        /// Device of the page that built this view model, not the bit's own target;
        /// IsShownForVirtualVirtualDevice compares it with both.
        /// </summary>
        private readonly int _virtVirtDevInBitInfo;
        private readonly int _virtVirtDevOfDOMaster;
        private readonly EnStimulationLayoutConfiguration _stimulationLayoutConfigurationForMea21_256;
        private readonly bool _isScuStimulatorMultiInstanceMode;

        public BitInfoVm(int virtualVirtualDevice, int virtualVirtualDeviceOfDigitalOutMaster, DeviceID deviceID, EnStimulationLayoutConfiguration stimulationLayoutConfigurationForMea21_256, bool isScuStimulatorMultiInstanceMode, BitInfo bitInfo)
        {
            _virtVirtDevInBitInfo = virtualVirtualDevice;
            _virtVirtDevOfDOMaster = virtualVirtualDeviceOfDigitalOutMaster;
            _deviceID = deviceID;
            _isScuStimulatorMultiInstanceMode = isScuStimulatorMultiInstanceMode;
            _stimulationLayoutConfigurationForMea21_256 = stimulationLayoutConfigurationForMea21_256;
            _bitInfo = bitInfo;
        }


        
        public List<Tuple<int, string>> AvailableVirtualVirtualDevices => DigitalOutSettings.GetAvailableVirtualVirtualDevices(_deviceID);
        

        /// <summary>
        /// Checks run in order, so the first match wins: a null ID or an unmatched device falls
        /// back to "RE/MEA/HS", an SCU device gives "HS", W2100 or Peltavik gives "RE", and any
        /// MEA21 variant gives "MEA".
        /// </summary>
        public String ConnectorName => _deviceID == null ? "RE/MEA/HS" : _deviceID.IsScuDevice() ? "HS" : (_deviceID.IsW2100Device() || _deviceID.IsPeltavikDevice()) ? "RE" : (_deviceID.IsMea21Device() || (_deviceID.IsMea21LiteDevice()) || _deviceID.IsMea21_256Device()) ? "MEA" : "RE/MEA/HS";

        /// <summary>
        /// Get: Returns relevant Tuple.
        /// </summary>
        public Tuple<int, string> SelectedVirtualVirtualDevice
        {
            // Find returns null when the stored VirtualVirtualDevice is not in the available list,
            // and the getter then returns null.
            get => Tuple.Create(_bitInfo.VirtualVirtualDevice, DigitalOutSettings.GetAvailableVirtualVirtualDevices(_deviceID).Find(i => i.Item1.Equals(_bitInfo.VirtualVirtualDevice))).Item2;
            set
            {
                _bitInfo.VirtualVirtualDevice = value.Item1;

                // After changing the target device, an instrument that the new device does not
                // offer is reset to Zero ("None"), which every instrument table lists, so the
                // instrument getter can still look it up.
                if (!DigitalOutSettings.GetAvailableDigitalOutInstruments(_deviceID, _bitInfo.VirtualVirtualDevice, _stimulationLayoutConfigurationForMea21_256, _isScuStimulatorMultiInstanceMode).ContainsKey(_bitInfo.DigitalOutInstrument))
                {
                    _bitInfo.DigitalOutInstrument = EnDigitalOutInstrument.Zero;
                }

                // These four properties are computed from VirtualVirtualDevice, so bound views
                // must re-read them after it changes.
                OnChanged("SelectedVirtualVirtualDevice");
                OnChanged("IsShownForVirtualVirtualDevice");
                OnChanged("AvailableDigitalOutInstruments");
                OnChanged("SelectedDigitalOutInstrument");
            }
        }

        public List<Tuple<EnDigitalOutInstrument, string>> AvailableDigitalOutInstruments => DigitalOutSettings.GetAvailableDigitalOutInstruments(_deviceID, _bitInfo.VirtualVirtualDevice, _stimulationLayoutConfigurationForMea21_256, _isScuStimulatorMultiInstanceMode).Select(i => Tuple.Create(i.Key, i.Value)).ToList();

        /// <summary>
        /// The getter indexes the instrument table by the stored instrument, so it relies on that
        /// value being a key for the current device, which the device setter keeps true; the setter
        /// ignores null but still raises the notification.
        /// </summary>
        public Tuple<EnDigitalOutInstrument, string> SelectedDigitalOutInstrument { get => Tuple.Create(_bitInfo.DigitalOutInstrument, DigitalOutSettings.GetAvailableDigitalOutInstruments(_deviceID, _bitInfo.VirtualVirtualDevice, _stimulationLayoutConfigurationForMea21_256, _isScuStimulatorMultiInstanceMode)[_bitInfo.DigitalOutInstrument]); set { if (value != null) _bitInfo.DigitalOutInstrument = value.Item1; OnChanged("SelectedDigitalOutInstrument"); } }

        public Int32 Bit => _bitInfo.Bit;

        /// <summary>
        /// Bits 0 to 3 count as IFB bits, so bit 3 is one and bit 4 is not.
        /// </summary>
        public bool IsIfbBit => Bit < 4;

        /// <summary>
        /// Connector numbers start at 1, so bit 0 maps to connector 1.
        /// </summary>
        public Int32 IfbConnectorNumber => Bit + 1;

        /// <summary>
        /// The master's page shows every bit, while other pages show only bits aimed at themselves;
        /// with master 1, the page for device 2 shows a bit targeting 2 but hides one targeting 3.
        /// </summary>
        public bool IsShownForVirtualVirtualDevice => _virtVirtDevInBitInfo == _virtVirtDevOfDOMaster || _virtVirtDevInBitInfo == _bitInfo.VirtualVirtualDevice;
    }
}
