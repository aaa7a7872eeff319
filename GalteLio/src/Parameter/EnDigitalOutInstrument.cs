using System;

namespace GalteLio.Parameter
{
    /// <summary>
    /// list with all available instruments, matching the index positions of the SoftwareInterface.StreamInfoCollection class
    /// </summary>
    [Serializable]
    public enum EnDigitalOutInstrument
    {
        /// <summary>
        /// digial out 1 (virtual instrument, physical position in DSP - SCU stream)
        /// </summary>
        Zero = 0,

        /// <summary>
        /// digital out 2 (virtual instrument, is implemented with usage of stimulators)
        /// </summary>
        DigitalOutStimulator,
        /// <summary>
        /// The numeric values must match positions in StreamInfoCollection, so add new entries at
        /// the end only.
        /// </summary>
        Stimulator1,
        Stimulator2,
        Stimulator3,
        Stimulator4,
        Stimulator5,
        Stimulator6,
        Stimulator7,
        Stimulator8,
        Stimulator9,
        Stimulator10,
        Stimulator11,
        Stimulator12,
        Stimulator13,
        Stimulator14,
        Stimulator15,
        Stimulator16,
        Stimulator17,
        Stimulator18,

        /// <summary>
        /// virtual instrument, same as DigitalOutStimulator but indicating the overall stim status of a stg headstage
        /// </summary>
        ScuStimulatorMultiInstanceMode,
        /// <summary>
        /// RtFeedback and VideoSync come after the multi-instance entry and so depend on the exact
        /// number of stimulators.
        /// </summary>
        RtFeedback,
        VideoSync
    }
}
