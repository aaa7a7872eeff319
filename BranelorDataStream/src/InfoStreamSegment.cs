/*
 * Keeps a stream of InfoSegment entities with a segment subtype, and turns it into and back from
 * an XML streaming log element. Write outputs the base stream fields, then the subtype, then an
 * Items element whose Count attribute comes ahead of the serialized segments. Read expects that
 * layout, drops the current entities and rebuilds them by calling InfoSegment.Read as many times
 * as Count says. Copying clones every segment, and EvtState from the entity collection is
 * forwarded through SendEvtEntities.
 */
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Stream of segments (cutouts, sweeps, averages)
    /// </summary>
    public class InfoStreamSegment : InfoStreamBase
    {
        /// <summary>
        /// Enum to identify the kind of segments
        /// </summary>
        public enSegmentSubType DataSubType { get; set; }

        /// <summary>
        /// Entities for this stream
        /// </summary>
        public StreamItems<InfoSegment> Entities { get; private set; }

        /// <summary>
        /// The default subtype is the enum's first value, and the stream starts with no entities.
        /// </summary>
        public InfoStreamSegment()
        {
            // Write uses this name as the element tag, and Read throws unless the element it
            // reaches has this same name.
            name = "InfoStreamSegment";
            writeVersion = 1;
            Entities = new StreamItems<InfoSegment>();
            // Subscribing here means every instance, copies included, forwards collection state
            // events.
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
        public void Copy(InfoStreamSegment info)
        {
            // The shared base fields are taken over before the subtype and segments.
            base.Copy(info);
            DataSubType = info.DataSubType;
            // Clearing first makes the result match info exactly, even if this stream already held
            // segments.
            Entities.Clear();
            List<InfoSegment> items = new List<InfoSegment>();
            foreach(InfoSegment item in info.Entities.GetItems().Values)
            {
                // A new InfoSegment is made for each entry, so changing a copy does not touch the
                // source stream.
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
            InfoStreamSegment copy = new InfoStreamSegment();
            // The new instance already has its own collection and handler from the constructor
            // before the data is copied in.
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
            Dictionary<int, InfoSegment> items = Entities.GetItems();
            // The entry count precedes the entries so that Read knows how many segments to parse.
            writer.WriteAttributeString("Count", items.Count.ToString());
            foreach (InfoSegment item in items.Values)
            {
                item.Write(writer);
            }
            // An empty entity collection leaves Items with no children, and XmlWriter emits it as
            // an empty element that Read then skips.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads an element written by Write
        /// </summary>
        public override void Read(System.Xml.XmlReader reader)
        {
            // Read overwrites rather than merges, so the current segments are removed up front.
            Entities.Clear();
            // The reader is expected just before this element; one Read steps onto it, and a
            // different element name leads to the exception below.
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

            // Reading goes on until the end tag named after this stream; elements not listed here
            // are left alone.
            while (reader.Read())
            {
                if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && reader.Name == name)
                    break;

                // Elements with no content are skipped, so their properties keep whatever values
                // they had.
                if((reader.NodeType == System.Xml.XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("Stream" == reader.Name)
                        Stream = new System.Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)System.Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new System.Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType = (enSegmentSubType)System.Enum.Parse(typeof(enSegmentSubType),reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                    else if("Items" == reader.Name)
                    {
                        // If Count is absent, int.Parse gets null and throws
                        // ArgumentNullException.
                        int itemCount = int.Parse(reader.GetAttribute("Count"));
                        List<InfoSegment> items = new List<InfoSegment>();
                        int itemindex = 0;
                        // Exactly Count segments are read; for example, Count="3" means three
                        // InfoSegment.Read calls, each moving the reader past one entry.
                        while (itemindex < itemCount)
                        {
                            InfoSegment item = new InfoSegment();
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
