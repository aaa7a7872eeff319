/*
 * Contract for W2100 headstage change events, plus hooks run before and after each stimulus
 * download.
 */
using System;

namespace GalteLio.InstrumentManagement
{
    public interface IDaqW2100Stimulator
    {
        event Action<W2100HeadstageChangedEventArgs> EvtW2100HeadstageChanged;

        void HandleBeforeStimulusDownload(bool objFromSleepMode);
        void HandleAfterStimulusDownload(bool objFromSleepMode);
    }
}
