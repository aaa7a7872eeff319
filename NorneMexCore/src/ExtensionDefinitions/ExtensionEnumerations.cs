/*
 * Maps the category, operation-mode and cardinality names in plug-in metadata to enums and back.
 * Device and palette categories use fixed lookup tables in both directions, and Parse scans a
 * table for the exact text, falling back to NONE. Parsing is case-sensitive and never throws, but
 * the table lookups throw for a value that has no entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorneMex.Core.ExtensionDefinitions
{
    /// <summary>
    /// The categories that a plug-in's metadata names as strings, and their conversion from and to
    /// those strings. Names that stand for the same category share its value.
    /// </summary>
    public static class ExtensionEnumerations
    {
        /// <summary>
        /// NONE (0) and None (1) differ only by case and are separate categories: 0 is the enum's
        /// default and what parsing returns for unknown text, while 1 is a real category.
        /// </summary>
        public enum DeviceCategory
        {
            /// <summary>No valid category.</summary>
            NONE = 0,

            /// <summary>An instrument that drives no device, such as an analyzer.</summary>
            None = 1,
            /// <summary>
            /// An alias shares the value of the member it names, so Analysis equals None, and the
            /// tables below can hold each value only once.
            /// </summary>
            Analysis = None,

            DataAcquisition = 2,
            DaqAcquisition = DataAcquisition,
            Dacq = DataAcquisition,

            Replayer = 3,
            Analyzer = Replayer,

            Stimulation = 4,
            Stimulator = Stimulation,
            Stimulator2 = Stimulation,

            W2100Stimulation = 5,
            W2100Stimulator = W2100Stimulation,

            ScuStimulation = 6,
            ScuStimulator = ScuStimulation,

            DataSource = 7,
            StreamingData = 8,
            Stimulus = 9,
            Feedback = 10,
            ItemTemplate = 11,
            Item = 12,
            HeadstageSelector = 13,
            Group = 14,

            /// <summary>The headstages of a data acquisition device, in their two versions.</summary>
            HsVersion1 = 15,
            HsVersion2 = 16,
        }

        public enum PaletteCategory
        {
            NONE,
            General,
            Neuro,
            DataAcquisition,
            Stimulation,
            Recorder,
            EventDetection,
        }

        public enum OperationMode
        {
            NONE,
            Experimenter,
            Instrument,
        }

        public enum InstrumentCardinality
        {
            NONE,
            Single,
            Multiple,
        }

        /// <summary>
        /// The table is keyed by value, so one entry covers a category and all its aliases. For the
        /// three stimulation categories the stored text differs from the member names, so parsing a
        /// name such as "Stimulation" gives NONE. HsVersion1 and HsVersion2 have no entry.
        /// </summary>
        private static readonly Dictionary<DeviceCategory, string> DeviceCategoryStrings = new Dictionary<DeviceCategory, string>
        {
            { DeviceCategory.NONE, "NONE" },
            { DeviceCategory.None, "None" },
            { DeviceCategory.DataAcquisition, "DataAcquisition" },
            { DeviceCategory.Replayer, "Replayer" },
            { DeviceCategory.Stimulation, "StimulatorMEA2100" },
            { DeviceCategory.W2100Stimulation, "StimulatorW2100" },
            { DeviceCategory.ScuStimulation, "StimulatorME2100Scu" },
            { DeviceCategory.DataSource, "DataSource" },
            { DeviceCategory.StreamingData, "StreamingData" },
            { DeviceCategory.Stimulus, "Stimulus" },
            { DeviceCategory.Feedback, "Feedback" },
            { DeviceCategory.ItemTemplate, "ItemTemplate" },
            { DeviceCategory.Item, "Item" },
            { DeviceCategory.HeadstageSelector, "HeadstageSelector" },
            { DeviceCategory.Group, "Group" },
        };

        /// <summary>
        /// This table holds display text, not member names: parsing "Data Sources" gives
        /// DataAcquisition, while "DataAcquisition" gives NONE.
        /// </summary>
        private static readonly Dictionary<PaletteCategory, string> PaletteCategoryStrings = new Dictionary<PaletteCategory, string>
        {
            { PaletteCategory.NONE, "NONE" },
            { PaletteCategory.General, "General" },
            { PaletteCategory.Neuro, "Neuro" },
            { PaletteCategory.DataAcquisition, "Data Sources" },
            { PaletteCategory.Stimulation, "Stimulators" },
            { PaletteCategory.Recorder, "Recorder" },
            { PaletteCategory.EventDetection, "Event Detection" },
        };

        public static string GetDeviceCategoryString(DeviceCategory deviceCategory)
        {
            // The dictionary indexer throws KeyNotFoundException for a value without an entry,
            // such as HsVersion1.
            return DeviceCategoryStrings[deviceCategory];
        }

        /// <summary>
        /// The category named by <paramref name="deviceCategory"/>, NONE if the string names none.
        /// </summary>
        public static DeviceCategory ParseDeviceCategoryString(string deviceCategory)
        {
            return Parse(DeviceCategoryStrings, deviceCategory, DeviceCategory.NONE);
        }

        public static string GetPaletteCategoryDisplayString(PaletteCategory paletteCategory)
        {
            return PaletteCategoryStrings[paletteCategory];
        }

        public static PaletteCategory ParsePaletteCategoryString(string paletteCategory)
        {
            return Parse(PaletteCategoryStrings, paletteCategory, PaletteCategory.NONE);
        }

        public static string GetOperationModeString(OperationMode operationMode)
        {
            // Returns the member name, such as "Experimenter"; this enum has no lookup table.
            return operationMode.ToString();
        }

        public static InstrumentCardinality ParseCardinalityString(string cardinality)
        {
            // This is an exact match on the member names: "Single" gives Single, while "single",
            // null or any other text gives NONE.
            return cardinality == InstrumentCardinality.Single.ToString() ? InstrumentCardinality.Single
                : cardinality == InstrumentCardinality.Multiple.ToString() ? InstrumentCardinality.Multiple
                : InstrumentCardinality.NONE;
        }

        private static T Parse<T>(Dictionary<T, string> strings, string text, T notFound)
        {
            // Returns the key of the first entry whose text equals text exactly. DefaultIfEmpty
            // supplies notFound when nothing matches, so First does not throw, and null text
            // matches nothing.
            return strings.Where(entry => entry.Value == text).Select(entry => entry.Key).DefaultIfEmpty(notFound).First();
        }
    }
}
