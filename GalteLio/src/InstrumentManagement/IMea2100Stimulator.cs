/*
 * Contract for a Mea2100 stimulator. It reports status changes and receives the acquisition tick,
 * the digital-out bit to stimulus ID mapping, and the stimulus file path.
 */
using GalteLio.Parameter;
using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public interface IMea2100Stimulator
    {
        void EnableUserInput(bool enable);
        event Action<StgStatusChangedEventArgs> EvtStatusChanged;
        void SetDataAcquisitionTick(long dataAcquisitionTick);
        void SetDigitalOutBitToStimulusID(List<BitInfo> bitInfos);
        void SetStimulusFilesPath(string pathToStimulusFiles);
    }
}
