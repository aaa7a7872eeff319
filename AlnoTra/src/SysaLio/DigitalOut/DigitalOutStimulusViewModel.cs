/*
 * Presents one digital-output bit and its stimulus to the view, and the view's edits write
 * straight into the StimulusInfo it holds. IsBitVisible checks the output mode, the bit's
 * instrument and its virtual device. The start-source list and the selected source are looked up
 * again for the current mode on each read. Changing OutputMode re-notifies mode-dependent
 * properties, but visibility is only re-notified when Update is called. The start and stop
 * commands do not act on hardware themselves; they raise EvtDigitalOutStimulatorStartStop with the
 * bit and a start flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Branelor.DeviceTools;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.DigitalOut
{
    public class DigitalOutStimulusViewModel : ViewModelBase
    {
        #region Private fields

        private readonly BitInfo m_bitInfo;
        private readonly DeviceID m_deviceID;
        private EnOutputMode m_outputMode;
        /// <summary>
        /// Virtual device this view model belongs to; a bit is visible only when its BitInfo names
        /// the same one.
        /// </summary>
        private readonly int m_virtualVirtualDevice;
        private StimulusInfo m_StimulusInfo;

        #endregion

        #region Ctors

        public DigitalOutStimulusViewModel(int virtualVirtualDevice, EnOutputMode outputMode, BitInfo bitInfo,
            StimulusInfo stimulusInfo, DeviceID deviceID)
        {
            m_virtualVirtualDevice = virtualVirtualDevice;
            OutputMode = outputMode;
            m_bitInfo = bitInfo;
            StimulusInfo = stimulusInfo;
            m_deviceID = deviceID;
            // The start command's CanExecute reads StimulusInfo, so it must exist before the
            // command is queried.
            CmdStartDigitalOutStimulator = new ActionCommand(cmdDigitalOutStimulatorStart_Executed, cmdDigitalOutStimulatorStart_CanExecute);
            CmdStopDigitalOutStimulator = new ActionCommand(cmdDigitalOutStimulatorStop_Executed, cmdDigitalOutStimulatorStop_CanExecute);
        }
        #endregion

        #region Properties

        private int VirtualVirtualDevice { get { return m_virtualVirtualDevice; } }

        public EnOutputMode OutputMode
        {
            get { return m_outputMode; }
            set
            {
                m_outputMode = value;
                OnChanged(nameof(OutputMode));
                // The available sources and the selection are computed from the mode, so both must
                // be re-read whenever it changes.
                OnChanged(nameof(AvailableStartSources));
                OnChanged(nameof(SelectedStartSource));
            }
        }

        public int Bit { get { return m_bitInfo.Bit; } }

        public StimulusInfo StimulusInfo
        {
            get { return m_StimulusInfo; }
            set { m_StimulusInfo = value; }
        }

        /// <summary>
        /// The index of the stimulus in the settings' stimulus list; the generator's grid keeps it
        /// as its Tag.
        /// </summary>
        public int DataGridTag { get; set; }

        /// <summary>
        /// The rows of the generator's grid: the stimulus's own pulse lines, so edits reach the
        /// stimulus that is downloaded.
        /// </summary>
        public List<DigitalOutPulseLine> Items { get { return StimulusInfo.DigitalOutPulseLines; } }

        /// <summary>
        /// Bits 0 to 3 count as IFB bits.
        /// </summary>
        public bool IsIfbBit { get { return m_bitInfo.Bit < 4; } }

        /// <summary>
        /// One-based connector number, for example bit 2 gives connector 3.
        /// </summary>
        public int IfbConnectorNumber { get { return m_bitInfo.Bit + 1; } }

        public bool IsBitVisible
        {
            get
            {
                // In Ifb mode the bit must be below 4, belong to the stimulator and match the
                // virtual device; in IoBox mode the bit range is not checked. For example, bit 5
                // is hidden in Ifb mode but can be visible in IoBox mode. Any other mode hides the
                // bit.
                switch (OutputMode)
                {
                    case EnOutputMode.Ifb:
                        if (IsIfbBit)
                        {
                            if (m_bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.DigitalOutStimulator)
                                return m_bitInfo.VirtualVirtualDevice == VirtualVirtualDevice;
                        }
                        break;
                    case EnOutputMode.IoBox:
                        if (m_bitInfo.DigitalOutInstrument == EnDigitalOutInstrument.DigitalOutStimulator)
                            return m_bitInfo.VirtualVirtualDevice == VirtualVirtualDevice;
                        break;
                }
                return false;
            }
        }

        public List<Tuple<EnStartStopTrigger, string>> AvailableStartSources
        {
            get { return DigitalOutSettings.GetAvailableStartSources(m_outputMode, m_deviceID); }
        }

        public Tuple<EnStartStopTrigger, string> SelectedStartSource
        {
            get
            {
                // Yields null when the stored trigger is not offered for the current mode and
                // device.
                return DigitalOutSettings.GetAvailableStartSources(m_outputMode, m_deviceID).Find(i => i.Item1.Equals(StimulusInfo.StartTrigger));
            }
            set
            {
                // Only the trigger is written, and no change notification is raised here.
                StimulusInfo.StartTrigger = value.Item1;
            }
        }

        public bool IsContinuous
        {
            get { return StimulusInfo.GlobalRepeat; }
            set { StimulusInfo.GlobalRepeat = value; }
        }

        public ICommand CmdStartDigitalOutStimulator { get; set; }

        public ICommand CmdStopDigitalOutStimulator { get; set; }

        #endregion
        #region Delegates&Events

        public event Action<BitInfo, bool> EvtDigitalOutStimulatorStartStop;

        #endregion

        private void cmdDigitalOutStimulatorStart_Executed(object obj)
        {
            notifyDigitalOutStimulatorStartStop(true);
        }

        private bool cmdDigitalOutStimulatorStart_CanExecute(object arg)
        {
            // Manual start is enabled only while the trigger is Manual.
            return (StimulusInfo.StartTrigger == EnStartStopTrigger.Manual);
        }

        private void cmdDigitalOutStimulatorStop_Executed(object obj)
        {
            notifyDigitalOutStimulatorStartStop(false);
        }

        private bool cmdDigitalOutStimulatorStop_CanExecute(object arg)
        {
            return true;
        }

        private void notifyDigitalOutStimulatorStartStop(bool start)
        {
            // Does nothing when no handler is attached; passing the BitInfo lets one handler serve
            // several bits.
            EvtDigitalOutStimulatorStartStop?.Invoke(m_bitInfo, start);
        }

        public void SetOutputMode(EnOutputMode outputMode)
        {
            OutputMode = outputMode;
        }
        public void Update()
        {
            // Visibility depends on the mode and on BitInfo, so callers must invoke this after
            // either changes.
            OnChanged(nameof(IsBitVisible));
        }
    }
}
