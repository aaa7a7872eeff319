/*
 * Compile-time channel counts for three hardware variants, plus enums for stimulator mode,
 * data-source bus and data source. Being consts, the values are copied into calling code when it
 * is built.
 */
namespace JaldeVia {

    /// <summary>
    /// Counts per variant; NumberOfSideBandChannels (8) equals NumberOfHeadstagesPerScu (4) times
    /// NumberOfSideBandChannelsPerHS (2).
    /// </summary>
    static public class Me2100ChannelConfiguration
    {
        public const int NumberOfHeadstagesPerScu = 4;
        public const int NumberOfFeedbackChannelsPerHS = 0;
        public const int NumberOfSideBandChannelsPerHS = 2;
        public const int NumberOfFeedbackChannelsA = 1;
        public const int NumberOfFeedbackChannelsB = 0;
        public const int NumberOfSideBandChannels = 8;
        public const int NumberOfScuSideBandChannels = 4;
        public const int NumberOfAnalogChannelsIFB = 8;
        public const int NumberOfDigitalChannels = 1;
    }

    static public class Mea2100ChannelConfiguration {
        public const int NumberOfDigitalChannels = 1;

        public const int NumberOfFeedbackChannelsA = 1;
        public const int NumberOfFeedbackChannelsB = 0;
        public const int NumberOfSideBandChannels = 3;
    }

    static public class Mea21_256_ChannelConfiguration {
        public const int NumberOfDigitalChannels = 1;

        public const int NumberOfFeedbackChannelsA = 1;
        public const int NumberOfFeedbackChannelsB = 0;
        public const int NumberOfSideBandChannelsSingleWell = 2;
        public const int NumberOfSideBandChannels6Well = 12;
        public const int NumberOfSideBandChannels9Well = 18;
    }

    public enum enStgMode { Voltage = 0, Current };

    public enum EnDataSourceBus
    {
        Undefined = 0, 
        PCI = 1,
        USB = 2,
        DataSourceTCPCallbackMultiSequential = 3,
        /// <summary>
        /// The last three members alias earlier values, so Unknown equals USB (2), and a switch can
        /// list only one name of each pair.
        /// </summary>
        BRANELOR_INTERFACE_BOARD = PCI,
        DataSourceUSBCallbackMultiSequential = USB,
        Unknown = USB
    };

    public enum EnDataSource
    {
        Undefined = 0,
        Hardware = 1,
        /// <summary>
        /// DataOutputHandler has the same value as Hardware (1), so the two cannot be told apart at
        /// run time.
        /// </summary>
        DataOutputHandler = Hardware
    };
}
