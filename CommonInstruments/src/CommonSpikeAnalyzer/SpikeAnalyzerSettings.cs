/*
 * Holds the spike analyzer's stored configuration and converts it to and from XML with YAXLib. The
 * constructor sets the defaults used when nothing else is set. The view model writes bin time, the
 * export flag and the base file name straight into an instance of this class.
 */
using System.Collections.Generic;
using Branelor.Tools;
using BranelorDisplayControls.SpikeAnalyzerDisplay;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using YAXLib;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public class SpikeAnalyzerSettings : InstrumentSettings
    {
        public SpikeAnalyzerSettings()
        {
            this.SpikeAnalyzerDisplaySettings = new SpikeAnalyzerDisplaySettings();
            this.SpikeAnalyzerBinDisplaySettings = new SpikeAnalyzerDisplaySettings();
            this.AnalyzerParameters = new List<EnAllSpikeAnalyzerParameter>{EnAllSpikeAnalyzerParameter.Isi};
            this.AnalyzerBinParameters = new List<EnAllSpikeAnalyzerParameter>{EnAllSpikeAnalyzerParameter.Frequency};
            // Bin time is in nanoseconds, as the view model's unit table shows: 1,000,000,000 is
            // one second.
            this.BinTime = 1000000000;
        }
        
        public SpikeAnalyzerDisplaySettings SpikeAnalyzerDisplaySettings { get; set; }
        public SpikeAnalyzerDisplaySettings SpikeAnalyzerBinDisplaySettings{ get; set; }
        public List<EnAllSpikeAnalyzerParameter> AnalyzerParameters { get; set; }
        public List<EnAllSpikeAnalyzerParameter> AnalyzerBinParameters { get; set; }
        public long BinTime { get; set; }

        /// <summary>
        /// Ignore with a default lets XML lacking this element still load, giving false instead of
        /// an error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsOnlineExportEnabled { get; set; }
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = "")]
        public string BaseFileName { get; set; }

        public override string GetXmlString()
        {
            var serializer = new YAXSerializer(typeof(SpikeAnalyzerSettings));
            var xmlResult = serializer.Serialize(this);
            return xmlResult;
        }

        public ResultTuple FromXmlString(string xmlSettingsNodeString, out SpikeAnalyzerSettings settings)
        {
            // Parsing errors and warnings both throw under this policy; the parsed object comes
            // back through settings.
            return YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }
    }
}
