using Branelor.DeviceTools;
using Branelor.Usb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace JaldeVia
{
    /// <summary>
    /// Configuration for a WPA device, such as the configuration of the channels
    /// </summary>
    public class WpaSetting
    {
        /// <summary>
        /// Flag if the headstage is connected or not.
        /// </summary>
        public bool Connected { get; set; }

        /// <summary>
        /// Bool list with the activation information. Indexes points to the hardware ids.
        /// </summary>
        public List<bool> ChannelSelection { get; set; }

        /// <summary>
        /// Gets the number of the channels.
        /// </summary>
        public int NumberOfChannels { get { return ChannelSelection.Count; } }

        /// <summary>
        /// Serial number of the WPA
        /// </summary>
        public string SerialNumber { get; set; }

        public uint W2100Entry { get; set; }

        public HeadStageIDType W2100HeadstageIdType { get; set; }

        /// <summary>
        /// Gets the headstage type as enum
        /// </summary>
        public HeadStageIDType.HeadstageTypeEnum W2100HeadstageType
        {
            get
            {
                // With no headstage ID set, this falls back to the enum value 0.
                return this.W2100HeadstageIdType?.HeadstageType ?? 0;
            }
        }

        /// <summary>
        /// True if the headstage has an IMU.
        /// </summary>
        public bool HasIMU
        {
            get
            {
                // This is false until SetSettingsForHeadstage has stored a headstage ID.
                return W2100HeadstageIdType != null && W2100HeadstageIdType.HasIMU;
            }
        }

        /// <summary>
        /// TRUE if the headstage has the opto stim current measurement channel
        /// </summary>
        public bool HasOptoStimCurrentChannel
        {
            get
            {
                return this.W2100HeadstageIdType?.HasOptoCurrentMessurement ?? false;
            }
        }

        /// <summary>
        /// Gets or sets the time slot configuration of the headstage.
        /// </summary>
        public int W2100TimeSlotNumber { get; set; }

        /// <summary>
        /// Gets if the headstage is a selected one.
        /// </summary>
        public bool W2100Selected { get; set; }

        /// <summary>
        /// Whether the headstage sends the sideband of its stimulator channel 1 in the gyroscope
        /// channels and that of its channel 2 in the stimulation current channels.
        /// </summary>
        public bool EnableSidebandOnCveChannel20 { get; set; }

        public bool EnableSidebandOnMToChannel2 { get; set; }

        public int W2100CurrentRangeInNanoAmp { get; set; }

        public int W2100CurrentResolutionInNanoAmp { get; set; }

        public int W2100VoltageRangeInMicroVolt { get; set; }

        public int W2100VoltageResolutionInMicroVolt { get; set; }

        public int W2100TimeResolutionInNanoSeconds { get; set; }

        /// <summary>
        /// Gets the headstage IMU status.
        /// </summary>
        public EnW2100ImuStatusType ImuStatus { get; set; }

        /// <summary>
        /// Gets the IMU desired sample rate.
        /// </summary>
        public int ImuDesiredSampleRate { get; set; }

        /// <summary>
        /// Gets the IMU current sample rate.
        /// </summary>
        public int ImuCurrentSampleRate { get; set; }

        /// <summary>
        /// Gets the IMU accelerometer range in milli G.
        /// </summary>
        public int AccelerationRangeInMilliG { get; set; }

        /// <summary>
        /// Gets the IMU gyroscope range in degrees per second.
        /// </summary>
        public int GyroscopeRangeInDegreesPerSecond { get; set; }

        /// <summary>
        /// Gets the number of stimulation channels.
        /// </summary>
        public int NumberOfStimulationChannels { get; set; }

        /// <summary>
        /// Gets or sets whether the headstage is a W16 (=False) or a W14 (=True)
        /// </summary>
        public bool W16IsW14 { get; set; }

        /// <summary>
        /// Display Name
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets the status of the red LED.
        /// </summary>
        public DataSource.EnWpaLedState RedLedState { get; set; }

        /// <summary>
        /// Gets the status of the blue LED.
        /// </summary>
        public DataSource.EnWpaLedState BlueLedState { get; set; }

        /// <summary>
        /// Gets the RF output power of the headstage.
        /// </summary>
        public DataSource.EnWpaRfOutputPower RfOutputPower { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public WpaSetting()
        {
            // The list starts empty. Channels exist only after Read or after a caller adds them,
            // and indexing before that throws.
            this.ChannelSelection = new List<bool>();
        }

        /// <summary>
        /// Clears some settings
        /// </summary>
        public void Clear()
        {
            this.Connected = false;
            // Clear keeps the channel count and turns every channel off. Serial number, LEDs and
            // headstage parameters are kept.
            for (int i = 0; i < this.ChannelSelection.Count; i++)
            {
                this.ChannelSelection[i] = false;
            }
        }
        #region Xml serialization
        ///<summary>
        ///Creates an xmlString with the WPASetting content
        ///</summary>
        ///<return> xmlString</return>
        public string GetXmlString() 
        {
            StringBuilder sb = new StringBuilder(); 
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            // The writer is disposed before sb is read, which flushes all output into the builder.
            using (XmlWriter writer = XmlWriter.Create(sb, settings)) 
            { 
                Write(writer);
            } 
            string xmlString = sb.ToString();
            
            return xmlString;
        }

        /// <summary>
        /// Writes the config to the XML format
        /// </summary>
        /// <param name="writer">XML writer</param>
        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement("WPASetting");
            writer.WriteStartElement("ChannelSelection");
            // Size tells Read how many channel elements follow. Each element is named
            // Channel1..ChannelN, 1-based, and holds 1 or 0.
            writer.WriteAttributeString("Size", this.ChannelSelection.Count.ToString());
            for (int i = 0; i < this.ChannelSelection.Count; i++)
            {
                writer.WriteElementString("Channel" + (i+1).ToString(), this.ChannelSelection[i] ? "1" : "0");
            }
            writer.WriteEndElement();
            // Connected and RfOutputPower are written, but Read never restores them, so after a
            // load they keep their default values.
            writer.WriteElementString("Connected", this.Connected.ToString());
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("RedLedState", this.RedLedState.ToString());
            writer.WriteElementString("BlueLedState", this.BlueLedState.ToString());
            writer.WriteElementString("RfOutputPower", this.RfOutputPower.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Create a class with content matching to the given xmlString
        /// </summary>
        /// <param name="xmlString">XML formated string, must match the config class</param>
        public void FromXmlString(string xmlString)
        {
            // The string is UTF-8 encoded into a stream and parsed from the start. Read then
            // consumes up to the WPASetting end tag.
            XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xmlString)));
            Read(reader);
        }

        /// <summary>
        /// Read from the given XML reader.
        /// </summary>
        /// <param name="reader">reader</param>
        public void Read(XmlReader reader)
        {
            // Channels are replaced, not merged. Other fields keep their values if the matching
            // element is missing.
            this.ChannelSelection.Clear();
            // The node the reader stands on is handled first: after ReadStartElement("WPASetting")
            // in W2100Settings.Read, XML without indentation already stands on ChannelSelection.
            do
            {
                // This stops at the closing WPASetting tag, leaving the reader on it so the
                // caller's ReadEndElement can consume it.
                if (reader.Name == "WPASetting" && !reader.IsStartElement())
                {
                    break;
                }

                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement || !reader.IsStartElement())
                {
                    continue;
                }

                if (reader.Name == "ChannelSelection")
                { 
                    // A missing or non-numeric Size gives count 0, and no channels are read.
                    int.TryParse(reader.GetAttribute("Size"), out int count);
                    for(int i = 0; i < count; i++)
                    {
                        // The first Read steps inside ChannelSelection. ReadElementString skips
                        // whitespace and leaves the reader after each Channel element.
                        if (i == 0) reader.Read();
                        // Any nonzero number counts as selected. For example, "2" loads as true,
                        // and text that is not a number throws.
                        int value = int.Parse(reader.ReadElementString());
                        ChannelSelection.Add(value != 0);
                    }
                }
                // These are plain if statements, not else-if, so after ReadElementString leaves
                // the reader on the next element, that element can be handled in the same pass.
                if (reader.Name == "SerialNumber")
                {
                    string serialNumber = reader.ReadElementString();
                    SerialNumber = serialNumber;
                }
                if (reader.Name == "RedLedState")
                {
                    string state = reader.ReadElementString();
                    // Enum.Parse is case-sensitive here and throws on a name the enum does not
                    // define.
                    this.RedLedState = (DataSource.EnWpaLedState)Enum.Parse(typeof(DataSource.EnWpaLedState), state);
                }
                if (reader.Name == "BlueLedState")
                {
                    string state = reader.ReadElementString();
                    this.BlueLedState = (DataSource.EnWpaLedState)Enum.Parse(typeof(DataSource.EnWpaLedState), state);
                }
            } while (reader.Read());
        }
        #endregion Xml serialization

        /// <summary>
        /// Gets the W2100 headstage type according to the hardware id from the headstage
        /// </summary>
        /// <returns>W2100 headstage type</returns>
        public EnW2100StimulationType GetW2100HeadstageType()
        {
            return W2100Settings.TranslateStimulationHeadstageType(W2100HeadstageType);
        }

    }
}
