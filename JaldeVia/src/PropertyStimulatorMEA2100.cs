/*
 * Holds a stimulator's current and voltage range and resolution, with defaults from the
 * constructor, and saves or loads those four numbers as XML. Write emits them under one element
 * with a Version attribute, and Read walks the following elements, parses each by name, passes
 * over others and stops at the matching closing tag. ChannelCapacity and SyncCapacity are neither
 * initialized nor serialized here.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JaldeVia
{
    public class PropertyStimulatorMEA2100
    {
        const string name = "PropertyStimulatorMEA2100";

        /// <summary>
        /// Set to 1 by the constructor and replaced only when Read meets a
        /// PropertyStimulatorMEA2100 start tag inside its loop, where a missing attribute also
        /// means 1.
        /// </summary>
        public int Version { get; protected set; }

        public long CurrentRange { get; set; }

        public int CurrentResolution { get; set; }

        public long VoltageRange { get; set; }

        public int VoltageResolution { get; set; }

        /// <summary>
        /// capacity of each stimulation channel
        /// </summary>
        public List<int> ChannelCapacity { get; set; }

        /// <summary>
        /// capacity of each synchronic signal
        /// </summary>
        public List<int> SyncCapacity { get; set; }

        public PropertyStimulatorMEA2100()
        {
            Version = 1;
            CurrentRange = 1500000; // MEA2100
            CurrentResolution = 50; // MEA2100
            VoltageRange = 12000000; // MEA2100
            VoltageResolution = 571; // MEA2100
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("CurrentRange", CurrentRange.ToString());
            writer.WriteElementString("CurrentResolution", CurrentResolution.ToString());
            writer.WriteElementString("VoltageRange", VoltageRange.ToString());
            writer.WriteElementString("VoltageResolution", VoltageResolution.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            reader.MoveToContent();

            while (reader.Read())
            {
                // Reading stops at this class's own end tag, leaving later siblings to the caller,
                // and empty elements are skipped since they hold no text to parse.
                if ((reader.NodeType == XmlNodeType.EndElement &&
                        (reader.Name == name)))
                    break;

                if (reader.NodeType == XmlNodeType.Element &&
                    reader.IsEmptyElement == false)
                {
                    if (name == reader.Name)
                    {
                        var read = reader.GetAttribute("Version");
                        Version = read == null ? 1 : Int32.Parse(read); // old version
                    }

                    // Each value is parsed with the current culture and throws on malformed text,
                    // and elements not named here are passed over.
                    if ("CurrentRange" == reader.Name)
                        CurrentRange = long.Parse(reader.ReadString());

                    if ("CurrentResolution" == reader.Name)
                        CurrentResolution = int.Parse(reader.ReadString());

                    if ("VoltageRange" == reader.Name)
                        VoltageRange = long.Parse(reader.ReadString());

                    if ("VoltageResolution" == reader.Name)
                        VoltageResolution = int.Parse(reader.ReadString());
                }
            }
        }
    }
}
