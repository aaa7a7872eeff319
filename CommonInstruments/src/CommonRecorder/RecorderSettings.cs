using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Branelor.Tools;
using GalteLio.Persistance;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Utilities;
using YAXLib;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// Settings of the recorder: where and under which name it writes, and its trigger setup.
    /// </summary>
    public class RecorderSettings : InstrumentSettings
    {
        public RecorderSettings()
        {
            Version = 1;
            BaseFileName = "Recording";
            ActualFileName = string.Empty;
            PathToDataFiles = string.Empty;
            UserConfigFilePath = string.Empty;
            TriggerSetup = new TriggerSetup();
        }

        public string BaseFileName { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = "")]
        public string FileDescription { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public EnFilenamePrefixSuffix Prefix { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public EnFilenamePrefixSuffix Suffix { get; set; }

        /// <summary>
        /// Whether all streams go into one file.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool AllInOneFile { get; set; }

        /// <summary>
        /// The name of the recording being (or last) written, without folder and extension.
        /// </summary>
        [YAXDontSerialize]
        public string ActualFileName { get; set; }

        [YAXDontSerialize]
        public string PathToDataFiles { get; set; }

        [YAXDontSerialize]
        public string UserConfigFilePath { get; set; }

        /// <summary>
        /// Set when the file name is given from outside, so that it is not made from the base name.
        /// </summary>
        [YAXDontSerialize]
        public bool SkipFileNameCreation { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool AppendNumberSuffixOnFirstFile { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool SubtractFirstTimeStamp { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public TriggerSetup TriggerSetup { get; set; }

        [YAXDontSerialize]
        public string SettingsFileExtension => "msrs";

        [YAXDontSerialize]
        public string XmlFileExtension => "xml";

        [YAXDontSerialize]
        public string HtmlFileExtension => "html";

        /// <summary>
        /// The path of the next recording without extension: the data folder and, unless it was
        /// given from outside, the base name as file name.
        /// </summary>
        public string CreateActualFileNameWithPath()
        {
            if (!SkipFileNameCreation || string.IsNullOrEmpty(ActualFileName))
            {
                CreateActualFileName();
            }

            return Path.Combine(PathToDataFiles, ActualFileName);
        }

        /// <summary>
        /// The file name from the prefix, the base name and the suffix, e.g.
        /// "2024-05-01T10-30-00_Recording". AppendNumber numbers every file, the first one too, with
        /// the first number whose settings file is not yet in the data folder ("Recording_0001",
        /// "Recording_0002", ...); without it a number is added only when the file is made and its
        /// name is taken.
        /// </summary>
        public void CreateActualFileName()
        {
            int number = 0;
            do
            {
                number++;
                string prefix = NamePart(Prefix, number);
                string suffix = NamePart(Suffix, number);
                ActualFileName = (prefix.Length > 0 ? prefix + "_" : string.Empty) + BaseFileName + (suffix.Length > 0 ? "_" + suffix : string.Empty);
            }
            while ((Prefix == EnFilenamePrefixSuffix.AppendNumber || Suffix == EnFilenamePrefixSuffix.AppendNumber)
                   && File.Exists(Path.Combine(PathToDataFiles, ActualFileName + "." + SettingsFileExtension)));
        }

        private static string NamePart(EnFilenamePrefixSuffix part, int number)
        {
            switch (part)
            {
                case EnFilenamePrefixSuffix.Date:
                    return System.DateTime.Now.ToString("yyyy-MM-dd");
                case EnFilenamePrefixSuffix.DateTime:
                    return System.DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss");
                case EnFilenamePrefixSuffix.AppendNumber:
                    return number.ToString("0000");
                default:
                    return string.Empty;
            }
        }

        public override string GetXmlString()
        {
            return new YAXSerializer(typeof(RecorderSettings)).Serialize(this);
        }

        /// <summary>
        /// Takes the settings from XML, the settings element itself or an element holding it.
        /// </summary>
        public ResultTuple LoadFromXmlString(string xmlSettingsNodeString)
        {
            var element = XElement.Parse(xmlSettingsNodeString);
            if (element.Name.LocalName != nameof(RecorderSettings))
            {
                element = element.Element(nameof(RecorderSettings)) ?? (XElement)element.FirstNode;
            }

            var result = YaxSerialization.FromXmlString(element.ToString(), out RecorderSettings read, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            if (result.IsOK())
            {
                foreach (var property in typeof(RecorderSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanWrite && property.GetCustomAttribute<YAXDontSerializeAttribute>() == null)
                    {
                        property.SetValue(this, property.GetValue(read));
                    }
                }

                TriggerSetup = TriggerSetup ?? new TriggerSetup();
            }

            return result;
        }
    }
}
