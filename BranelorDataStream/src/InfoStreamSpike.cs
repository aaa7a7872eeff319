using System.Collections.Generic;

namespace Branelor.DataStream
{
    public enum enSpikeSubType
    {
        unknown,
        classification,
        detection
    }

    /// <summary>
    /// The input data streams that contain information about spikes
    /// </summary>
    public class InfoStreamSpike : InfoStreamBase
    {
        /// <summary>
        /// Enum to identify if this stream is sorted or detected spikes.
        /// Not all streams that represent spikes will be enum enSpikeSubType.classification
        /// because some streams may be intermediates in the processing pipeline
        /// </summary>
        public enSpikeSubType DataSubType { get; set; } //sort or detection data

        /// <summary>
        /// The spike entries for this spike stream
        /// </summary>
        public StreamItems<InfoSpike> Entities { get; private set; }

        /// <summary>
        /// A new stream starts with subtype unknown (the enum's first value) and an empty entity
        /// list; it only reports entity changes through the handler hooked up here.
        /// </summary>
        public InfoStreamSpike()
        {
            name ="InfoStreamSpike";//derived classes should override this
            writeVersion = 1;
            Entities = new StreamItems<InfoSpike>();
            // Subscribing here means every change to Entities, including the Clear and AddRange
            // done by Copy and Read, is passed on through SendEvtEntities.
            Entities.EvtState += EntitiesEvtState;
        }

   

        private void EntitiesEvtState()
        {
            SendEvtEntities();
        }

        /// <summary>
        /// Copy the data from info into this stream info
        /// </summary>
        /// <param name="info"></param>
        public void Copy(InfoStreamSpike info)
        {
            // Base fields go first, then the entities are replaced, so the old entities are
            // dropped rather than merged with the copied ones.
            base.Copy(info);
            DataSubType = info.DataSubType;
            Entities.Clear();
            // Copies are gathered into a list and added in one AddRange, and each item is copied
            // so that the two streams share no spike objects.
            List<InfoSpike> items = new List<InfoSpike>();
            foreach(InfoSpike item in info.Entities.GetItems().Values)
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
            InfoStreamSpike copy = new InfoStreamSpike();
            copy.Copy(this);
            return copy;
        }

        /// <summary>
        /// Reads a stream element as written by Write. The reader must sit just before the element
        /// named by name, otherwise FieldAccessException is thrown. Existing entities are discarded
        /// first.
        /// </summary>
        public override void Read(System.Xml.XmlReader reader)
        {
            Entities.Clear();
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string readValue = reader.GetAttribute("Version");
                // The version is parsed only to check it is an integer; the value is not used, so
                // a malformed version throws but any number is accepted.
                if(readValue!=null)
                    int.Parse(readValue);
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + name);
            }

            // The loop ends at this stream's closing tag. Empty elements are skipped, so an empty
            // Label keeps its earlier value.
            while (reader.Read())
            {
                if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && reader.Name == name)//not sure why this doesnt work with IsEndElement
                    break;

                if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("Stream" == reader.Name)
                        Stream = new System.Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)System.Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new System.Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType =
                            (enSpikeSubType)System.Enum.Parse(typeof(enSpikeSubType), reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                    else if ("Items" == reader.Name)
                    {
                        // Count must be present and must match the number of child items, because
                        // each item's Read consumes its own element; a missing Count makes
                        // int.Parse throw.
                        int itemCount = int.Parse(reader.GetAttribute("Count"));
                        List<InfoSpike> items = new List<InfoSpike>();
                        int itemindex = 0;
                        while (itemindex < itemCount)
                        {
                            InfoSpike item = new InfoSpike();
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
            // Label.ToString throws when Label is null, so a stream with no label cannot be
            // written.
            writer.WriteElementString("Label", Label.ToString());
            writer.WriteStartElement("Items");
            Dictionary<int, InfoSpike> items = Entities.GetItems();
            // Read relies on this Count attribute to know how many item elements follow.
            writer.WriteAttributeString("Count", items.Count.ToString());
            foreach(InfoSpike item in items.Values)
            {
                item.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
