using System;
using System.Xml;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Stream entity that defines a timestamp source
    /// Should be a time stamp array in the case of OmniPlex, and
    /// in the case of the data cleaver just an even stream of indices
    /// </summary>
    public class InfoTimeStamp : InfoBase
    {
        /// <summary>
        /// Describes the unit and exponent of the time stamp
        /// Default is microseconds
        /// </summary>
        public Unit Unit { get; set; }

        /// <summary>
        /// The channels corresponding to this timestamp. Currently can be multiple
        /// but not meaningful
        /// </summary>
        public Dictionary<int, InfoChannel> SourceChannels { get; set; }

        /// <summary>
        /// The default unit is seconds with exponent -6, which means a timestamp of 1500 stands for
        /// 1.5 ms.
        /// </summary>
        public InfoTimeStamp()
        {
            this.writeVersion = 1;
            this.name = "InfoTimeStamp";
            this.Label = "";
            this.Unit = new Unit(enUnit.s, -6);
            this.SourceChannels = new Dictionary<int, InfoChannel>();
        }

        /// <summary>
        /// Copies this info to the current
        /// </summary>
        /// <param name="info">The info to copy to</param>
        public override void Copy(InfoBase info)
        {
            // Throws InvalidCastException if info is not an InfoTimeStamp.
            InfoTimeStamp casted = (InfoTimeStamp)info;
            base.Copy(casted);
            this.Label = casted.Label;
            // Unit is assigned by reference, so this object and the source share one Unit
            // instance.
            this.Unit = casted.Unit;
            this.SourceChannels.Clear();
            foreach (int id in casted.SourceChannels.Keys)
            {
                // Channels are copied one by one and keep their original dictionary keys.
                InfoChannel source = new InfoChannel();
                source.Copy(casted.SourceChannels[id]);
                this.SourceChannels.Add(id,  source);
            }
        }

        /// <summary>
        /// Copies this info and returns the copy
        /// </summary>
        /// <returns>Copy of the info</returns>
        public InfoTimeStamp Copy()
        {
            InfoTimeStamp newinfo = new InfoTimeStamp();
            newinfo.Copy(this);
            return newinfo;
        }

        /// <summary>
        /// Write the info to datastream
        /// </summary>
        /// <param name="writer">The XML formatted stream to write</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", this.GroupID.ToString());
            writer.WriteElementString("Label", this.Label);
            writer.WriteElementString("UnitExponent", this.Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", this.Unit.Type.ToString());
            writer.WriteStartElement("SourceChannels");
            writer.WriteAttributeString("Count", this.SourceChannels.Count.ToString());
            foreach(InfoChannel source in this.SourceChannels.Values)
            {
                source.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read the info from a data stream
        /// </summary>
        /// <param name="reader">The XML formatted stream to read</param>
        public override void Read(XmlReader reader)
        {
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
                throw new System.FieldAccessException("Cannot read " + name);
            }

            // int.MaxValue marks "no exponent read". Without a UnitExponent element the default
            // Unit is kept, and a UnitType found alone is ignored.
            int uExponent = int.MaxValue;
            enUnit uType = enUnit.NoUnit;

            while (reader.Read())
            {
                if ( (reader.NodeType == XmlNodeType.EndElement) && reader.Name == name )//not sure why this doesnt work with IsEndElement
                    break;

                if((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("ID" == reader.Name)
                        ID = int.Parse(reader.ReadString());
                    else if("GroupID" == reader.Name)
                        this.GroupID = int.Parse(reader.ReadString());
                    else if ("Label" == reader.Name)
                        this.Label = reader.ReadString();
                    else if ("UnitExponent" == reader.Name)
                        uExponent = int.Parse(reader.ReadString());
                    else if ("UnitType" == reader.Name)
                        uType = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
                    else if ("SourceChannels" == reader.Name)
                    {
                        SourceChannels.Clear();
                        // Channels are keyed by their own ID, so two channels with the same ID
                        // make Add throw.
                        int size = int.Parse(reader.GetAttribute("Count"));
                        int index = 0;
                        while (index < size)
                        {
                            InfoChannel source = new InfoChannel();
                            source.Read(reader);
                            this.SourceChannels.Add(source.ID, source);
                            index++;
                        }
                    }

                }
                
            }

            if(uExponent!= int.MaxValue)
                this.Unit = new Unit(uType, uExponent);

        }

    }
}
