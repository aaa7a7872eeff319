/*
 * Holds a stream of time-value entities: a subtype tag and a StreamItems collection of
 * InfoTimeValue, copied deeply and round-tripped through XML. Collection state changes are
 * forwarded as stream events through SendEvtEntities. The XML layout is the header elements from
 * InfoStreamBase plus DataSubType, then an Items element whose Count attribute fixes how many
 * InfoTimeValue entries Read parses before adding them together.
 */
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Stored in XML by member name, so Read accepts only these names; any other text makes
    /// Enum.Parse throw.
    /// </summary>
    public enum enTimeValueSubType
    {
        unknown,
        continuous,
        detection
    }
    /// <summary>
    /// Stream of time value pairs (continous or detected lfp streams)
    /// </summary>
    public class InfoStreamTimeValue : InfoStreamBase
    {
        /// <summary>
        /// Enum to identify if this stream is continous lfp or lfp detected data
        /// </summary>
        public enTimeValueSubType DataSubType { get; set; }

        /// <summary>
        /// Entities for this stream
        /// </summary>
        public StreamItems<InfoTimeValue> Entities { get; private set; }

        public InfoStreamTimeValue()
        {
            // Must match the element name that Write produces and Read checks, or Read throws
            // FieldAccessException.
            name = "InfoStreamTimeValue";//derived classes should override this
            writeVersion = 1;
            Entities = new StreamItems<InfoTimeValue>();
            // Each EvtState from Entities is passed on by EntitiesEvtState.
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
        public void Copy(InfoStreamTimeValue info)
        {
            base.Copy(info);
            DataSubType = info.DataSubType;
            // Items are rebuilt from fresh InfoTimeValue copies after clearing, so later edits to
            // either stream do not reach the other's entries.
            Entities.Clear();
            List<InfoTimeValue> items = new List<InfoTimeValue>();
            foreach (InfoTimeValue item in info.Entities.GetItems().Values)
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
            // The new instance starts from constructor defaults, and the typed overload then fills
            // it.
            InfoStreamTimeValue copy = new InfoStreamTimeValue();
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
            writer.WriteElementString("Stream", Stream.ToString());
            writer.WriteElementString("StreamType", StreamType.ToString());
            writer.WriteElementString("SourceStream", SourceStream.ToString());
            writer.WriteElementString("DataSubType", DataSubType.ToString());
            writer.WriteElementString("Label", Label.ToString());
            writer.WriteStartElement("Items");
            Dictionary<int, InfoTimeValue> items = Entities.GetItems();
            // Count is taken from the same dictionary that is then iterated, so it equals the
            // number of entries written; Read relies on it to know when to stop.
            writer.WriteAttributeString("Count", items.Count.ToString());
            foreach (InfoTimeValue item in items.Values)
            {
                item.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public override void Read(System.Xml.XmlReader reader)
        {
            Entities.Clear();
            // Steps from the current node to the next; IsStartElement then skips any whitespace so
            // reader.Name is the element to check.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string readValue = reader.GetAttribute("Version");
                if (readValue != null)
                    int.Parse(readValue);
            }
            else
            {
                // A different element name means the reader is not on this stream's block, and
                // reading stops with FieldAccessException.
                throw new System.FieldAccessException("Cannot read " + name);
            }

            // Child elements are matched by name in any order.
            while (reader.Read())
            {
                if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && reader.Name == name)//not sure why this doesnt work with IsEndElement
                    break;

                // Guid and Enum.Parse throw on malformed text, so a bad Stream, SourceStream,
                // StreamType or DataSubType value aborts the read.
                if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("Stream" == reader.Name)
                        Stream = new System.Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)System.Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new System.Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType = (enTimeValueSubType)System.Enum.Parse(typeof(enTimeValueSubType), reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                    else if ("Items" == reader.Name)
                    {
                        int itemCount = int.Parse(reader.GetAttribute("Count"));
                        List<InfoTimeValue> items = new List<InfoTimeValue>();
                        int itemindex = 0;
                        // With Count 2, two InfoTimeValue.Read calls each consume one complete
                        // entry; a Count of 0 leaves the list empty, though such an Items element
                        // is written self-closing and is skipped by the empty-element check.
                        while (itemindex < itemCount)
                        {
                            InfoTimeValue item = new InfoTimeValue();
                            item.Read(reader);
                            items.Add(item);
                            itemindex++;
                        }
                        // Items are added only after all Count entries parse, so an exception
                        // partway through adds none of that list.
                        Entities.AddRange(items);
                    }
                    //we've already read in the entity
                }
            }
        }
    }
}
