using System;

namespace Branelor.DataStream {
    #region Data Streams

    /// <summary>
    /// State of DataQueue
    /// </summary>
    public enum enDataQueueState {
        /// <summary>
        /// started
        /// </summary>
        Started,

        /// <summary>
        /// finished
        /// </summary>
        Finished
    };

    /// <summary>
    /// Types
    /// </summary>
    public enum enStreamType {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Analog
        /// </summary>
        Analog,
        /// <summary>
        /// Frame
        /// </summary>
        Frame,
        /// <summary>
        /// Segment
        /// </summary>
        Segment,
        /// <summary>
        /// Event
        /// </summary>
        Event,
        /// <summary>
        /// TimeStamp
        /// </summary>
        TimeStamp,
        /// <summary>
        /// Spike
        /// </summary>
        Spike,
        /// <summary>
        /// TimeValue
        /// </summary>
        TimeValue,
        /// <summary>
        /// Marker
        /// </summary>
        Marker,
    }

    /// <summary>
    /// Raw data types
    /// </summary>
    public enum enRawDataType {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// SByte
        /// </summary>
        SByte,
        /// <summary>
        /// Short
        /// </summary>
        Short,
        /// <summary>
        /// Int
        /// </summary>
        Int,
        /// <summary>
        /// Long
        /// </summary>
        Long,
        /// <summary>
        /// Byte
        /// </summary>
        Byte,
        /// <summary>
        /// UShort
        /// </summary>
        UShort,
        /// <summary>
        /// UInt
        /// </summary>
        UInt,
        /// <summary>
        /// ULong
        /// </summary>
        ULong,
        /// <summary>
        /// Single
        /// </summary>
        Single,
        /// <summary>
        /// Double
        /// </summary>
        Double,
        /// <summary>
        /// String
        /// </summary>
        String,
    }

    /// <summary>
    /// SubTypes of segment stream
    /// </summary>
    public enum enSegmentSubType {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Spike
        /// </summary>
        Spike,
        /// <summary>
        /// Sweep
        /// </summary>
        Sweep,
        /// <summary>
        /// Average
        /// </summary>
        Average,
        /// <summary>
        /// Cutout of a signal
        /// </summary>
        Cutout,
        /// <summary>
        /// Spike cutouts of the spike sorter
        /// </summary>
        SpikeCutouts,
        /// <summary>
        /// Voltage cutouts of the spike detector
        /// </summary>
        enVoltage,
        /// <summary>
        /// Sweeps
        /// </summary>
        SweepStream,
        /// <summary>
        /// Averaged sweeps
        /// </summary>
        AverageSweepStream,
        /// <summary>
        /// Raw segments of an older recording
        /// </summary>
        RawSegments,
        /// <summary>
        /// Electrode stimulus status
        /// </summary>
        ssElectrodeStimulusStatus,
        /// <summary>
        /// Frame status
        /// </summary>
        ssFrameStatus,
    }

    /// <summary>
    /// SubTypes of event stream
    /// </summary>
    public enum enEventSubType {
        /// <summary>
        /// User Input
        /// </summary>
        UserInput = 0,
        /// <summary>
        /// Digital Port
        /// </summary>
        DigitalPort,
        /// <summary>
        /// Data Based
        /// </summary>
        DataBased,
        /// <summary>
        /// Timer
        /// </summary>
        Timer,
        /// <summary>
        /// Stg SideBand
        /// </summary>
        StgSideband,
        /// <summary>
        /// Scu Stg SideBand
        /// </summary>
        ScuStgSideband,
        /// <summary>
        /// Feedback
        /// </summary>
        Feedback,
        /// <summary>
        /// Acquisition
        /// </summary>
        Acquisition,
        /// <summary>
        /// Event
        /// </summary>
        Event,
        /// <summary>
        /// Time
        /// </summary>
        Time,
        /// <summary>
        /// User defined
        /// </summary>
        UserDefined,
        /// <summary>
        /// User event
        /// </summary>
        UserEvent,
        /// <summary>
        /// Custom event
        /// </summary>
        CustomEvent,
        /// <summary>
        /// Virtual
        /// </summary>
        Virtual,
        /// <summary>
        /// Stimulus generator
        /// </summary>
        STG,
        /// <summary>
        /// TTL input
        /// </summary>
        TTLInput,
        /// <summary>
        /// Rising edge of an analog signal
        /// </summary>
        AnalogEvent_Rising_Edge,
        /// <summary>
        /// Falling edge of an analog signal
        /// </summary>
        AnalogEvent_Falling_Edge,
        /// <summary>
        /// Stimulus trigger
        /// </summary>
        StimTriggerEvents,
        /// <summary>
        /// Manual trigger
        /// </summary>
        ManualTriggerEvents,
        /// <summary>
        /// Gain change
        /// </summary>
        IGainChangeEvents,
        /// <summary>
        /// Digital input
        /// </summary>
        DTlEvents,
        /// <summary>
        /// Action potential features
        /// </summary>
        afActionPotential,
        /// <summary>
        /// Scalar features
        /// </summary>
        afScalars,
        /// <summary>
        /// Spike features
        /// </summary>
        afSpikes,
        /// <summary>
        /// Waveform features
        /// </summary>
        afWaveformData,
        /// <summary>
        /// Spike raster
        /// </summary>
        esSpikeRaster,
        /// <summary>
        /// Quality information of single cells
        /// </summary>
        siCellIndividualQualityInfo,
    }

    /// <summary>
    /// SubTypes of frame stream
    /// </summary>
    public enum enFrameSubType {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// CMosSensor
        /// </summary>
        CMosSensor,
        /// <summary>
        /// Electrode
        /// </summary>
        Electrode,
    }

    /// <summary>
    /// SubTypes of analog stream
    /// </summary>
    public enum enAnalogSubType {
        /// <summary>
        /// Electrode
        /// </summary>
        Electrode = 0,
        /// <summary>
        /// Auxiliary
        /// </summary>
        Auxiliary,
        /// <summary>
        /// Digital
        /// </summary>
        Digital,
        /// <summary>
        /// StgWaveform
        /// </summary>
        StgWaveform,
        /// <summary>
        /// Acquisition Info
        /// </summary>
        AcquisitionInfo,
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// Mapping
        /// </summary>
        Mapping,
        /// <summary>
        /// Continuous spike data
        /// </summary>
        SpikeContinuous,
        /// <summary>
        /// General
        /// </summary>
        eGeneral,
        /// <summary>
        /// Raw data
        /// </summary>
        sgRawDataAnalog,
        /// <summary>
        /// Calculated data
        /// </summary>
        sgRawCalAnalog,
        /// <summary>
        /// Enhanced MEA data
        /// </summary>
        sgMeaEnhanced,
    }

    /// <summary>
    /// Sub Types of Marker stream
    /// </summary>
    public enum enMarkerSubType {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
    }
    #endregion

    #region Marker

    /// <summary>
    /// Marker sources
    /// </summary>
    public enum EnMarkerSource {
        /// <summary>
        /// triggered by device
        /// </summary>
        Device = 0,
        /// <summary>
        /// triggered by application
        /// </summary>
        Application,
        /// <summary>
        /// manually triggered by user
        /// </summary>
        User,
    };

    /// <summary>
    /// Marker types
    /// </summary>
    public enum EnMarkerType {
        /// <summary>
        /// message
        /// </summary>
        Message = 0,
        /// <summary>
        /// error
        /// </summary>
        Error,
        /// <summary>
        /// separator
        /// </summary>
        Separator,
    };
    #endregion

    #region Segment

    /// <summary>
    /// Segment types
    /// </summary>
    public enum enSegmentType {
        /// <summary>
        /// undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// segment streaming 0: continuous cutout of signal
        /// </summary>
        Cutout,

        /// <summary>
        /// segment streaming 0: average of each segment (during recording)
        /// </summary>
        Average,
        /// <summary>
        /// Spike cutout
        /// </summary>
        enSpike,
        /// <summary>
        /// Fixed window
        /// </summary>
        Fixed,
        /// <summary>
        /// Information segment
        /// </summary>
        INFO_SEGMENT,
    }
    #endregion
}
