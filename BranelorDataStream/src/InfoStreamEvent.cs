/*
 * Describes an event stream in the streaming log: the IDs and type from InfoStreamBase, an event
 * subtype, a label and a keyed set of InfoEvent entities. It follows the same pattern as
 * InfoStreamAnalog. Entity changes are passed on as EvtEntities. Copy makes new InfoEvent objects
 * for a deep copy. Write puts the info into one XML element, with an Items child that carries a
 * Count and one element per event, and Read rebuilds it from that layout.
 */
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Stream of events
    /// </summary>
    public class InfoStreamEvent : InfoStreamBase
    {
        /// <summary>
        /// Enum to identify the source of the events
        /// </summary>
        public enEventSubType DataSubType { get; set; }

        /// <summary>
        /// Entities for this stream
        /// </summary>
        public StreamItems<InfoEvent> Entities { get; private set; }

        /// <summary>
        /// The default subtype is the enum's first value, and the stream starts with no entities.
        /// </summary>
        public InfoStreamEvent()
        {
            // Read compares the element name with this value and throws FieldAccessException on a
            // mismatch, so Write and Read must agree on it.
            name = "InfoStreamEvent";
            writeVersion = 1;
            Entities = new StreamItems<InfoEvent>();
            // This handler turns each EvtState of the entity collection into an EvtEntities
            // notification.
            Entities.EvtState += EntitiesEvtState;
        }

        private void EntitiesEvtState()
        {
            SendEvtEntities();
        }

        /// <summary>
        /// Copy the data from info and append to this stream info, make a deep copy
        /// </summary>
        /// <param name="info"></param>
        public void Copy(InfoStreamEvent info)
        {
            base.Copy(info);
            DataSubType = info.DataSubType;
            // The target's own events are removed first, so after Copy it holds only copies of the
            // source's events, added together through AddRange.
            Entities.Clear();
            List<InfoEvent> items = new List<InfoEvent>();
            foreach(InfoEvent item in info.Entities.GetItems().Values)
            {
                items.Add(item.Copy());
            }
            Entities.AddRange(items);
        }

        /// <summary>
        /// Create a copy of this info
        /// </summary>
        /// <returns></returns>
        public override InfoStreamBase Copy()
        {
            InfoStreamEvent copy = new InfoStreamEvent();
            copy.Copy(this);
            return copy;
        }

        /// <summary>
        /// Write this info to a streaming log
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());
            // ToString text for Guids and enum values is what Read parses back with new Guid and
            // Enum.Parse.
            writer.WriteElementString("Stream", Stream.ToString());
            writer.WriteElementString("StreamType", StreamType.ToString());
            writer.WriteElementString("SourceStream", SourceStream.ToString());
            writer.WriteElementString("DataSubType", DataSubType.ToString());
            writer.WriteElementString("Label", Label.ToString());
            writer.WriteStartElement("Items");
            Dictionary<int, InfoEvent> items = Entities.GetItems();
            // Count must equal the number of event elements written below, because Read reads
            // exactly that many.
            writer.WriteAttributeString("Count", items.Count.ToString());
            foreach (InfoEvent item in items.Values)
            {
                item.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads an element written by Write
        /// </summary>
        public override void Read(System.Xml.XmlReader reader)
        {
            // Clearing before reading means events from an earlier read are not kept.
            Entities.Clear();
            // After one Read step, IsStartElement skips to the next content node, where the start
            // element of this stream must be.
            reader.Read();
            reader.IsStartElement();
            if(name == reader.Name)
            {
                string readValue = reader.GetAttribute("Version");
                if(readValue!=null)
                    int.Parse(readValue);
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + name);
            }

            while (reader.Read())
            {
                // Reading stops at the matching end tag, so the reader is left just after this
                // stream's element.
                if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && reader.Name == name)
                    break;

                // Only non-empty elements are read, and other names are ignored. Items for a
                // stream with no events has no content, so it is skipped and Entities stays empty.
                if((reader.NodeType == System.Xml.XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("Stream" == reader.Name)
                        Stream = new System.Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)System.Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new System.Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType = (enEventSubType)System.Enum.Parse(typeof(enEventSubType),reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                    else if("Items" == reader.Name)
                    {
                        // Without a Count attribute, int.Parse gets null and throws. With Count
                        // "2", two InfoEvent objects read from the reader one after the other, and
                        // both are added once the loop ends.
                        int itemCount = int.Parse(reader.GetAttribute("Count"));
                        List<InfoEvent> items = new List<InfoEvent>();
                        int itemindex = 0;
                        while (itemindex < itemCount)
                        {
                            InfoEvent item = new InfoEvent();
                            item.Read(reader);
                            items.Add(item);
                            itemindex++;
                        }
                        Entities.AddRange(items);
                    }
                }
            }
        }
    }
}
