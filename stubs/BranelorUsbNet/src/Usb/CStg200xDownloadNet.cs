// Stand-in for the device library's stimulator of an MEA2100 device (the device side, not
// rebuilt). Downloaded stimulus and sideband data reach the device (NamedDevice.ChannelData);
// starting and stopping triggers is reported through the status handler. Trigger sources and
// retrigger modes are kept per trigger (NamedDevice); electrode and other trigger settings are
// taken and not kept.
namespace Branelor.Usb
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CStg200xDownloadNet : CBranelorUsbNet
    {
        private const long MemoryInBytes = 1 << 20;
        private readonly OnStgStatusNet onStatus;
        private uint numberOfTriggers;

        public CStg200xDownloadNet(OnStgStatusNet onStatus)
        {
            this.onStatus = onStatus;
        }

        public CStimulusFunctionNet Stimulus { get; } = new CStimulusFunctionNet();

        public long GetAvailableMemory()
        {
            CheckConnected();
            return MemoryInBytes;
        }

        public int GetCurrentRangeInNanoAmp(uint channel)
        {
            CheckConnected();
            return 1500000;
        }

        public int GetCurrentResolutionInNanoAmp(uint channel)
        {
            CheckConnected();
            return 50;
        }

        public int GetVoltageRangeInMicroVolt(uint channel)
        {
            CheckConnected();
            return 12000000;
        }

        public int GetVoltageResolutionInMicroVolt(uint channel)
        {
            CheckConnected();
            return 571;
        }

        public void SetupTrigger(uint triggers, uint[] channelMap, uint[] syncMap, uint[] repeat)
        {
            CheckConnected();
            numberOfTriggers = triggers;
        }

        public TriggerSourceEnumNet GetTriggerSource(uint trigger)
        {
            CheckConnected().TriggerSources.TryGetValue(trigger, out TriggerSourceEnumNet source);
            return source;
        }

        public void SetTriggerSource(uint trigger, TriggerSourceEnumNet source) => CheckConnected().TriggerSources[trigger] = source;

        public void SetupRetriggerMode(sbyte trigger, RetriggerActionEnumNet action, RetriggerActionEnumNet listModeAction) =>
            CheckConnected().RetriggerModes[(uint)trigger] = (action, listModeAction);

        public void SetCurrentMode(uint channel) => CheckConnected();

        public void SetVoltageMode(uint channel) => CheckConnected();

        public void ClearChannelData(uint channel)
        {
            NamedDevice device = CheckConnected();
            foreach (var key in device.ChannelData.Keys.Where(k => k.Channel == channel && k.Target != STG_DestinationEnumNet.CSTG2XX_DD_SIDEBAND).ToList())
            {
                device.ChannelData.Remove(key);
            }
        }

        public void ClearSyncData(uint channel)
        {
            CheckConnected().ChannelData.Remove((channel, STG_DestinationEnumNet.CSTG2XX_DD_SIDEBAND));
        }

        public void PrepareAndSendData(uint channel, int[] amplitude, ulong[] duration, STG_DestinationEnumNet destination)
        {
            CheckConnected().ChannelData[(channel, destination)] = ((int[])amplitude.Clone(), (ulong[])duration.Clone());
        }

        public void SendStart(uint triggerMask)
        {
            NamedDevice device = CheckConnected();
            device.StartedTriggers |= triggerMask;
            ReportStatus(device, triggerMask);
        }

        public void SendStop(uint triggerMask)
        {
            NamedDevice device = CheckConnected();
            device.StartedTriggers &= ~triggerMask;
            ReportStatus(device, triggerMask);
        }

        public void ListModeSendStart(uint triggerMask) => SendStart(triggerMask);

        public void ListModeSendStop(uint triggerMask) => SendStop(triggerMask);

        public void ForceStatusEvent() => ReportStatus(CheckConnected(), 0);

        public void SetListmodeTriggerSource(uint trigger, TriggerSourceEnumNet source) => CheckConnected();

        public void SetListmodeIndexRange(uint trigger, uint first, uint last, uint mode) => CheckConnected();

        public void SetBlankingEnable(uint channel, bool[] enable) => CheckConnected();

        public void SetBlankingEnable(uint device, uint channel, bool[] enable) => CheckConnected();

        public void SetElectrodeMode(uint channel, ElectrodeModeEnumNet[] modes) => CheckConnected();

        public void SetElectrodeMode(uint device, uint channel, ElectrodeModeEnumNet[] modes) => CheckConnected();

        public void SetElectrodeDacMux(uint channel, uint listIndex, ElectrodeDacMuxEnumNet[] mux) => CheckConnected();

        public void SetElectrodeDacMux(uint device, uint channel, uint listIndex, ElectrodeDacMuxEnumNet[] mux) => CheckConnected();

        public void SetElectrodeEnable(uint channel, uint listIndex, bool[] enable) => CheckConnected();

        public void SetElectrodeEnable(uint device, uint channel, uint listIndex, bool[] enable) => CheckConnected();

        public void SetEnableAmplifierProtectionSwitch(uint channel, bool[] enable) => CheckConnected();

        public void SetEnableAmplifierProtectionSwitch(uint device, uint channel, bool[] enable) => CheckConnected();

        public void SetExternalElectrodeEnable(uint electrode, uint listIndex, bool enable) => CheckConnected();

        public bool GetExternalElectrodeEnable(uint electrode, uint listIndex)
        {
            CheckConnected();
            return false;
        }

        private void ReportStatus(NamedDevice device, uint changedTriggers)
        {
            int triggers = Math.Max((int)numberOfTriggers, 32 - LeadingZeros(device.StartedTriggers | changedTriggers));
            var status = new StgStatusNet
            {
                TiggerStatus = Enumerable.Range(0, triggers).Select(i => (device.StartedTriggers & (1u << i)) != 0
                    ? Stg200xTriggerStatusEnumNet.CSTG2XX_TS_START
                    : Stg200xTriggerStatusEnumNet.CSTG2XX_TS_STOP).ToArray(),
                ListOfChangedTriggers = Enumerable.Range(0, triggers).Where(i => (changedTriggers & (1u << i)) != 0).Select(i => (uint)i).ToList()
            };
            onStatus?.Invoke(0, status, new int[triggers + 1]);
        }

        private static int LeadingZeros(uint value)
        {
            int zeros = 32;
            for (; value != 0; value >>= 1)
            {
                zeros--;
            }

            return zeros;
        }
    }
}
