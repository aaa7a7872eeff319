using System;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// differnt stimulator pattern primitives that exist
    /// </summary>
    public enum enPrimitiveType
    {
        /// <summary>
        /// Members have explicit integer values, so adding or reordering members leaves existing
        /// numbers unchanged. Keep them stable if they are stored or exchanged as integers.
        /// </summary>
        Arbitrary = 0,
        BiPhasicPulse = 1,
        BiPhasicRamp = 2,
        Sinus = 3,
        Constant = 4,
        Undefined = 5,
        Loop = 6,
        PositivePulse = 7
    }

    /// <summary>
    /// defines if all channels connected to the stimulator are selected or blanked or just specific channels have been selected or blanked
    /// </summary>
    public enum enBlankingMode
    {
        All = 0,
        Selected = 1
    }

    /// <summary>
    /// defines the stimulation protocol, is it a step or is it a ramp
    /// </summary>
    public enum enStimulatorProtocol
    {
        Step = 0,
        Ramp = 1
    }

    /// <summary>
    /// defines if voltage or current stimulation mode is used
    /// </summary>
    public enum enOutputMode
    {
        Voltage = 0,
        Current = 1
    }

    /// <summary>
    /// The name is used as spelled, because renaming changes every reference to it.
    /// </summary>
    public enum enOutputRestriciton
    {
        None = 0,
        PositiveRange= 1
    }

    /// <summary>
    /// type of a headstage
    /// </summary>
    public enum EnScuHeadstageId : Int32
    {
        /// <summary>
        /// No head stage connected
        /// </summary>
        NotConnected = 0,

        /// <summary>
        /// Standard headstage
        /// </summary>
        Me2100 = 13,

        /// <summary>
        /// LP headstage
        /// </summary>
        Mea2100Lp = 19,

        /// <summary>
        /// Betascreen headstage with up to 120 channels
        /// </summary>
        Mea2100Betascreen = 20,

        /// <summary>
        /// MU badge
        /// </summary>
        Me2100MuPa32 = 21,

        /// <summary>
        /// 120 channel LP headstage
        /// </summary>
        Mea2100Lp120 = 23,

        /// <summary>
        /// LP ECP 5 headstage, like standard LP 
        /// with extended stimulation voltage range
        /// </summary>
        Mea2100LpECP5 = 24,

        /// <summary>
        /// 32 channel headstage for ICE
        /// </summary>
        Me210032Ice40 = 29,

        /// <summary>
        /// Headstages on an SCU connector, numbered as the SCU reports them
        /// </summary>
        Id12MW60M30 = 5,
        Id1e6SteelWires = 6,
        HsPt55MEA = 7,
        HsCMOS128A = 8,
        HsIDP128A = 9,
        HsIDP128B = 10,
        HsSp2S12RT75 = 11,

        /// <summary>
        /// A headstage that the stimulation tool has no type for
        /// </summary>
        Invalid = -1,

        /// <summary>
        /// Used to mark headstage that should be ignore 
        /// in Delphy and AlreLix. 
        /// Mask is defined in CommonMode module
        /// </summary>
        HasNoHs = 1 << 12, // _IGNORED_HEADSTAGE_MASK
    };
}
