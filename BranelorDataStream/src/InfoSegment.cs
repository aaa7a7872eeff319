/*
 * Describes how segments are cut: the intervals before and after, a segment type, and where the
 * segments come from. The source is either a dictionary of source channels or a single optional
 * InfoFrame. SegmentCount depends on which source is in use: with a frame it is a stored number,
 * and without one it is the number of channels. Copy deep-copies the channels and the frame. Write
 * and Read serialize everything as one element, nesting each InfoChannel under SourceChannels and
 * the frame, when present, under SourceFrames.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    [Serializable()]
    public class InfoSegment : InfoBase
    {
        /// <summary>
        /// Backing value for SegmentCount while a SourceFrame is set; it defaults to 1.
        /// </summary>
        private int segmentCount = 1;
        #region Properties
        public long PreInterval { get; set; }
        public long PostInterval { get; set; }
        public enSegmentType SegmentType { get; set; }
        /// <summary>
        /// List of Channels where segmentals will come from
        /// </summary>
        public Dictionary<Int32, InfoChannel> SourceChannels { get; set; }
        /// <summary>
        /// Frame where segmentals will come from
        /// </summary>
        public InfoFrame SourceFrame { get; set; }

        /// <summary>
        /// With no frame, the count follows the number of source channels and assignments are
        /// dropped. For example, three channels and no frame give 3, whatever value was last
        /// assigned.
        /// </summary>
        public int SegmentCount 
        { 
            get 
            {
                if (this.SourceFrame != null)
                {
                    return this.segmentCount;
                }
                else
                {
                    return this.SourceChannels.Count;
                }
            }
            set 
            {
                if (this.SourceFrame != null)
                {
                    this.segmentCount = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates an empty InfoSegment
        /// </summary>
        public InfoSegment()
        {
            // A new instance has no SourceFrame, so it writes no SourceFrames element; Read
            // creates a frame when it meets one.
            this.writeVersion = 4;
            this.name = "InfoSegment";
            this.PreInterval = -1;
            this.PostInterval = -1;
            this.SegmentType = enSegmentType.Undefined;
            this.SourceChannels = new Dictionary<int, InfoChannel>();
            this.SourceFrame = null;
        }

        /// <summary>
        /// Copies the InfoSegment
        /// </summary>
        /// <param name="info"></param>
        public void Copy(InfoSegment info)
        {
            base.Copy(info);
            this.PreInterval = info.PreInterval;
            this.PostInterval = info.PostInterval;
            this.SegmentType = info.SegmentType;
            // The stored count is copied as is; it is consulted only while SourceFrame is set.
            this.segmentCount = info.segmentCount;

            this.SourceChannels.Clear();
            // Channels are copied into new InfoChannel objects under their original keys.
            foreach (Int32 ichannel in info.SourceChannels.Keys)
            {
                InfoChannel chinfo = new InfoChannel();
                chinfo.Copy(info.SourceChannels[ichannel]);
                this.SourceChannels.Add(ichannel, chinfo);
            }

            // A missing SourceFrame here is created before the frame is copied into it.
            if (info.SourceFrame != null)
            {
                if (this.SourceFrame == null)
                {
                    this.SourceFrame = new InfoFrame();
                }
                // Copies into this instance's own InfoFrame instead of taking the source's object.
                // When the source has no frame, this block is skipped and any frame this instance
                // already holds is kept.
                this.SourceFrame.Copy(info.SourceFrame);
            }
        }

        /// <summary>
        /// Copies the InfoSegment member-by-member and returns a cloned InfoSegment
        /// </summary>
        /// <returns>a copy of the InfoSegment</returns>
        public InfoSegment Copy()
        {
            InfoSegment result = new InfoSegment();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Writes the InfoSegment to an opened Xml writer
        /// </summary>
        /// <param name="writer">An initialized Xml writer</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());

            writer.WriteElementString("ID", this.ID.ToString());
            writer.WriteElementString("GroupID", this.GroupID.ToString());
            writer.WriteElementString("Label", this.Label);
            writer.WriteElementString("PreInterval", this.PreInterval.ToString());
            writer.WriteElementString("PostInterval", this.PostInterval.ToString());
            writer.WriteElementString("SegmentType", this.SegmentType.ToString());
            // Written through the property, so without a frame the channel count is stored rather
            // than segmentCount.
            writer.WriteElementString("SegmentCount", this.SegmentCount.ToString());

            writer.WriteStartElement("SourceChannels");
            writer.WriteAttributeString("Count", this.SourceChannels.Count.ToString());

            foreach(InfoChannel ic in this.SourceChannels.Values)
            {
                ic.Write(writer);
            }

            writer.WriteEndElement();

            // The SourceFrames element is left out entirely when there is no frame; its Count is
            // always written as 1 because only one frame is held.
            if (this.SourceFrame != null)
            {
                writer.WriteStartElement("SourceFrames");
                writer.WriteAttributeString("Count", "1");

                this.SourceFrame.Write(writer);

                writer.WriteEndElement();
            }


            writer.WriteEndElement();
        }

        /// <summary>
        /// Initializes the InfoSegment from an opened Xml reader.
        /// An exception is thrown if the element name does not match.
        /// </summary>
        /// <param name="reader">An Xml reader</param>
        public override void Read(XmlReader reader)
        {
            // The first Read moves onto this element, and IsStartElement skips ahead to content;
            // the name check below decides whether reading goes on.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int iVersion = int.Parse(version);
                }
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
                        else if ("PreInterval" == reader.Name)
                        {
                            this.PreInterval = long.Parse(reader.ReadString());
                        }
                        else if ("PostInterval" == reader.Name)
                        {
                            this.PostInterval = long.Parse(reader.ReadString());
                        }
                        else if ("SegmentType" == reader.Name)
                        {
                            this.SegmentType = (enSegmentType) Enum.Parse(typeof(enSegmentType), reader.ReadString());
                        }
                        else if ("SegmentCount" == reader.Name)
                        {
                            // Stored as is; it is consulted only while SourceFrame is set.
                            this.segmentCount = int.Parse(reader.ReadString());
                        }
                        else if ("SourceChannels" == reader.Name)
                        {
                            this.SourceChannels.Clear();
                            // Count gives the number of InfoChannel elements that follow; each one
                            // is read by InfoChannel.Read from the shared reader.
                            int count = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < count; i++)
                            {
                                InfoChannel info_channel = new InfoChannel();
                                info_channel.Read(reader);
                                // Keyed by the channel's ID, so a repeated ID makes Add throw.
                                this.SourceChannels.Add(info_channel.ID, info_channel);
                            }
                        }
                        else if ("SourceFrames" == reader.Name)
                        {
                            // The Count attribute of SourceFrames is not read, and exactly one
                            // InfoFrame is read. InfoFrame.Read's first Read moves from
                            // SourceFrames onto the InfoFrame element, and the SourceFrames end
                            // tag is later passed over by this loop.
                            if (this.SourceFrame == null)
                            {
                                this.SourceFrame = new InfoFrame();
                            }
                            this.SourceFrame.Read(reader);
                        }
                    }
                }
            }
            else
            {
                // Raised when the element under the reader is not named InfoSegment.
                throw new FieldAccessException("Cannot read " + name);
            }
        }
    }
}
