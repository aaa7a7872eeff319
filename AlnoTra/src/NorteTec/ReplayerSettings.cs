/*
 * Holds replayer settings on top of the shared instrument settings. All of its own members are
 * excluded from XML, so GetXmlString writes only members this class does not mark with
 * YAXDontSerialize. FromXmlString reads settings back.
 */
using System;

using BranelorDisplayControls;
using NorneMex.Core.Instruments.Accessories;

using YAXLib;

namespace AlnoTra.NorteTec
{
    public class ReplayerSettings : InstrumentSettings
    {
        [YAXDontSerialize]
        public string PathToDataFiles { get; set; }
        
        [YAXDontSerialize]
        public string FileName { get; set; }

        [YAXDontSerialize]
        public string DateTimeStart { get; set; }
        
        [YAXDontSerialize]
        public string DateTimeStop { get; set; }

        [YAXDontSerialize]
        public string SwVersion { get; set; }

        [YAXDontSerialize]
        public DaqDisplaySettings DaqDisplaySettings { get; set; }

        [YAXDontSerialize]
        public string PathToConfigFiles { get; set; }

        [YAXDontSerialize]
        public string ProductName { get; set; }

        /// <summary>
        /// Defaults: version 1, data files in the user's Personal folder, no file selected, and
        /// fresh display settings.
        /// </summary>
        public ReplayerSettings():base()
        {
            this.Version = 1;
            this.PathToDataFiles = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            this.FileName = string.Empty;
            this.DaqDisplaySettings = new DaqDisplaySettings();
        }

        public override string GetXmlString()
        {
            YAXLib.YAXSerializer ser = new YAXLib.YAXSerializer(typeof(ReplayerSettings));
            return ser.Serialize(this);
        }

        public static Branelor.Tools.ResultTuple FromXmlString(string xmlSettingsNodeString, out ReplayerSettings settings)
        {
            // Uses the ThrowErrorsOnly policy; success or failure is reported through the returned
            // ResultTuple.
            return NorneMex.Utilities.YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }
    }
}
