/*
 * Holds a stream of InfoFrame entities with a frame subtype, and moves it between memory and an
 * XML streaming log. Write emits one element named after the stream, holding the base stream
 * fields, the subtype and an Items list whose Count attribute says how many entries follow. Read
 * walks that same layout back and uses the count to call InfoFrame.Read once per entry. Copy
 * builds deep copies by cloning each entity, and EvtState from the entity collection is passed on
 * through SendEvtEntities.
 */
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Stream of frames (sensor arrays)
    /// </summary>
    public class InfoStreamFrame : InfoStreamBase
    {
        /// <summary>
        /// Enum to identify the kind of frame data
        /// </summary>
        public enFrameSubType DataSubType { get; set; }

        /// <summary>
        /// Entities for this stream
        /// </summary>
        public StreamItems<InfoFrame> Entities { get; private set; }

        /// <summary>
        /// The default subtype is the enum's first value, and the stream starts with no entities.
        /// </summary>
        public InfoStreamFrame()
        {
            // This is the element tag that Write emits and Read insists on, so both sides must
            // agree on it.
            name = "InfoStreamFrame";
            writeVersion = 1;
            Entities = new StreamItems<InfoFrame>();
            // The handler is attached once, here, so collection state events reach SendEvtEntities
            // for the whole life of the object.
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
        public void Copy(InfoStreamFrame info)
        {
            // The base fields are copied first; the subtype and entities come after.
            base.Copy(info);
            DataSubType = info.DataSubType;
            // Any entities already held are dropped, so afterwards this stream mirrors info
            // instead of adding to it.
            Entities.Clear();
            List<InfoFrame> items = new List<InfoFrame>();
            foreach(InfoFrame item in info.Entities.GetItems().Values)
            {
                // Each entity is cloned through its own Copy, so the two streams share no
                // InfoFrame instance.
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
            InfoStreamFrame copy = new InfoStreamFrame();
            // The parameterless constructor runs first, so the copy has its own collection and
            // handler before the data is filled in.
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
            Dictionary<int, InfoFrame> items = Entities.GetItems();
            // Count is written before the items because Read uses it to decide how many
            // InfoFrame.Read calls to make.
            writer.WriteAttributeString("Count", items.Count.ToString());
            foreach (InfoFrame item in items.Values)
            {
                item.Write(writer);
            }
            // With no entities, Items has no content and XmlWriter writes it as an empty element;
            // Read skips empty elements, so the entity list stays as cleared.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads an element written by Write
        /// </summary>
        public override void Read(System.Xml.XmlReader reader)
        {
            // Entities are cleared before parsing, so Read replaces the current contents instead
            // of merging with them.
            Entities.Clear();
            // The reader must sit just before this stream's element; a single Read moves onto it
            // before the name check.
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

            // Child nodes are scanned until the matching end tag. Unrecognised elements are passed
            // over.
            while (reader.Read())
            {
                if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && reader.Name == name)
                    break;

                // Empty elements are ignored, so an element such as Label written with no text
                // leaves the current value in place.
                if((reader.NodeType == System.Xml.XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("Stream" == reader.Name)
                        Stream = new System.Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)System.Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new System.Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType = (enFrameSubType)System.Enum.Parse(typeof(enFrameSubType),reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                    else if("Items" == reader.Name)
                    {
                        // A missing Count attribute makes int.Parse throw ArgumentNullException.
                        int itemCount = int.Parse(reader.GetAttribute("Count"));
                        List<InfoFrame> items = new List<InfoFrame>();
                        int itemindex = 0;
                        // For example, Count="2" gives two InfoFrame.Read calls; each call
                        // advances the shared reader past its own entry.
                        while (itemindex < itemCount)
                        {
                            InfoFrame item = new InfoFrame();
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
