/*
 * Contract for a W2100 stimulator. It raises status events and events before and after each
 * stimulus download. It receives stimulator infos, the acquisition tick, the digital-out bit
 * mapping and the stimulus file path, and is restarted after sleep mode with an acquisition
 * status.
 */
using GalteLio.Parameter;
using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public interface IW2100Stimulator
    {
        event Action<StgW2100StatusChangedEventArgs> EvtStatusChanged;
        event Action<StimulusDownloadEventArgs> EvtBeforeStimulusDownload;
        event Action<StimulusDownloadEventArgs> EvtAfterStimulusDownload;

        void SetW2100StgInfos(List<Branelor.DeviceTools.W2100StgInfo> w2100StgInfos);
        void StartUpAfterSleepMode(EnDaqStatus objStatus);
        void SetDataAcquisitionTick(long dataAcquisitionTick);
        void SetDigitalOutBitToStimulusID(List<BitInfo> bitInfos);
        void SetStimulusFilesPath(string pathToStimulusFiles);
    }
}
