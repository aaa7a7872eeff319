/*
 * Carries a new sample rate with its tick. InstanceIndex is not set by the constructor and stays 0
 * until assigned.
 */
using System;

namespace GalteLio.InstrumentManagement
{
    public class SampleRateChangedEventArgs : EventArgs
    {
        public decimal NewSampleRate { get; set; }
        public long Tick { get; set; }
        public int InstanceIndex { get; set; }

        public SampleRateChangedEventArgs(decimal newSampleRate, long tick)
        {
            this.NewSampleRate = newSampleRate;
            this.Tick = tick;
        }
    }
}
