namespace AlnoTra.SysaLio.RealtimeFeedback
{
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Defines how to detect an event
    /// </summary>
    public enum DetectionType
    {
        /// <summary>
        /// Threshold based detection
        /// </summary>
        [Description("Threshold")]
        Threshold = 0,
        /// <summary>
        /// Manual threshold based on uV
        /// </summary>
        [Description("Manual Threshold")]
        ManualThreshold
    }

    /// <summary>
    /// Threshold slope: Rising/Falling
    /// </summary>
    public enum EnSlope
    {
        /// <summary>
        /// Rising slope
        /// </summary>
        Rising = 0,
        /// <summary>
        /// Falling slope
        /// </summary>
        Falling = 1
    }


    /// <summary>
    /// Defines what to record when an event takes place
    /// </summary>
    public enum RecordingType
    {
        /// <summary>
        /// File filtered data and event information on event
        /// </summary>
        RecordFilteredData = 0,

        /// <summary>
        /// File raw data and event information on event
        /// </summary>
        RecordRawData

    }

    /// <summary>
    /// Defines the required parameters for event detection handling (i.e. spike detection)
    /// </summary>
    public interface IRealtimeFeedbackDetectionParameter
    {
        /// <summary>
        /// Detection method: Threshold or Manual Threshold
        /// </summary>
        DetectionType Detection { get; set; }

        /// <summary>
        /// Standard deviation factor during OnRecording beginning
        /// </summary>
        decimal RisingStdDevFactor { get; set; }

        /// <summary>
        /// Standard deviation factor during OffRecording beginning
        /// </summary>
        decimal FallingStdDevFactor { get; set; }

        /// <summary>
        /// /Rising/Falling(down) - threshold slope
        /// </summary>
        EnSlope Slope { get; set; }

        /// <summary>
        /// Thersholds generated at online
        /// </summary>
        Dictionary<int, decimal> RisingThresholdValue { get; set; }

        /// <summary>
        /// Thersholds generated at online
        /// </summary>
        Dictionary<int, decimal> FallingThresholdValue { get; set; }

    }

}
