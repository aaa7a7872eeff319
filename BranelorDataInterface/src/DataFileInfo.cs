/*
 * Holds a recording file's descriptive settings, such as layouts, recorder start and stop times,
 * data offsets, trigger values and the explorer time window, and converts them to and from XML
 * with YAXLib. The attributes decide what happens to a property missing from the XML on reading:
 * Ignore with a DefaultValue fills in that value without error, and Warning only reports it.
 * YAXDontSerialize keeps a property out of the XML entirely. The read-only time properties are
 * computed from DateTimeRecorderStart and the stored offsets on each get.
 */
using System;
using System.Collections.Generic;
using YAXLib;

using BranelorData = Branelor.RawDataFileIO;
using Branelor.Tools;
using Branelor.MeaConfigurations;
using Branelor.DeviceTools;
using NorneMex.Core.Streams;

namespace Branelor.DataInterface
{
    /// <summary>
    /// DataFileInfo
    /// </summary>
    public class DataFileInfo
    {
        #region Private Member Variables

        /// <summary>
        /// Backing fields for the three layouts whose public properties have only setters; code in
        /// this assembly reads them through the internal Get methods.
        /// </summary>
        private MeaLayout meaLayoutElectrode;
        private MeaLayout meaLayoutAnalog;
        private MeaLayout meaLayoutDigital;

        #endregion // Private Member Variables

        #region Construction, Initializing

        /// <summary>
        /// DataFileInfo
        /// </summary>
        public DataFileInfo()
        {
            // New objects start at version 2. When deserialized XML lacks the Version attribute,
            // the declared default of 1 applies instead.
            Version = 2;
        }

        #endregion // Construction, Initializing

        #region Public Member Variables, Properties

        /// <summary>
        /// ReRecordingInfos
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public List<ReRecordingInfo> ReRecordingInfos { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 1)]
        [YAXAttributeForClass()]
        public int Version { get; private set; }

        /// <summary>
        /// AllInOneFile
        /// </summary>
        public bool AllInOneFile { get; set; }

        /// <summary>
        /// MultiwellType
        /// </summary>
        public int MultiwellType { get; set; }

        /// <summary>
        /// MultiLinearType
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int MultiLinearType { get; set; }

        /// <summary>
        /// W2100MultiWell
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        [YAXAttributeForClass()]
        public bool W2100MultiWell { get; set; }

        /// <summary>
        /// MeaLayoutElectrode
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutElectrode
        {
            // With only a public setter, code outside this assembly can assign the layout but
            // cannot read it back.
            set { this.meaLayoutElectrode = value; }
        }

        /// <summary>
        /// Returns null until a layout has been assigned through MeaLayoutElectrode.
        /// </summary>
        internal MeaLayout GetMeaLayoutElectrode()
        {
            return meaLayoutElectrode;
        }

        /// <summary>
        /// MeaLayoutAnalog
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutAnalog
        {
            set { this.meaLayoutAnalog = value; }
        }

        /// <summary>
        /// Returns null until a layout has been assigned through MeaLayoutAnalog.
        /// </summary>
        internal MeaLayout GetMeaLayoutAnalog()
        {
            return meaLayoutAnalog;
        }

        /// <summary>
        /// MeaLayoutDigital
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutDigital
        {
            set { this.meaLayoutDigital = value; }
        }

        /// <summary>
        /// Returns null until a layout has been assigned through MeaLayoutDigital.
        /// </summary>
        internal MeaLayout GetMeaLayoutDigital()
        {
            return meaLayoutDigital;
        }

        /// <summary>
        /// MeaLayoutSideband
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutSideband { get; set; }

        /// <summary>
        /// MeaLayoutQuality
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutQuality { get; set; }

        /// <summary>
        /// MeaLayoutPeltavikQuality
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutPeltavikQuality { get; set; }

        /// <summary>
        /// Layouts of the files of version 1, whose streams hold no layout of their own
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public MeaLayout ElectrodeLayout { get; set; }

        /// <summary>
        /// Set to null without error when the XML has no such element, as with ElectrodeLayout.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public MeaLayout AllElectrodesLayout { get; set; }

        /// <summary>
        /// Set to null without error when the element is missing.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public MeaLayout SpikeStreamLayout { get; set; }

        /// <summary>
        /// MultiLinearLayoutInfo
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }


        /// <summary>
        /// DateTimeRecorderStart
        /// </summary>
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStart { get; set; }

        /// <summary>
        /// DateTimeRecorderStop
        /// </summary>
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStop { get; set; }

        /// <summary>
        /// FirstTimeStamp
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public Int64 FirstTimeStamp { get; set; }

        /// <summary>
        /// TimeOffsetFirstRecordedData
        /// </summary>
        public Int64 TimeOffsetFirstRecordedData { get; set; }


        /// <summary>
        /// ExplorerTimeWindowStart
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = -1)]
        public Int64 ExplorerTimeWindowStart { get; set; }

        /// <summary>
        /// ExplorerTimeWindowStop
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = -1)]
        public Int64 ExplorerTimeWindowStop { get; set; }

        /// <summary>
        /// IsExplorerTimeWindowUsed
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public Boolean IsExplorerTimeWindowUsed { get; set; }


        /// <summary>
        /// TriggerStart
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public Int64 TriggerStart { get; set; }

        /// <summary>
        /// TriggerStop
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public Int64 TriggerStop { get; set; }




        /// <summary>
        /// Computed on each get, so it is never written to the XML.
        /// </summary>
        [YAXDontSerialize()]
        public DateTime DateTimeFirstRecordedData
        {
            get
            {
                // TimeSpan counts 100 ns ticks, so multiplying by 10 treats the offset as
                // microseconds. An offset of 1,500,000 gives 15,000,000 ticks, which lands 1.5 s
                // after DateTimeRecorderStart.
                return DateTimeRecorderStart + new TimeSpan(TimeOffsetFirstRecordedData * 10);
            }
        }


        [YAXDontSerialize()]
        public Int64 Duration
        {
            get
            {
                // Result is in the offsets' units. A first offset of 1,000 and a last of
                // 61,000,000 give 60,999,000, about 61 s on the microsecond scale. It is negative
                // if the last offset is below the first.
                return TimeOffsetLastRecordedData - TimeOffsetFirstRecordedData;
            }
        }

        /// <summary>
        /// TimeOffsetLastRecordedData
        /// </summary>
        public Int64 TimeOffsetLastRecordedData { get; set; }

        [YAXDontSerialize()]
        public DateTime DateTimeLastRecordedData
        {
            get
            {
                // Uses the same microsecond-to-tick scaling as DateTimeFirstRecordedData, applied
                // to the last offset.
                return DateTimeRecorderStart + new TimeSpan(TimeOffsetLastRecordedData * 10);
            }
        }


        /// <summary>
        /// SwVersion
        /// </summary>
        public string SwVersion { get; set; }

        /// <summary>
        /// DataSource
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// DeviceID
        /// </summary>
        public DeviceID DeviceID { get; set; }



        /// <summary>
        /// FileGuid
        /// </summary>
        [YAXDontSerialize()]
        public Guid FileGuid { get; set; }

        /// <summary>
        /// FileDate
        /// </summary>
        [YAXDontSerialize()]
        public DateTime FileDate { get; set; }

        /// <summary>
        /// CultureName
        /// </summary>
        [YAXDontSerialize()]
        public string CultureName { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [YAXDontSerialize()]
        public string Description { get; set; }

        /// <summary>
        /// StartTriggerType
        /// </summary>
        [YAXDontSerialize()]
        public NorneMex.Core.Instruments.TriggerHandling.EnTriggerType StartTriggerType { get; set; }

        /// <summary>
        /// StopTriggerType
        /// </summary>
        [YAXDontSerialize()]
        public NorneMex.Core.Instruments.TriggerHandling.EnTriggerType StopTriggerType { get; set; }

        /// <summary>
        /// StartTriggerStreamGuid
        /// </summary>
        [YAXDontSerialize()]
        public Guid StartTriggerStreamGuid { get; set; }

        /// <summary>
        /// StopTriggerStreamGuid
        /// </summary>
        [YAXDontSerialize()]
        public Guid StopTriggerStreamGuid { get; set; }

        #endregion // Public Member Variables, Properties    

        #region Public Methods

        /// <summary>
        /// GetXmlString
        /// </summary>
        public string GetXmlString()
        {
            // Serializes through YaxSerialization, with the YAXLib attributes on the properties
            // shaping the output.
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// FromXmlString
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out DataFileInfo settings)
        {
            // Under ThrowErrorsOnly only errors throw, so layout elements marked Warning may be
            // missing without stopping the read. The parsed object comes back through settings,
            // and the outcome comes back as the ResultTuple.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }

        /// <summary>
        /// Returns true if the experiment had a MEA layout with multiple columns or multiple rows
        /// </summary>
        public bool IsMultiLinearLayout()
        {
            // Only a MultiLinearType above 0 counts. 0, which is also the value used when the
            // element is missing, gives false, as do negative values.
            if (MultiLinearType > 0)
            {
                return true;
            }
            return false;
        }

        #endregion // Public Methods
    }
}
