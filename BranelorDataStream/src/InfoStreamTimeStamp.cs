/*
 * Holds a stream of timestamp entities: a subtype tag and a StreamItems collection of
 * InfoTimeStamp, with deep copying and XML round-tripping. Header fields come from InfoStreamBase.
 * The constructor wires the collection's EvtState to SendEvtEntities, so changes in the items
 * surface as stream events. Write emits the header elements and then an Items element whose Count
 * attribute tells Read how many InfoTimeStamp.Read calls to make; the parsed items are then added
 * in one AddRange.
 */
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Members are written with ToString and read back with Enum.Parse, so renaming one stops
    /// streams holding the old name from being read.
    /// </summary>
    public enum enTimeStampSubType
    {
        unknown,
        finalized,
        indexed,
        Default,
        enNone,
        tsSpikes
    }

    /// <summary>
    /// Stream of timestamps
    /// </summary>
    public class InfoStreamTimeStamp : InfoStreamBase
    {
        /// <summary>
        /// Enum to identify if this stream is connected to the end of the pipeline or connected to index or sort algorithms earlier in the processing pipeline
        /// </summary>
        public enTimeStampSubType DataSubType { get; set; }

        /// <summary>
        /// Entities for this stream
        /// </summary>
        public StreamItems<InfoTimeStamp> Entities { get; private set; }

        public InfoStreamTimeStamp()
        {
            // Read compares this value with the element name it finds, so it must equal what Write
            // emitted.
            name = "InfoStreamTimeStamp";//derived classes should override this 
            writeVersion = 1;
            Entities = new StreamItems<InfoTimeStamp>();
            // Each EvtState from the collection is re-raised through SendEvtEntities.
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
        public void Copy(InfoStreamTimeStamp info)
        {
            base.Copy(info);
            DataSubType = info.DataSubType;
            // Clearing first means the copy replaces this stream's items, and copying each item
            // keeps the two streams from sharing InfoTimeStamp objects.
            Entities.Clear();
            List<InfoTimeStamp> items = new List<InfoTimeStamp>();
            foreach(InfoTimeStamp item in info.Entities.GetItems().Values)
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
            InfoStreamTimeStamp copy = new InfoStreamTimeStamp();
            // Delegates to the typed Copy overload so the same deep-copy steps apply.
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
            Dictionary<int, InfoTimeStamp> items = Entities.GetItems();
            // XmlWriter needs attributes before child content, so Count is written right after
            // opening Items; three items give Items Count="3" followed by three InfoTimeStamp
            // elements.
            writer.WriteAttributeString("Count", items.Count.ToString());
            foreach (InfoTimeStamp item in items.Values)
            {
                item.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public override void Read(System.Xml.XmlReader reader)
        {
            // Entities are cleared up front, so reading replaces any items already held.
            Entities.Clear();
            reader.Read();
            // IsStartElement moves the reader past whitespace and comments onto the next content
            // node before the name check.
            reader.IsStartElement();
            if(name == reader.Name)
            {
                string readValue = reader.GetAttribute("Version");
                // A missing Version is accepted; a non-integer one makes int.Parse throw.
                if(readValue!=null)
                    int.Parse(readValue);
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + name);
            }

            // The loop ends at the end tag named after this stream; end tags of nested items carry
            // their own names and do not stop it.
            while (reader.Read())
            {
                if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && reader.Name == name)//not sure why this doesnt work with IsEndElement
                    break;
            
                // Empty elements are skipped; written with no items, Items closes as a
                // self-closing element and is passed over here, which still leaves Entities empty.
                if((reader.NodeType == System.Xml.XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("Stream" == reader.Name)
                        Stream = new System.Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)System.Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new System.Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType = (enTimeStampSubType)System.Enum.Parse(typeof(enTimeStampSubType),reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                    else if("Items" == reader.Name)
                    {
                        // Count is required: without it GetAttribute returns null and int.Parse
                        // throws.
                        int itemCount = int.Parse(reader.GetAttribute("Count"));
                        List<InfoTimeStamp> items = new List<InfoTimeStamp>();
                        int itemindex = 0;
                        while (itemindex < itemCount)
                        {
                            InfoTimeStamp item = new InfoTimeStamp();
                            // Each InfoTimeStamp.Read advances to its own start element and stops
                            // at its end tag, leaving the reader ready for the next one.
                            item.Read(reader);
                            items.Add(item);
                            itemindex++;
                        }
                        Entities.AddRange(items);
                    }
                    //we've already read in the entity

                }
            }
        }
    }
}
