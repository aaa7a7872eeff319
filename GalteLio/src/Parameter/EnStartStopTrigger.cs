/*
 * Lists the sources that can start and stop a process: manual, data acquisition, each of sixteen
 * digital input bits, and realtime feedback. Every member carries two ExtraDescription strings.
 */
using System;

namespace GalteLio.Parameter
{
    /// <summary>
    /// Implicit values run from 0: Manual is 0, Dacq is 1, DigIn1 is 2, DigIn16 is 17 and
    /// RealtimeFeedback is 18.
    /// </summary>
    [Serializable]
    public enum EnStartStopTrigger
    {
        [ExtraDescription("Manual", "Manual")]
        Manual,

        [ExtraDescription("Dacq", "Dacq")]
        Dacq,

        /// <summary>
        /// Member numbering is one-based while the second description names the zero-based bit, so
        /// DigIn1 maps to bit 0 and DigIn16 to bit 15.
        /// </summary>
        [ExtraDescription("Digital In 1", "Digital In Bit 0")]
        DigIn1,

        [ExtraDescription("Digital In 2", "Digital In Bit 1")]
        DigIn2,

        [ExtraDescription("Digital In 3", "Digital In Bit 2")]
        DigIn3,

        [ExtraDescription("Digital In 4", "Digital In Bit 3")]
        DigIn4,

        /// <summary>
        /// From DigIn5 on, both strings use the bit wording, so DigIn5 reads "Digital In Bit 4".
        /// </summary>
        [ExtraDescription("Digital In Bit 4", "Digital In Bit 4")]
        DigIn5,

        [ExtraDescription("Digital In Bit 5", "Digital In Bit 5")]
        DigIn6,

        [ExtraDescription("Digital In Bit 6", "Digital In Bit 6")]
        DigIn7,

        [ExtraDescription("Digital In Bit 7", "Digital In Bit 7")]
        DigIn8,

        [ExtraDescription("Digital In Bit 8", "Digital In Bit 8")]
        DigIn9,

        [ExtraDescription("Digital In Bit 9", "Digital In Bit 9")]
        DigIn10,

        [ExtraDescription("Digital In Bit 10", "Digital In Bit 10")]
        DigIn11,

        [ExtraDescription("Digital In Bit 11", "Digital In Bit 11")]
        DigIn12,

        [ExtraDescription("Digital In Bit 12", "Digital In Bit 12")]
        DigIn13,

        [ExtraDescription("Digital In Bit 13", "Digital In Bit 13")]
        DigIn14,

        [ExtraDescription("Digital In Bit 14", "Digital In Bit 14")]
        DigIn15,

        [ExtraDescription("Digital In Bit 15", "Digital In Bit 15")]
        DigIn16,

        [ExtraDescription("Realtime Feedback", "Realtime Feedback")]
        RealtimeFeedback
    }
}
