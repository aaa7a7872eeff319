/*
 * Holds the SCU stimulator settings and turns them into XML and back without YAXLib. Serialize
 * writes a root element with a Version attribute, then the scalar values, then the
 * StimulationTool's own block. FromXmlString reads that layout with a forward-only reader into a
 * new instance. LoadFromXmlString unwraps the settings element from an outer element, parses it
 * through FromXmlString, and copies the result into the current object.
 * BlockUserInputWhileRecording uses the StimulationTool settings whenever a stimulator is loaded,
 * and a local field otherwise.
 */
using Branelor.StimulationTool;
using Branelor.Tools;
using AlnoTra.Common2100Stimulator;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using YAXLib;

namespace AlnoTra.FenriDex
{
    /// <summary>
    /// This class encapsulates all attributes of a Stimulator Channel Group Setup.
    /// </summary>
    public class ME2100ScuStimulatorSettings : M2100StimulatorSettings
    {
        /// <summary>
        /// This is the root element name that Serialize writes, and its end tag is what stops the
        /// read loop in FromXmlString.
        /// </summary>
        private const string Name = "ME2100ScuStimulatorSettings";

        #region Constructor
        public ME2100ScuStimulatorSettings()
        {
            // Serialize writes this value as the root's Version attribute.
            Version = 2;
        }
        #endregion Constructor

        #region Public-Methods
        public override string GetXmlString()
        {
            return Serialize();
        }

        /// <summary>
        /// Any parse or XML exception is caught and returned as a failed tuple, with settings set
        /// to null. Unknown elements are skipped. Missing elements keep their constructor or
        /// default values.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out ME2100ScuStimulatorSettings settings)
        {
            try
            {
                using (MemoryStream s = new MemoryStream())
                using (StreamWriter sw = new StreamWriter(s))
                {
                    sw.Write(xmlSettingsNodeString);
                    sw.Flush();
                    // Rewinding is needed because the writer leaves the stream at its end, so
                    // without it the reader would see no XML at all.
                    s.Position = 0;

                    //// Create a StimulatorSettings object to receive the data

                    ME2100ScuStimulatorSettings result = new ME2100ScuStimulatorSettings();
                    // This object is created before the loop because the StgMode branch calls Read
                    // on it straight away.
                    result.SettingsStimulationTool = new SettingsStimulationTool();

                    using (XmlTextReader reader = new XmlTextReader(s))
                    {
                        while (reader.Read())
                        {
                            // Reaching the end tag of the root element stops the loop, so no
                            // content after the settings element is read.
                            if (reader.Name == Name && !reader.IsStartElement())
                                break;

                            if (reader.IsStartElement())
                            {
                                if (reader.Name == "UserDefinedName")
                                    result.UserDefinedName = reader.ReadElementString();
                                else if (reader.Name == "IsInstrumentWindowOpen")
                                    result.IsInstrumentWindowOpen = bool.Parse(reader.ReadElementString());
                                else if (reader.Name == "ScuStimulatorMode")
                                    result.ScuStimulatorMode = int.Parse(reader.ReadElementString());
                                else if (reader.Name == "IsScuStimulatorMultiInstance")
                                    result.IsScuStimulatorMultiInstance = bool.Parse(reader.ReadElementString());
                                else if (reader.Name == "StgMode")
                                {
                                    // The stimulation tool block is read right after StgMode,
                                    // which matches Serialize, where it is written straight after
                                    // StgMode. An unknown enum name throws and becomes a failed
                                    // tuple.
                                    result.StgMode = (enStgMode)Enum.Parse(typeof(enStgMode), reader.ReadElementString());
                                    result.SettingsStimulationTool.Read(reader);
                                }
                            }
                        }
                    }
                    settings = result;
                }
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e)
            {
                settings = null;
                return ResultTuple.CreateFailTuple(e.Message);
            }
        }

        /// <summary>
        /// The input must wrap the settings element as its first child node, for example an outer
        /// element that holds one ME2100ScuStimulatorSettings element.
        /// </summary>
        public ResultTuple LoadFromXmlString(string xmlString)
        {
            var parsedString = XElement.Parse(xmlString);
            var node = parsedString.FirstNode;
            var xmlSettingsNodeString = node.ToString();

            ResultTuple result = FromXmlString(xmlSettingsNodeString, out var parsedSettings);

            if (result.IsOK())
            {
                // The values are copied into the existing SettingsStimulationTool instead of
                // replacing the reference, so this instance must already be non-null.
                SettingsStimulationTool.CopySettingsFrom(parsedSettings.SettingsStimulationTool);

                ScuStimulatorMode = parsedSettings.ScuStimulatorMode;
                IsScuStimulatorMultiInstance = parsedSettings.IsScuStimulatorMultiInstance;

                IsInstrumentWindowOpen = parsedSettings.IsInstrumentWindowOpen;
                UserDefinedName = parsedSettings.UserDefinedName;
            }

            return result;
        }
        #endregion Public-Methods

        #region Private-Methods
        /// <summary>
        /// This field holds the value while no stimulator is loaded. The setter always writes it,
        /// so the value survives when stimulators come or go.
        /// </summary>
        private bool m_blockUserInputWhileRecording = true;
        [YAXDontSerialize]
        public bool BlockUserInputWhileRecording
        {
            get
            {
                if (HaveStimulators())
                {
                    return SettingsStimulationTool.BlockUserInputWhileRecording;
                }
                return m_blockUserInputWhileRecording;
            }
            private set
            {
                if (HaveStimulators())
                {
                    SettingsStimulationTool.BlockUserInputWhileRecording = value;
                }

                m_blockUserInputWhileRecording = value;
            }
        }

        /// <summary>
        /// YAXLib skips this property; Serialize writes it explicitly through its own Write method.
        /// </summary>
        [YAXDontSerialize]
        public SettingsStimulationTool SettingsStimulationTool { get; set; }


        public enStgMode StgMode { get; set; }

        /// <summary>
        /// If the element is missing during YAXLib deserialization, the value becomes 0 instead of
        /// raising an error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int ScuStimulatorMode { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsScuStimulatorMultiInstance { get; set; }

        private string Serialize()
        {
            MemoryStream stream = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = true;

            // Booleans are written as "True" or "False", which bool.Parse in FromXmlString
            // accepts.
            XmlWriter writer = XmlWriter.Create(stream, settings);
            //// Serialize the data structure to the stream
            //// BEGIN StimulatorSetting
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("UserDefinedName", UserDefinedName);
            writer.WriteElementString("ScuStimulatorMode", ScuStimulatorMode.ToString());
            writer.WriteElementString("IsScuStimulatorMultiInstance", IsScuStimulatorMultiInstance.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("IsInstrumentWindowOpen", IsInstrumentWindowOpen.ToString());
            writer.WriteElementString("StgMode", StgMode.ToString());
            SettingsStimulationTool.Write(writer);
            writer.WriteEndElement();

            // Flushing moves the writer's buffered XML into the stream before it is read back.
            writer.Flush();

            // StreamReader detects the UTF-8 byte order mark by default, so the returned string
            // starts at the root element.
            var reader = new StreamReader(stream);
            // Go back to the beginning of the Stream to write it out.
            // Without this no XML text is written, and then an exception is thrown when trying to read the XML.
            stream.Position = 0;

            return reader.ReadToEnd();
        }

        /// <summary>
        /// Check SettingsStimulationTool for loaded stimulators.
        /// </summary>
        /// <returns> Whether there are any loaded stimulators. </returns>
        private bool HaveStimulators()
        {
            // This is true only when the tool exists, holds at least one stimulator, and the first
            // value in enumeration order is non-null.
            if (SettingsStimulationTool != null && SettingsStimulationTool.Stimulators.Count > 0 && SettingsStimulationTool.Stimulators.Values.First() != null)
            {
                return true;
            }

            return false;
        }
        #endregion Private-Methods
    }
}
