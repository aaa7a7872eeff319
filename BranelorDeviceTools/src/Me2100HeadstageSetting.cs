namespace Branelor.DeviceTools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using YAXLib;

    /// <summary>
    /// <see cref="Me2100HeadstageSetting"/> stores information of a specific MEA2100 headstage. It combines SCU, stimulation and headstage settings.
    /// </summary>
    public class Me2100HeadstageSetting
    {
        /// <summary>
        /// Name for serialization.
        /// </summary>
        internal const string Name = "Me2100HeadstageSetting";

        /// <summary>
        /// Gets a invalid MEA2100 serial number prefix
        /// </summary>
        private static string InvalidMe2100HeadstageSerialNumberPrefix = "?";
        
        /// <summary>
        /// Gets or sets the version
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected.
        /// This info is available only after scanning. 
        /// </summary>
        public bool Connected { get; set; }

        /// <summary>
        /// Gets or sets the channel selection.
        /// </summary>
        public List<bool> ChannelSelection { get; set; }

        /// <summary>
        /// Gets amount of channels
        /// </summary>
        public int NumberOfChannels => this.ChannelSelection.Count;

        /// <summary>
        /// Gets or sets the device current range in nano ampere. E.g. 25000    for +-25 microAmpere
        /// </summary>
        public int Me2100CurrentRangeInNanoAmp { get; set; }

        /// <summary>
        /// Gets or sets the device current resolution in nano ampere. E.g. 100 for 0.1 microAmpere
        /// </summary>
        public int Me2100CurrentResolutionInNanoAmp { get; set; }

        /// <summary>
        /// Gets or sets the device voltage range in micro volt. E.g. 9000000  for +-9 Volt.
        /// </summary>
        public int Me2100VoltageRangeInMicroVolt { get; set; }

        /// <summary>
        /// Gets or sets the device voltage resolution in micro volt. E.g. 2750    for 2.75 microVolt
        /// </summary>
        public int Me2100VoltageResolutionInMicroVolt { get; set; }

        /// <summary>
        /// Gets or sets the device time resolution in nano seconds. E.g. 50000 for 0.05 ms.
        /// </summary>
        public int Me2100TimeResolutionInNanoSeconds { get; set; }

        /// <summary>
        /// Gets or sets the gain setting.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int Gain { get; set; }

        /// <summary>
        /// Gets or sets the ADC range setting.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int AdcRange { get; set; }

        /// <summary>
        /// Gets or sets the ADC bits setting.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int AdcBits { get; set; }

        /// <summary>
        /// Gets or sets the DAC voltage range setting.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacVoltageRange { get; set; }

        /// <summary>
        /// Gets or sets the DAC voltage resolution setting.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacVoltageResolution { get; set; }

        /// <summary>
        /// Gets or sets the DAC current range setting.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacCurrentRange { get; set; }
        
        /// <summary>
        /// Gets or sets the DAC current resolution setting.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacCurrentResolution { get; set; }

        /// <summary>
        /// Gets or sets the DAC bits setting.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int DacBits { get; set; }

        /// <summary>
        /// Gets the number of electrode channels.
        /// </summary>
        public int NumberOfElectrodeChannels => ChannelSelection.Count;
        
        /// <summary>
        /// Gets or sets the number of stimulation channels.
        /// </summary>
        public int NumberOfStimulationChannels { get; set; }

        /// <summary>
        /// Gets or sets the MEA2100 serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the connector index
        /// </summary>
        public int HeadstageConnectorIndex { get; set; }

        /// <summary>
        /// Gets or sets the array index for multi instance operation.
        /// </summary>
        public int MultiInstanceArrayIndex { get; set; }

        /// <summary>
        /// Gets or sets the label
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets the consecutive headstage index.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public int ConsecutiveHeadstageIndex { get; set; }

        /// <summary>
        /// The Id of this headstage.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore)]
        public DeviceID.EnScuHeadstageId ScuHeadstageId { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Me2100HeadstageSetting"/> class.
        /// </summary>
        /// <param name="label">Label</param>
        /// <param name="numChannels">Number of channels</param>
        /// <param name="serial">The serial number of the headstage</param>
        /// <param name="headstageNumberOfStimulationChannels">The number of available stimulation channels.</param>
        /// <param name="hsId">The ID of this headstage.</param>
        public Me2100HeadstageSetting(string label, int numChannels, string serial, int headstageNumberOfStimulationChannels, DeviceID.EnScuHeadstageId hsId)
        {
            // Version is always 1 here, and it is written out as a child element by Write, unlike
            // the SCU settings, which write their version as an attribute.
            this.Version = 1;
            // The channel count is part of the label, so a label of "HS" with 60 channels becomes
            // "HS 60".
            this.Label = label + " " + numChannels;
            this.ChannelSelection = new List<bool>();
            // Every channel starts out selected, and the list length fixes NumberOfChannels and
            // NumberOfElectrodeChannels for this instance.
            this.ChannelSelection = Enumerable.Repeat(true, numChannels).ToList();
            this.NumberOfStimulationChannels = headstageNumberOfStimulationChannels;
            this.SerialNumber = serial;
            this.Selected = true;
            this.Connected = true;
            this.ScuHeadstageId = hsId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Me2100HeadstageSetting"/> class.
        /// </summary>
        public Me2100HeadstageSetting()
        {
            this.Version = 1;
            // The list starts empty so that Read can append to it; NumberOfChannels stays 0 until
            // channels are added.
            this.ChannelSelection = new List<bool>();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="obj">The object to copy.</param>
        public Me2100HeadstageSetting(Me2100HeadstageSetting obj)
        {
            this.Version = 1;
            this.Connected = obj.Connected;
            // The channel list is copied with ToList, so toggling channels on the copy leaves the
            // source list unchanged.
            this.ChannelSelection = obj.ChannelSelection.ToList();
            this.Me2100CurrentRangeInNanoAmp = obj.Me2100CurrentRangeInNanoAmp;
            this.Me2100CurrentResolutionInNanoAmp = obj.Me2100CurrentResolutionInNanoAmp;
            this.Me2100VoltageRangeInMicroVolt = obj.Me2100VoltageRangeInMicroVolt;
            this.Me2100VoltageResolutionInMicroVolt = obj.Me2100VoltageResolutionInMicroVolt;
            this.Me2100TimeResolutionInNanoSeconds = obj.Me2100TimeResolutionInNanoSeconds;
            this.NumberOfStimulationChannels = obj.NumberOfStimulationChannels;
            // string.Copy throws on a null SerialNumber or Label, so the source must have both
            // set, as Read and the labelled constructor provide.
            this.SerialNumber = string.Copy(obj.SerialNumber);
            this.HeadstageConnectorIndex = obj.HeadstageConnectorIndex;
            this.MultiInstanceArrayIndex = obj.MultiInstanceArrayIndex;
            this.Label = string.Copy(obj.Label);
            this.Selected = obj.Selected;
            this.ConsecutiveHeadstageIndex = obj.ConsecutiveHeadstageIndex;
            this.Gain = obj.Gain;
            this.AdcRange = obj.AdcRange;
            this.AdcBits = obj.AdcBits;
            this.DacVoltageRange = obj.DacVoltageRange;
            this.DacVoltageResolution = obj.DacVoltageResolution;
            this.DacCurrentRange = obj.DacCurrentRange;
            this.DacCurrentResolution = obj.DacCurrentResolution;
            this.DacBits = obj.DacBits;
            this.ScuHeadstageId = obj.ScuHeadstageId;
        }

        /// <summary>
        /// Clears all settings .
        /// </summary>
        public void Clear()
        {
            // Clear only deselects channels and marks the headstage disconnected; the list length,
            // serial number and limits stay as they are.
            this.Connected = false;
            for (int i = 0; i < this.ChannelSelection.Count; i++)
            {
                this.ChannelSelection[i] = false;
            }
        }
        
        /// <summary>
        /// Validates whether this object holds a valid MEA2100 headstage serial number
        /// </summary>
        /// <returns>Returns true if this object holds a valid MEA2100 headstage serial number. Otherwise returns false.</returns>
        public bool IsValidMe2100HeadstageSerialNumber()
        {
            // A serial is rejected when it starts with "?", the prefix
            // MakeInvalidMe2100HeadstageSerialNumber produces, or when it is outside 4 to 10
            // characters; a null SerialNumber throws here.
            bool invalidSerial = this.SerialNumber.StartsWith(InvalidMe2100HeadstageSerialNumberPrefix);
            if (invalidSerial || this.SerialNumber.Length < 4 || this.SerialNumber.Length > 10)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Static version of <see cref="IsValidMe2100HeadstageSerialNumber"/>.
        /// </summary>
        /// <param name="serial">The serial number.</param>
        /// <returns>Return true if the serial number represents a valid MEA2100 headstage.</returns>
        public static bool IsValidMe2100HeadstageSerialNumber(string serial)
        {
            // Unlike the instance method, this only checks the "?" prefix and not the length, so
            // "?" prefix aside, any string passes.
            return !serial.StartsWith(InvalidMe2100HeadstageSerialNumberPrefix);
        }

        /// <summary>
        /// Generates an invalid MEA2100 serial number.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The invalid serial number.</returns>
        public static string MakeInvalidMe2100HeadstageSerialNumber(int index)
        {
            // For example index 3 gives "? 3", which both validity checks reject because of the
            // leading "?".
            return $"{InvalidMe2100HeadstageSerialNumberPrefix} {index}";
        }

        /// <summary>
        /// Write to a xml stream.
        /// </summary>
        /// <param name="writer">The stream to write to.</param>
        public void Write(XmlWriter writer)
        {
            // Only channel selection, identity and index fields are written; the range,
            // resolution, gain, ADC and DAC values are not part of this XML and come back as 0
            // after a Read.
            writer.WriteStartElement(Name);
            writer.WriteElementString("Version", this.Version.ToString());
            writer.WriteStartElement("ChannelSelection");
            // Read uses the Size attribute as the number of child elements to consume, so it must
            // equal the number of Channel elements written below.
            writer.WriteAttributeString("Size", this.ChannelSelection.Count.ToString());
            for (int i = 0; i < this.ChannelSelection.Count; i++)
            {
                // Elements are named Channel1, Channel2 and so on, one-based; Read ignores the
                // names and relies only on their order.
                writer.WriteElementString("Channel" + (i + 1).ToString(), this.ChannelSelection[i] ? "1" : "0");
            }

            writer.WriteEndElement();
            writer.WriteElementString("Label", this.Label);
            writer.WriteElementString("Connected", this.Connected.ToString());
            writer.WriteElementString("Selected", this.Selected.ToString());
            writer.WriteElementString("SerialNumber", this.SerialNumber);
            writer.WriteElementString("HeadstageConnectorIndex", this.HeadstageConnectorIndex.ToString());
            writer.WriteElementString("MultiInstanceArrayIndex", this.MultiInstanceArrayIndex.ToString());
            writer.WriteElementString("ConsecutiveHeadstageIndex", this.ConsecutiveHeadstageIndex.ToString());
            // The enum is stored as its integer value, so renumbering EnScuHeadstageId members
            // changes how saved files are read.
            writer.WriteElementString("ScuHeadstageId", ((int)this.ScuHeadstageId).ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads from an xml stream.
        /// </summary>
        /// <param name="reader">The stream to read from.</param>
        public void Read(XmlReader reader)
        {
            // Read appends channels, so the list is emptied first to keep a repeated Read from
            // doubling it.
            this.ChannelSelection.Clear();

            while (reader.Read())
            {
                // The loop stops at the end tag of this setting's own element, leaving the reader
                // there for the caller to consume.
                if (reader.Name == Name)
                {
                    // The start tag of the element itself is skipped over; only the closing tag
                    // ends the loop.
                    if (!reader.IsStartElement())
                    {
                        break;
                    }
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (!reader.IsEmptyElement)
                    {
                        if (reader.IsStartElement())
                        {
                            if (reader.Name == "Version")
                            {
                                this.Version = int.Parse(reader.ReadString());
                            }

                            if (reader.Name == "ChannelSelection")
                            {
                                // A missing or non-numeric Size leaves size at 0, so no channels
                                // are read and the list stays empty.
                                int.TryParse(reader.GetAttribute("Size"), out var size);
                                for (int i = 0; i < size; i++)
                                {
                                    // This moves from the ChannelSelection start tag, or from the
                                    // whitespace after the previous element, onto the next Channel
                                    // element before ReadElementString consumes it.
                                    reader.Read();
                                    int val = int.Parse(reader.ReadElementString());
                                    // Any nonzero value counts as selected, not just "1".
                                    this.ChannelSelection.Add(val != 0);
                                }
                            }

                            if (reader.Name == "Label")
                            {
                                this.Label = reader.ReadElementString();
                            }

                            if (reader.Name == "Connected")
                            {
                                this.Connected = bool.Parse(reader.ReadElementString());
                            }

                            if (reader.Name == "Selected")
                            {
                                this.Selected = bool.Parse(reader.ReadElementString());
                            }

                            if (reader.Name == "SerialNumber")
                            {
                                string val = reader.ReadElementString();
                                this.SerialNumber = val;
                            }

                            if (reader.Name == "HeadstageConnectorIndex")
                            {
                                string val = reader.ReadElementString();
                                this.HeadstageConnectorIndex = int.Parse(val);
                            }

                            if (reader.Name == "MultiInstanceArrayIndex")
                            {
                                string val = reader.ReadElementString();
                                this.MultiInstanceArrayIndex = int.Parse(val);
                            }

                            // The older element name "VirtualDevice" is still accepted and maps
                            // onto ConsecutiveHeadstageIndex.
                            if (reader.Name == "ConsecutiveHeadstageIndex" || reader.Name == "VirtualDevice")
                            {
                                int val = int.Parse(reader.ReadElementString());
                                this.ConsecutiveHeadstageIndex = val;
                            }

                            if (reader.Name == "ScuHeadstageId")
                            {
                                var val = int.Parse(reader.ReadElementString());
                                this.ScuHeadstageId = ((DeviceID.EnScuHeadstageId)val);
                            }
                        }
                    }
                }
            }
        }
    }
}
