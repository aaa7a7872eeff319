/*
 * Describes an event stream: the raw data type of its values, the byte size derived from that
 * type, and the source channels keyed by integer. Copy deep-copies every source channel into new
 * InfoChannel objects, and the parameterless Copy builds a fresh instance and fills it through
 * that same path. Write emits one element holding ID, GroupID, Label, RawDataType and a
 * SourceChannels element. The Count attribute on SourceChannels tells Read how many
 * InfoChannel.Read calls to make, and each call reads its own nested element from the shared
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    [Serializable()]
    public class InfoEvent : InfoBase
    {
        #region Properties
        /// <summary>
        /// Set only by the RawDataType setter, so it always matches GetTypeSize of the current
        /// type.
        /// </summary>
        public int RawDataBytes { get; private set; }

        private enRawDataType rawDataType;
        public enRawDataType RawDataType { 
            get { return rawDataType; }
            set
            {
                // Assigning through the property keeps the byte size in step, and assigning the
                // field alone would not.
                rawDataType = value;
                this.RawDataBytes = GetTypeSize(rawDataType);
            }
        }
        /// <summary>
        /// List of Channels where events will come from
        /// </summary>
        public Dictionary<Int32, InfoChannel> SourceChannels { get; set; }
        #endregion

        /// <summary>
        /// Creates an empty InfoEvent
        /// </summary>
        public InfoEvent()
        {
            name = "InfoEvent";
            // Set through the property so that RawDataBytes is also initialized, from Undefined.
            this.RawDataType = enRawDataType.Undefined;
            this.SourceChannels = new Dictionary<int, InfoChannel>();
        }

        /// <summary>
        /// Copies the InfoEvent
        /// </summary>
        /// <param name="info"></param>
        public override void Copy(InfoBase info)
        {
            // Hard cast: any InfoBase that is not an InfoEvent throws InvalidCastException here.
            InfoEvent ie = (InfoEvent)info;
            base.Copy(ie);
            this.RawDataType = ie.RawDataType;

            this.SourceChannels.Clear();
            foreach (Int32 ichannel in ie.SourceChannels.Keys)
            {
                // Each channel is copied into a new InfoChannel under the same key, so the
                // source's channel objects are not placed in this dictionary.
                InfoChannel info_channel = new InfoChannel();
                info_channel.Copy(ie.SourceChannels[ichannel]);
                this.SourceChannels.Add(ichannel, info_channel);
            }
        }

        /// <summary>
        /// Copies the InfoEvent member-by-member and returns a cloned InfoEvent
        /// </summary>
        /// <returns>a copy of the InfoEvent</returns>
        public InfoEvent Copy()
        {
            InfoEvent result = new InfoEvent();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Writes the InfoEvent to an opened Xml writer
        /// </summary>
        /// <param name="writer">An initialized Xml writer</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", this.ID.ToString());
            writer.WriteElementString("GroupID", this.GroupID.ToString());
            writer.WriteElementString("Label", this.Label);
            writer.WriteElementString("RawDataType", RawDataType.ToString());

            writer.WriteStartElement("SourceChannels");
            // Read uses this Count to decide how many channel elements to consume. With zero
            // channels, XmlWriter closes SourceChannels as an empty element, which Read's
            // IsEmptyElement check skips.
            writer.WriteAttributeString("Count", SourceChannels.Count.ToString());

            foreach(InfoChannel ic in SourceChannels.Values)
            {
                ic.Write(writer);
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Initializes the InfoEvent from an opened Xml reader.
        /// An exception is thrown if the element name does not match.
        /// </summary>
        /// <param name="reader">An Xml reader</param>
        public override void Read(XmlReader reader)
        {
            // The reader is expected to sit just before this element, and this call moves onto it.
            // IsStartElement then skips to content; its result is not checked, and only the name
            // test below decides.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int iVersion = int.Parse(version);
                }
                // Reads until the closing tag of this element, so nested end tags with other names
                // are passed over. Elements with no content are skipped, and the properties they
                // carry keep their current values.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    {
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("ID" == reader.Name)
                        {
                            this.ID = int.Parse(reader.ReadString());
                        }
                        if ("GroupID" == reader.Name)
                        {
                            this.GroupID = int.Parse(reader.ReadString());
                        }
                        else if ("Label" == reader.Name)
                        {
                            this.Label = reader.ReadString();
                        }
                        else if ("RawDataType" == reader.Name)
                        {
                            // Accepts the enum member name as Write produced it; an unknown name
                            // makes Enum.Parse throw ArgumentException.
                            this.RawDataType = (enRawDataType) Enum.Parse(typeof(enRawDataType), reader.ReadString());
                        }
                        else if ("SourceChannels" == reader.Name)
                        {
                            this.SourceChannels.Clear();
                            // If the Count attribute is missing, GetAttribute returns null and
                            // int.Parse throws.
                            int count = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < count; i++)
                            {
                                InfoChannel info_channel = new InfoChannel();
                                info_channel.Read(reader);
                                // After reading, channels are keyed by their own ID rather than by
                                // the key they had when written; two channels with the same ID
                                // make Add throw.
                                this.SourceChannels.Add(info_channel.ID, info_channel);
                            }
                        }
                    }
                }
            }
            else
            {
                // Raised when the element under the reader has a different name, for example an
                // InfoFrame where an InfoEvent was expected.
                throw new FieldAccessException("Cannot read " + name);
            }
        }
    }
}
