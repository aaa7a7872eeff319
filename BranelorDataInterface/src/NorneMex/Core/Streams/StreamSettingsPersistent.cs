using System.Collections.Generic;
using System.Linq;
using Branelor.DataInterface;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using YAXLib;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// The stream settings of a recording as the recorder stores them beside the raw data file: the
    /// data file information and the settings of every recorded stream. It stands in this part
    /// because it holds a DataFileInfo.
    /// </summary>
    [YAXSerializeAs("StreamSettingsPersistent")]
    public class StreamSettingsPersistent
    {
        /// <summary>
        /// Extension of the raw data files written by the recorder
        /// </summary>
        public static readonly string SampledDataFileExtension = "msrd";

        public StreamSettingsPersistent()
            : this(new DataFileInfo())
        {
        }

        public StreamSettingsPersistent(DataFileInfo dataFileInfo)
        {
            Version = 2;
            RecorderDataFileSettings = dataFileInfo;
            AllSettings = new List<StreamSettings>();
        }

        /// <summary>
        /// 1 for files that keep the MEA layouts in the data file information only
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 1)]
        [YAXAttributeForClass()]
        public int Version { get; private set; }

        public DataFileInfo RecorderDataFileSettings { get; set; }

        public List<StreamSettings> AllSettings { get; set; }

        /// <summary>
        /// The layout of the electrode streams, null if the data file information holds none
        /// </summary>
        public MeaLayout GetElectrodeMeaLayout()
        {
            return RecorderDataFileSettings.GetMeaLayoutElectrode();
        }

        /// <summary>
        /// The layout of the first stream that has one, null if none has
        /// </summary>
        public MeaLayout GetGlobalMeaLayout()
        {
            return StreamSettings.GetMeaLayout(AllSettings);
        }

        /// <summary>
        /// The name of the raw data file the recorder wrote beside the settings file: the one file
        /// of the recording, or the file of the named array when each array has its own. The
        /// recorder puts suffix after the extension when a file of that name existed already.
        /// </summary>
        public string GetDataFileName(string baseFileName, string arrayName, string suffix)
        {
            string name = RecorderDataFileSettings.AllInOneFile || string.IsNullOrEmpty(arrayName) ? baseFileName : baseFileName + "_" + arrayName;
            return name + "." + SampledDataFileExtension + suffix;
        }

        public string ToXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// Reads the settings from XML. The XML holds no channel routing of the layouts: each layout
        /// of the streams and of the data file information gets it back from its electrodes.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out StreamSettingsPersistent settings, string configFilePath)
        {
            ResultTuple result = YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            if (settings != null)
            {
                DataFileInfo info = settings.RecorderDataFileSettings;
                var layouts = settings.AllSettings.SelectMany(s => new[] { s.MeaLayout, s.DisplayMeaLayout }).Concat(new[]
                {
                    info.GetMeaLayoutElectrode(), info.GetMeaLayoutAnalog(), info.GetMeaLayoutDigital(), info.MeaLayoutSideband, info.MeaLayoutQuality,
                    info.MeaLayoutPeltavikQuality, info.ElectrodeLayout, info.AllElectrodesLayout, info.SpikeStreamLayout
                });
                foreach (MeaLayout layout in layouts.Where(l => l?.MultiWellInfo != null))
                {
                    layout.MultiWellInfo.RecreateChannelRoutingFromElectrodes(layout.electrodes);
                }
            }

            return result;
        }
    }
}
